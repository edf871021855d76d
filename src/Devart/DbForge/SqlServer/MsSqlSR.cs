/*
 * Holds the fixed English texts shown by the SQL Server script generation feature: command-line
 * help, progress and result messages, option page titles, option names with their descriptions,
 * and wizard labels. Every member is a static expression-bodied property that returns a literal,
 * so each read gives the same string and none of it is loaded from resources or changes with the
 * culture. Texts containing {0} or {1} are composite format strings for callers to fill; the rest
 * are used as they are. Most options pair a name with a member of the same name plus a Description
 * suffix.
 */
namespace Devart.DbForge.SqlServer
{
  /// <summary>
  /// Texts of the SQL Server export and execution: command lines, option names and descriptions, pages.
  /// </summary>
  internal static class MsSqlSR
  {
    /// <summary>
    /// Command-line help group: the first text describes the command as a whole, and the three
    /// after it describe its options for the database, the output file and the project file.
    /// </summary>
    public static string CommandLineBackupArgument => "Generates a script of a database's structure and/or data.";
    public static string CommandLineOptionBackupDatabase => "The database to script.";
    public static string CommandLineOptionOutputFile => "The script file to write.";
    public static string CommandLineOptionProjectFile => "A Generate Script project file with the settings.";
    /// <summary>{0}: database.</summary>
    public static string DatabaseExportWizardDdlExportingDatabase => "Exporting database {0}";
    /// <summary>
    /// Takes no argument. The version it names is fixed in the text; nothing in this class checks
    /// the server.
    /// </summary>
    public static string SchemaExport_ServerNotSupported => "Generating scripts needs SQL Server 2005 (9.0) or later.";
    /// <summary>{0}: database.</summary>
    public static string SqlDatabaseBackupFinished => "Script of database {0} generated.";
    /// <summary>{0}: database, {1}: output file.</summary>
    public static string SqlDatabaseBackupStarted => "Generating script of database {0} to {1}";

    /// <summary>
    /// Option page titles. SqlGenerateScriptOptionsDescription belongs to the Generate Script page,
    /// and the Generate Script As page has no description text here.
    /// </summary>
    public static string SqlGenerateScriptOptionPage => "Generate Script";
    public static string SqlGenerateScriptOptionsDescription => "Options of the Generate Script wizard.";
    public static string SqlGenerateScriptAsOptionPage => "Generate Script As";

    /// <summary>
    /// Category names under which the options below are grouped on the option pages.
    /// </summary>
    public static string SchemaComparison_CategoryCommon => "Common";
    public static string CategoryTablesViews => "Tables and Views";
    /// <summary>
    /// From here on, option names and their descriptions come in pairs. The check-existence option
    /// breaks the naming rule: its description is SchemaSynchronizationOption_CheckObjectExistence,
    /// so a description can't always be found by adding the suffix to the name.
    /// </summary>
    public static string SchemaComparison_DecryptEncryptedObjects => "Decrypt encrypted objects";
    public static string SchemaComparison_DecryptEncryptedObjectsDescription => "Writes the source of objects created WITH ENCRYPTION.";
    public static string SchemaExport_CheckObjectExistence => "Check object existence";
    public static string SchemaSynchronizationOption_CheckObjectExistence => "Creates an object only if it does not exist yet.";
    public static string SchemaExport_ScriptCreateDatabase => "Script CREATE DATABASE";
    public static string SchemaExport_ScriptCreateDatabaseDescription => "Writes a CREATE DATABASE statement at the start of the script.";
    public static string SchemaExport_ScriptUseDatabase => "Script USE DATABASE";
    public static string SchemaExport_ScriptUseDatabaseDescription => "Writes a USE statement switching to the database.";
    public static string SchemaExport_IncludeSystemConstraintNames => "Include system constraint names";
    public static string SchemaExport_IncludeSystemConstraintNamesDescription => "Writes the names the server gave to constraints.";
    public static string SchemaExport_UseSubSchemaNamePrefix => "Use schema name prefix";
    public static string SchemaExport_UseSubSchemaNamePrefixDescription => "Qualifies object names with their schema.";
    public static string SchemaExport_ScriptCollations => "Script collations";
    public static string SchemaExport_ScriptCollationsDescription => "Writes the collation of columns.";
    public static string SchemaExport_ScriptAuthorization => "Script authorization";
    public static string SchemaExport_ScriptAuthorizationDescription => "Writes the AUTHORIZATION clauses.";
    public static string SchemaExport_ScriptExtendedProperties => "Script extended properties";
    public static string SchemaExport_ScriptExtendedPropertiesDescription => "Writes the extended properties of objects.";
    public static string SchemaExport_ScriptStatistics => "Script statistics";
    public static string SchemaExport_ScriptStatisticsDescription => "Writes the statistics of tables.";
    public static string SchemaExport_ScriptLogins => "Script logins";
    public static string SchemaExport_ScriptLoginsDescription => "Writes the logins of database users.";
    public static string SchemaExport_ScriptPermissions => "Script permissions";
    public static string SchemaExport_ScriptPermissionsDescription => "Writes the permissions granted on objects.";
    public static string SchemaExport_ScriptDefaultConstraints => "Script default constraints";
    public static string SchemaExport_ScriptDefaultConstraintsDescription => "Writes the DEFAULT constraints of columns.";
    public static string SchemaExport_ScriptCheckConstraints => "Script check constraints";
    public static string SchemaExport_ScriptCheckConstraintsDescription => "Writes the CHECK constraints of tables.";
    public static string SchemaExport_ScriptChangeTracking => "Script change tracking";
    public static string SchemaExport_ScriptChangeTrackingDescription => "Writes the change tracking settings of tables.";
    public static string SchemaExport_ScriptDataCompression => "Script data compression";
    public static string SchemaExport_ScriptDataCompressionDescription => "Writes the data compression settings of tables and indexes.";
    public static string SchemaExport_ScriptDMLTriggers => "Script DML triggers";
    public static string SchemaExport_ScriptDMLTriggersDescription => "Writes the DML and INSTEAD OF triggers of tables and views.";
    public static string SchemaExport_ScriptForeignKeys => "Script foreign keys";
    public static string SchemaExport_ScriptForeignKeysDescription => "Writes the foreign keys of tables.";
    public static string SchemaExport_ScriptFullTextSearch => "Script full-text search";
    public static string SchemaExport_ScriptFullTextSearchDescription => "Writes the full-text indexes and catalogs.";
    public static string SchemaExport_ScriptIndexes => "Script indexes";
    public static string SchemaExport_ScriptIndexesDescription => "Writes the indexes of tables.";
    public static string SchemaExport_ScriptPrimaryKeys => "Script primary keys";
    public static string SchemaExport_ScriptPrimaryKeysDescription => "Writes the primary keys of tables.";
    public static string SchemaExport_ScriptUniqueKeys => "Script unique keys";
    public static string SchemaExport_ScriptUniqueKeysDescription => "Writes the unique keys of tables.";
    public static string SchemaExport_EnforceColumnList => "Enforce column list";
    public static string SchemaExport_EnforceColumnListDescription => "Writes the column list in every INSERT statement.";
    /// <summary>
    /// Messages for the wizard's last page, one for failure and one for success. Neither takes an
    /// argument.
    /// </summary>
    public static string BackupFinishPage_BackupFailMsg => "The script was not generated.";
    public static string BackupFinishPage_BackupSuccessMsg => "The script was generated successfully.";
    public static string GenerateScriptMenuText => "Generate Script...";
    /// <summary>
    /// Same wording as CommandLineBackupArgument without the final period. The menu text above
    /// keeps its trailing ellipsis.
    /// </summary>
    public static string GenerateScriptMenuTooltip => "Generates a script of a database's structure and/or data";
    /// <summary>
    /// Wizard page labels. Each member name carries the page and the control it labels.
    /// </summary>
    public static string SchemaExportConnectionPage_gbTemplate_Text => "Load project";
    public static string SchemaExportConnectionPage_lbDatabase_Text => "Database:";
    public static string SchemaExportFinishPage_chkOpenTemplate_Text => "Save project";
    public static string SchemaExportFinishPage_lbTemplateText_Text => "Project:";
    public static string SchemaExportObjectsPage_lbChoose_Text => "Choose what to script:";
    public static string SelectSchemaToExport => "Select a database to script.";
    /// <summary>
    /// Same text and {0} placeholder as DatabaseExportWizardDdlExportingDatabase, so both give the
    /// same message for a given database name.
    /// </summary>
    public static string ShemaExportWizardDdlExportingSchema => "Exporting database {0}";
    /// <summary>
    /// Warning with no placeholder, shown as it stands.
    /// </summary>
    public static string WarningExecuteToSchema => "Statements of the script that name another database run on that database.";
  }
}
