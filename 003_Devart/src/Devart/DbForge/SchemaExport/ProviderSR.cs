namespace Devart.DbForge.SchemaExport
{
  /// <summary>
  /// Texts of the export and execution providers: command-line help, editor captions and messages.
  /// </summary>
  internal static class ProviderSR
  {
    public static string CommandLineExecuteArgument => "Executes a script file (.sql, or a .zip holding one) against a database.";
    public static string CommandLineOptionDatabaseKey => "The database the script runs on.";
    public static string CommandLineOptionInputFileExecute => "The script file to execute.";
    public static string ExecuteCommandLineSettingsEditor_Encoding => "Encoding";
    public static string ExecutionFinished => "Execution finished.";
    public static string GenerateScriptProjectDialogFilter => "Generate script projects (*.gsp)|*.gsp|All files (*.*)|*.*";
    /// <summary>{0}: file name, {1}: line, {2}: element expected, {3}: element found.</summary>
    public static string InvalidBackupProject => "The project file {0} is not valid: line {1} should hold <{2}> but holds <{3}>.";
    public static string RequiredCmdLineOptionBackupOrConnection => "Either /connection or /projectfile must be given.";
    public static string SchemaExportCmdEditorBuilder_Connection => "Connection";
    public static string SchemaExportCmdEditorBuilder_Database => "Database";
    public static string SchemaExportCmdEditorBuilder_Output => "Output file";
    public static string SchemaExportCmdEditorBuilder_ProjectFile => "Project file";
    public static string SchemaImportFinished => "Restore finished.";
    public static string WarningExecuteToDatabase => "The script runs on the database given with /database; statements of the script for other databases are skipped.";
    public static string WarningZip64Used => "The archive is larger than 4 GB and uses the Zip64 format, which some tools cannot read.";
    public static string ZipPasswordIsEmpty => "The zip password must not be empty.";
    public static string ZipPassword_Caption => "Zip password";
  }

  /// <summary>Texts of the shell the providers write.</summary>
  internal static class StringsRes
  {
    /// <summary>{0}: application name.</summary>
    public static string Log_AppNameFormat => "Log of {0}";
  }

  /// <summary>Error texts of the command lines.</summary>
  internal static class ErrorsRes
  {
    /// <summary>{0}: option name.</summary>
    public static string CmdLineUnknownSwitch => "Unknown switch /{0}.";
    /// <summary>{0}: warning text.</summary>
    public static string WarningText => "Warning: {0}";
  }

  /// <summary>Texts of the console.</summary>
  internal static class ConsoleSR
  {
    public static string ErrorCodesExecutionError => "The command ended with errors.";
  }

  /// <summary>Captions of the command-line editors.</summary>
  internal static class CompareRes
  {
    public static string SnapshotCommandLineSettingsEditor_Connection => "Connection";
    public static string SnapshotCommandLineSettingsEditor_Database => "Database";
    public static string SnapshotCommandLineSettingsEditor_File => "Input file";
  }
}
