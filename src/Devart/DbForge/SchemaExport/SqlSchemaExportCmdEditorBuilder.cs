/*
 * Builds the command-line settings editor for the "script" argument: InitializeModel creates its
 * model from the container, the parameters and MainAttributeName, so the model is keyed by
 * "script".
 */
namespace Devart.DbForge.SchemaExport
{

  using DbForge.UI.CommadLineSettingsEditor;
  using Shell;

  public class SqlSchemaExportCmdEditorBuilder : SchemaExportCmdEditorBuilder
  {
    public SqlSchemaExportCmdEditorBuilder(IIocContainer container, SchemaExportCommandLineParameters parameters)
      : base(container, parameters)
    {
    }

    public override string MainAttributeName
    {
      get { return "script"; }
    }

    protected override void InitializeModel(BaseCommandLineParameters parameters)
    {
      // The cast throws InvalidCastException when the parameters are of any other type.
      Model = new SchemaExportCmdEditorBuilderModel(Container, (SchemaExportCommandLineParameters)parameters,
                                                    MainAttributeName);
    }
  }
}
