using Ionic.Zlib;
using Ionic.Zip;

using Devart.DbForge.UI.CommadLineSettingsEditor.Interfaces;
using Devart.DbForge.UI.CommadLineSettingsEditor.ViewModels;
using Devart.DbForge.UI.CommadLineSettingsEditor;
using Devart.Shell;
using Devart.Shell.Common.Utils;

namespace Devart.DbForge.SchemaExport
{
    /// <summary>
    /// Maps the archive password attribute to the parameters without any conversion.
    /// </summary>
    internal class ZipPasswordAttributeValueConverter : IAttributeValueConverter
    {
      public object GetValueFromModel(CmdEditorBuilderModel model)
      {
        var parameters = (ExecuteCommandLineParameters)model.Parameters;
        return parameters.ZipPassword;
      }

      public void SetValueToModel(CmdEditorBuilderModel model, object value)
      {
        var parameters = (ExecuteCommandLineParameters)model.Parameters;
        // A value that is not a string stores null, which disables the attribute.
        parameters.ZipPassword = value as string;
      }
    }
}
