using Devart.DbForge.UI.CommadLineSettingsEditor;
using Devart.DbForge.UI.CommadLineSettingsEditor.Interfaces;
using Devart.DbForge.UI.CommadLineSettingsEditor.ViewModels;
using Devart.Shell;

namespace Devart.DbForge.SchemaExport
{
  /// <summary>
  /// Containes methods to set and get model attribute values.
  /// </summary>
  public class OutputFileAttributeDialogValueConverter : IAttributeDialogValueConverter
  {
    /// <summary>
    /// Gets the dialog value.
    /// </summary>
    public bool GetDialogValue(out object newValue, CmdEditorBuilderModel model)
    {
      // The model's parameters must be SchemaExportCommandLineParameters, or this cast throws.
      SchemaExportCommandLineParameters parameters = (SchemaExportCommandLineParameters)model.Parameters;
      // Shows a save dialog with the current output file as its start value and SQL files as the
      // filter.
      return CmdSettingsEditorUtils.GetSaveFileDialogValue(out newValue, parameters.OutputFile, DbStringsRes.SqlFileFilter);
    }

    /// <summary>
    /// Sets the value to the model.
    /// </summary>
    public void SetValueToModel(CmdEditorBuilderModel model, object value)
    {
      SchemaExportCommandLineParameters parameters = (SchemaExportCommandLineParameters)model.Parameters;
      // A value that is not a string clears the output file to null.
      parameters.OutputFile = value as string;
    }

    /// <summary>
    /// Gets the value from the model.
    /// </summary>
    public object GetValueFromModel(CmdEditorBuilderModel model)
    {
      SchemaExportCommandLineParameters parameters = (SchemaExportCommandLineParameters)model.Parameters;
      return parameters.OutputFile;
    }
  }
}
