/*
 * Connects the command-line settings editor to the ProjectFile value of
 * SchemaExportCommandLineParameters: one method shows an open-file dialog that starts from the
 * current path, and the other two write and read that property on the model's parameters.
 */
using Devart.DbForge.UI.CommadLineSettingsEditor;
using Devart.DbForge.UI.CommadLineSettingsEditor.Interfaces;
using Devart.DbForge.UI.CommadLineSettingsEditor.ViewModels;

namespace Devart.DbForge.SchemaExport
{
  public class PojectAttributeDialogValueConverter : IAttributeDialogValueConverter
  {
    public bool GetDialogValue(out object newValue, CmdEditorBuilderModel model)
    {
      SchemaExportCommandLineParameters parameters = (SchemaExportCommandLineParameters)model.Parameters;
      return CmdSettingsEditorUtils.GetOpenFileDialogValue(out newValue, parameters.ProjectFile, ProviderSR.GenerateScriptProjectDialogFilter);
    }

    public void SetValueToModel(CmdEditorBuilderModel model, object value)
    {
      SchemaExportCommandLineParameters parameters = (SchemaExportCommandLineParameters)model.Parameters;
      // Because of the as cast, a value that is not a string sets ProjectFile to null.
      parameters.ProjectFile = value as string;
    }

    public object GetValueFromModel(CmdEditorBuilderModel model)
    {
      SchemaExportCommandLineParameters parameters = (SchemaExportCommandLineParameters)model.Parameters;
      return parameters.ProjectFile;
    }
  }
}
