namespace Devart.DbForge.SqlServer
{
  using Devart.DbForge.DbObjectControllers;
  using Devart.Shell;

  /// <summary>
  /// The SQL Server script builder: the base writes T-SQL as it is; resolved from the provider container as
  /// IScriptBuilder named "ScriptBuilder".
  /// </summary>
  internal sealed class SqlScriptBuilder : ScriptBuilder
  {
    public SqlScriptBuilder(IIocContainer container)
      : base(container)
    {
    }
  }
}
