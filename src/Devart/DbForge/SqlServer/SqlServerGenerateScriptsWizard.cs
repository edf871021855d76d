namespace Devart.DbForge.SqlServer
{
  /// <summary>
  /// The options of the Generate Script wizard and the "script" command line, handed out by the options
  /// service under this name.
  /// </summary>
  internal sealed class SqlServerGenerateScriptsWizard : SqlSchemaExportOptionGroup
  {
    public SqlServerGenerateScriptsWizard()
    {
      optionGroupName = "SqlServerGenerateScriptsWizard";
    }

    public override object Clone()
    {
      return MemberwiseClone();
    }

    public override string ToString()
    {
      return MsSqlSR.SqlGenerateScriptOptionPage;
    }
  }

  /// <summary>
  /// The options of Generate Script As, handed out by the options service under this name; only this
  /// group passes CREATE DATABASE and the key options through to the comparison.
  /// </summary>
  internal sealed class SqlServerGenerateScriptAs : SqlSchemaExportOptionGroup
  {
    public SqlServerGenerateScriptAs()
    {
      optionGroupName = "SqlServerGenerateScriptAs";
    }

    public override object Clone()
    {
      return MemberwiseClone();
    }

    public override string ToString()
    {
      return MsSqlSR.SqlGenerateScriptAsOptionPage;
    }
  }
}
