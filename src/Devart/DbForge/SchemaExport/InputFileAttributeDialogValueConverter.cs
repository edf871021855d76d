/*
 * Connects the inputfile attribute to a file-open dialog and to
 * ExecuteCommandLineParameters.InputFile. GetDialogValue passes the current InputFile to the
 * dialog helper and returns its outcome through newValue and the bool result, while the other two
 * methods read and write InputFile directly.
 */
using Ionic.Zlib;
using Ionic.Zip;

using Devart.DbForge.UI.CommadLineSettingsEditor.Interfaces;
using Devart.DbForge.UI.CommadLineSettingsEditor.ViewModels;
using Devart.DbForge.UI.CommadLineSettingsEditor;
using Devart.Shell;
using Devart.Shell.Common.Utils;
using Devart.DbForge.UI;

namespace Devart.DbForge.SchemaExport
{
  public class InputFileAttributeDialogValueConverter : IAttributeDialogValueConverter
  {
    public bool GetDialogValue(out object newValue, CmdEditorBuilderModel model)
    {
      var parameters = (ExecuteCommandLineParameters)model.Parameters;
      // When the ZipSupport feature is available the dialog uses the schema import filter;
      // otherwise it uses the SQL file filter.
      return CmdSettingsEditorUtils.GetOpenFileDialogValue(out newValue, parameters.InputFile, ServiceManager.Features.IsAvailable("ZipSupport") ? DbStringsRes.SchemaImportFileFilter : DbStringsRes.SqlFileFilter);
    }

    public object GetValueFromModel(CmdEditorBuilderModel model)
    {
      var parameters = (ExecuteCommandLineParameters)model.Parameters;
      return parameters.InputFile;
    }

    public void SetValueToModel(CmdEditorBuilderModel model, object value)
    {
        var parameters = (ExecuteCommandLineParameters)model.Parameters;
        // The as cast stores null for any value that is not a string.
        parameters.InputFile = value as string;        
    }
  }
}
