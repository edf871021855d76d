/*
 * Registers the SQL Server implementations of restore, the execute-script wizard, command-line
 * generation and script generation with the container builder, each against the base type or
 * interface that other code resolves.
 */
namespace Devart.DbForge.SchemaExport.SqlServer
{
  using global::SqlServer.RestoreLexer;
  using DbForge.Common.SqlServer.Sources.Models;
  using DbForge.SchemaExport;
  using DbForge.SchemaExport.Model.NameObjectsValidation;
  using DbForge.SchemaPage;
  using DbForge.SqlServer;
  using DbForge.SqlServer.DbObjects.Management;
  using Shell;

  [IocRegistration()]
  public class IocModuleRegistration : IIocModuleRegistration
  {
    #region IIocModuleRegistration Members

    public void Register(IIocContainerBuilder builder)
    {
      builder.Register<SqlRestore, Restore>();
      builder.Register<SqlExecuteScriptWizard, ExecuteScriptWizard>();

      // Named registrations are resolved by their key string, so this key must match the one used
      // where the generator is requested.
      builder.Register<ExecuteCommandLineGenerator, BaseCommandLineGenerator>("ExecuteCommandLineGenerator");

      // Same keyed pattern for the parameters of the execute command line.
      builder.Register<ExecuteCommandLineParameters, BaseCommandLineParameters>("ExecuteCommandLineParameters");

      // The SQL Server versions of the script generation parts the export resolves.
      builder.Register<SqlScriptBuilder, IScriptBuilder>("ScriptBuilder");
      builder.Register<SqlDependencySorter, IDependencySorter>();
      builder.Register<SqlServerScriptGenerator, ISqlScriptGenerator>();
      builder.Register<DbObjectControllers.DmlGenerator, IDmlGenerator>();
      builder.Register<DbObjectControllers.DbObjectScriptGenerationHelper, IDbObjectScriptGenerationHelper>();
    }

    #endregion
  }
}
