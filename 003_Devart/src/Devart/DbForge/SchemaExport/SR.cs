namespace Devart.DbForge.SchemaExport
{
  /// <summary>
  /// Texts of the export and execution engines, their logs and their command lines.
  /// </summary>
  internal static class SR
  {
    public static string BackupObjectsNotFoundLogHeader => "Objects not found:";
    /// <summary>{0}: table name.</summary>
    public static string BackupProgressPage_lbCurrentOperation => "Exporting data of {0}";
    public static string BackupWarningObjectsCannotContaintData => "Only tables hold data; other selected objects are skipped in a data export.";
    public static string CommandLineExecuteMoniker => "Command line";
    public static string CommandLineOptionEncoding => "The encoding of the script file: a code page number or name.";
    /// <summary>{0}: table name.</summary>
    public static string CommentTableData => "--\r\n-- Data for table {0}\r\n--";
    /// <summary>{0}: objects exported, {1}: rows exported.</summary>
    public static string DatabaseBackupResults => "Objects exported: {0}, rows exported: {1}.";
    public static string DoneText => "Done";
    /// <summary>{0}: line, {1}: column, {2}: error message.</summary>
    public static string ErrorWithPosition => "Error at line {0}, column {1}: {2}";
    /// <summary>{0}: database, {1}: percent.</summary>
    public static string ExecuteDatabaseProgressText => "Executing script on database {0}... {1}%";
    public static string ExecuteScriptFinishPage_Failed => "Script execution failed.";
    /// <summary>{0}: number of errors.</summary>
    public static string ExecuteScriptFinishPage_Succeeded => "Script executed with {0} error(s).";
    public static string ExecuteScriptFinishPage_Successfully => "Script executed successfully.";
    /// <summary>{0}: percent.</summary>
    public static string ExecutingScript => "Executing script... {0}%";
    public static string ExecutingScriptPassword => "The password of the zip archive.";
    /// <summary>{0}: object type, {1}: object name.</summary>
    public static string ExportObject => "Exporting {0} {1}";
    /// <summary>{0}: table name, {1}: rows exported.</summary>
    public static string ExportedData => "Exported {1} rows of {0}";
    /// <summary>{0}: what is being done, {1}: its object, {2}: percent.</summary>
    public static string Exporting => "{0} {1} ({2}%)";
    /// <summary>{0}: what is being done, {1}: its object, {2}: percent.</summary>
    public static string ExportingConsole => "{2}% {0} {1}";
    public static string ExportingGenerateDdl => "Generating script of";
    public static string ExportingGetMetadata => "Reading metadata of";
    /// <summary>{0}: object name, {1}: error message.</summary>
    public static string ImportObjectError => "Error exporting {0}:\r\n{1}\r\n\r\nIgnore this error and continue?";
    /// <summary>{0}: object name, {1}: error message.</summary>
    public static string ImportObjectErrorLine => "Error exporting {0}: {1}";
    /// <summary>{0}: file path.</summary>
    public static string Log_AutoDeleteFile => "Old file deleted: {0}";
    /// <summary>{0}: number of errors.</summary>
    public static string Log_ErrorCountFormat => "Errors: {0}";
    /// <summary>{0}: number of warnings.</summary>
    public static string Log_WarningCountFormat => "Warnings: {0}";
    /// <summary>{0}: table name.</summary>
    public static string NoData => "-- Table {0} holds no data";
    public static string NoSupportedColumns => "The table has no columns whose data can be exported";
    public static string Password => "Password";
    /// <summary>{0}: file name.</summary>
    public static string RestoringFile => "Executing file {0}";
    /// <summary>{0}: connection string.</summary>
    public static string SchemaImportOutput => "Restoring on {0}";
    /// <summary>{0}: connection string.</summary>
    public static string SqlDocument_ExecutionStarted => "Execution started on {0}";
  }
}
