/*
 * Fixed texts of the export and execution engines: progress lines, log lines, questions put to the
 * user, and wizard page captions and descriptions. Many are composite formats, and some place
 * their arguments out of order so the sentence reads naturally. Fragments with no capital letter
 * or period, such as ExportingGenerateDdl or BackupProgress, are worded to be slotted into another
 * text's placeholder.
 */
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
    /// <summary>
    /// These two fragments fill {0} of Exporting and ExportingConsole and need the object name
    /// after them as {1}.
    /// </summary>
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
    /// <summary>{0}: table name. Starts a line of its own: CommentTableData, written before it, ends without one.</summary>
    public static string NoData => "\r\n-- Table {0} holds no data";
    /// <summary>
    /// A sentence with no period and no placeholder, so the table it refers to must be clear from
    /// the surrounding text.
    /// </summary>
    public static string NoSupportedColumns => "The table has no columns whose data can be exported";
    public static string Password => "Password";
    /// <summary>{0}: file name.</summary>
    public static string RestoringFile => "Executing file {0}";
    /// <summary>{0}: connection string.</summary>
    public static string SchemaImportOutput => "Restoring on {0}";
    /// <summary>{0}: connection string.</summary>
    public static string SqlDocument_ExecutionStarted => "Execution started on {0}";
    public static string AbortMessage => "The operation was aborted by the user.";
    /// <summary>
    /// {0} takes a lower-case fragment such as BackupProgress: "Do you want to abort the script
    /// generation?"
    /// </summary>
    public static string AbortQuestion => "Do you want to abort {0}?";
    public static string BackupFinishPage_BackupFailMsg => "The script was not generated.";
    public static string BackupFinishPage_BackupSuccessMsg => "The script was generated successfully.";
    public static string BackupFinishPage_OpenFolder => "Open the folder of the script";
    public static string BackupFinishPage_OpenScript => "Open the script";
    public static string BackupProgress => "the script generation";
    /// <summary>
    /// {0} takes the name of the unsaved document.
    /// </summary>
    public static string BackupWizard_SaveAndProceed => "The document {0} has unsaved changes. Save it and go on?";
    /// <summary>
    /// The six CompressionLevel names are listed here alphabetically, not from weakest to
    /// strongest.
    /// </summary>
    public static string CompressionLevelBestSpeed => "Best speed";
    public static string CompressionLevelDefault => "Default";
    public static string CompressionLevelFast => "Fast";
    public static string CompressionLevelGood => "Good";
    public static string CompressionLevelMaximum => "Maximum";
    public static string CompressionLevelNone => "None";
    /// <summary>
    /// {0} takes the folder path; the question asks whether to create the folder.
    /// </summary>
    public static string CreateNonExistDirectoryQuestion => "The folder {0} does not exist. Create it?";
    public static string DdlOption_GenerateComments => "Generate comments";
    public static string DdlOptionDescription_GenerateComments => "Writes a comment before each object of the script.";
    public static string ErrorOptionsPage_Caption => "Errors handling";
    public static string ErrorOptionsPage_Description => "Choose how errors are handled and whether they are logged.";
    public static string ErrorPassword => "The password is not valid.";
    public static string ExecuteScriptFilePage_Caption => "Script file";
    public static string ExecuteScriptFilePage_Description => "Choose the script file, the connection and the database to run it on.";
    public static string ExecuteScriptMenuText => "Execute Script...";
    public static string ExecuteScriptProgressPage_Caption => "Execution";
    public static string ExecuteScriptWizard_ActionText => "Execute";
    public static string ExecuteScriptWizard_Caption => "Execute Script";
    public static string FileExecuteScriptCmdTooltip => "Runs a script file against a database";
    public static string FileExecution => "the script execution";
    public static string FinishPage_Caption => "Finish";
    public static string GenerateScriptConnectionPage_Caption => "General";
    public static string GenerateScriptConnectionPage_Description => "Choose the connection, the database and the output file.";
    public static string GenerateScriptContentPage_Caption => "Output content";
    public static string GenerateScriptContentPage_Description => "Choose what to script: structure, data, and which objects.";
    public static string GenerateScriptErrorNothingToGenerate => "Select the objects to script.";
    public static string GenerateScriptFinishPage_Caption => "Finish";
    public static string GenerateScriptFinished => "Script generation finished.";
    public static string GenerateScriptOptionsPage_Caption => "Options";
    public static string GenerateScriptOptionsPage_Description => "Set the options of the script.";
    public static string GenerateScriptProgressPage_Caption => "Generation";
    /// <summary>
    /// {0} takes where the script is written.
    /// </summary>
    public static string GenerateScriptStarted => "Generating script to {0}";
    public static string GenerateScriptWizard_Caption => "Generate Script";
    public static string GeneratingScript => "Generating script...";
    public static string OpenFolderAfterExport => "Open the folder of the script after the export";
    public static string OpenFolderAfterImport => "Open the folder of the script";
    public static string OpenSourceFile => "Open the script file";
    public static string ProgressPage_Description => "The operation is in progress.";
    /// <summary>
    /// {0} takes the error count; Log_ErrorCountFormat is the form used in the log.
    /// </summary>
    public static string ReportMessage => "Errors: {0}.";
    public static string RestoreCheck_Caption => "Open the script in an editor";
    public static string RestoreFinishPage_CheckOpenFolder => "Open the folder of the script";
    public static string RestoreFinishPage_CheckOpenScript => "Open the script";
    public static string RestoreFinishPage_RestoreFailMsg => "The script was not executed.";
    public static string RestoreFinishPage_RestoreFailSeeOutputMsg => "The script was executed with errors; see the Output window.";
    public static string RestoreFinishPage_RestoreSuccessMsg => "The script was executed successfully.";
    public static string RestoreWizard_StartText => "Execute";
    public static string SchemaExportWizardCaption => "Export Schema";
    /// <summary>
    /// {0} takes the database name; SchemaImportProgressMessage adds the percent as {1}.
    /// </summary>
    public static string SchemaImportBegin => "Executing script on database {0}";
    public static string SchemaImportProgressMessage => "Executing script on database {0}... {1}%";
    public static string SchemaImportWizardCaption => "Import Schema";
    public static string SelectedFileInvalidFormat => "The selected file has an invalid format.";
    /// <summary>
    /// {0} takes the schema name.
    /// </summary>
    public static string ShemaExportWizardDdlExportingSchema => "Exporting schema {0}";
    /// <summary>
    /// A shorter form of AbortMessage with no mention of the operation.
    /// </summary>
    public static string UserAbort => "Aborted by the user.";
  }
}
