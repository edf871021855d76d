/*
 * Maps the zip password attribute of the command-line editor onto ZipPassword of the model's
 * parameters, which both methods cast to ExecuteCommandLineParameters.
 */
using Devart.DbForge.UI.CommadLineSettingsEditor;
using Devart.DbForge.UI.CommadLineSettingsEditor.Interfaces;

namespace Devart.DbForge.SchemaExport
{
	public class ZipPasswordAttributeValueConverter : IAttributeValueConverter
	{
		public object GetValueFromModel(CmdEditorBuilderModel model)
		{
			ExecuteCommandLineParameters parameters = (ExecuteCommandLineParameters) model.Parameters;
			return parameters.ZipPassword;
		}

		public void SetValueToModel(CmdEditorBuilderModel model, object value)
		{
			ExecuteCommandLineParameters parameters = (ExecuteCommandLineParameters) model.Parameters;
			// A value that is null or not a string sets ZipPassword to null.
			parameters.ZipPassword = value as string;
		}
	}
}
