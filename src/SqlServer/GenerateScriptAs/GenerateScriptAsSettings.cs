/*
 * Declares through attributes alone an options page for SQL Server generate-script-as settings,
 * ordered 40 in the Options category under the SchemaExport feature.
 */
namespace SqlServer.GenerateScriptAs
{
  using Devart.DbForge.SqlServer;
  using Devart.Shell;

#region GenerateScriptAsSettings
	[OptionsUserSettingsCategory]
	[UserSettingsOption("SqlServerGenerateScriptAs", Category = "Options", Name = "SqlGenerateScriptAsOptionPage",
						Description = "SqlGenerateScriptAsOptionPage", Order = 40, Resource = typeof(MsSqlSR))]
	[UserSettingsProvider(Feature = "SchemaExport")]
	sealed class GenerateScriptAsSettings : Devart.Shell.Common.UserSettingsProvider
  {
	}
#endregion
}
