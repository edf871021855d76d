/*
 * Declares, through attributes only, the SQL Server generate-scripts options page; its name
 * "SqlServerGenerateScriptsWizard" is the group the script command line reads its export options
 * from.
 */
namespace SqlGenerateScriptOptions
{
  using Devart.DbForge.SqlServer;
  using Devart.Shell;

  [OptionsUserSettingsCategory]
  [UserSettingsOption("SqlServerGenerateScriptsWizard", Category = "Options", Name = "SqlGenerateScriptOptionPage",
                      Description = "SqlGenerateScriptOptionsDescription", Order = 30, Resource = typeof(MsSqlSR))]
  [UserSettingsProvider(Feature = "SchemaExportWizard")]
  sealed class SqlGenerateScriptOption : Devart.Shell.Common.UserSettingsProvider
  {
    public SqlGenerateScriptOption()
    {
    }
  }
}
