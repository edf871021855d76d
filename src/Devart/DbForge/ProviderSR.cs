/*
 * Fixed texts grouped by where they appear. ProviderSR holds command-line help, wizard captions
 * and prompts; StringsRes holds the log title; ErrorsRes holds command-line errors; ConsoleSR
 * holds the console result; CompareRes holds editor captions. Texts with {n} are composite format
 * strings, so their arguments must be passed in the order the placeholders expect. A placeholder
 * with no matching argument makes string.Format throw a FormatException.
 */
namespace Devart.DbForge
{
  /// <summary>
  /// Texts of the export and execution providers: command-line help, editor captions and messages.
  /// </summary>
  internal static class ProviderSR
  {
    /// <summary>
    /// The command-line help texts are full sentences ending in a period, unlike the short editor
    /// captions further down.
    /// </summary>
    public static string CommandLineExecuteArgument => "Executes a script file (.sql, or a .zip holding one) against a database.";
    public static string CommandLineOptionDatabaseKey => "The database the script runs on.";
    public static string CommandLineOptionInputFileExecute => "The script file to execute.";
    public static string ExecuteCommandLineSettingsEditor_Encoding => "Encoding";
    public static string ExecutionFinished => "Execution finished.";
    /// <summary>
    /// A file dialog filter in which description and pattern alternate, separated by "|", so it
    /// offers two entries: *.gsp files and all files.
    /// </summary>
    public static string GenerateScriptProjectDialogFilter => "Generate script projects (*.gsp)|*.gsp|All files (*.*)|*.*";
    /// <summary>{0}: file name, {1}: line, {2}: element expected, {3}: element found.</summary>
    public static string InvalidBackupProject => "The project file {0} is not valid: line {1} should hold <{2}> but holds <{3}>.";
    /// <summary>
    /// Names both switches with the slash as typed on the command line; at least one must be
    /// present.
    /// </summary>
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
    public static string AsInScript => "<as in script>";
    public static string DdlWizard_StartText => "Generate";
    public static string ErrorWizardNoConnection => "No connection is available. Create one with {0}.";
    public static string ExportWizard_StartText => "Export";
    public static string GenerateScriptFinishedOutputMessage => "Script generation finished.";
    public static string GenerateScriptSelectDatabase => "Select a database to script.";
    public static string GenerateScriptStartedOutputMessage => "Script generation started.";
    /// <summary>
    /// {0} takes the database name.
    /// </summary>
    public static string GenerateScriptWizardDdlExportingDatabase => "Exporting database {0}";
    /// <summary>
    /// {0} takes the error message. The line breaks with "\n" alone, unlike the "\r\n" used
    /// elsewhere, and the text ends in a question about going on.
    /// </summary>
    public static string HierarchyAsyncError => "Reading the objects failed: {0}\nGo on?";
    public static string ObjectSelectControl_AddAllButtonToolTip => "Add all objects";
    public static string ObjectSelectControl_AddButtonToolTip => "Add the selected objects";
    public static string ObjectSelectControl_RemoveAllButtonToolTip => "Remove all objects";
    public static string ObjectSelectControl_RemoveButtonToolTip => "Remove the selected objects";
    public static string SchemaExportConnectionPage_gbTemplate_Text => "Load project";
    public static string SchemaExportConnectionPage_lbSchema_Text => "Schema:";
    public static string SchemaExportErrorNoTablesForData => "None of the selected objects is a table, so there is no data to export.";
    public static string SchemaExportFinishPage_chkOpenTemplate_Text => "Save project";
    public static string SchemaExportFinishPage_lbTemplateText_Text => "Project:";
    public static string SchemaExportFolderBrowseDescription => "Choose the folder of the script.";
    public static string SchemaExportObjectsPage_lbChoose_Text => "Choose what to export:";
    /// <summary>
    /// A lower-case fragment with no period, phrased to fill the {0} of a question such as "Do you
    /// want to abort {0}?".
    /// </summary>
    public static string SchemaImportAbortPart => "the script execution";
    public static string SelectSchemaToExport => "Select a schema to export.";
    /// <summary>
    /// {0} takes the number of objects.
    /// </summary>
    public static string TotalObjectsCount => "Objects: {0}.";
    public static string WarningSchemaPrefixes => "Objects of other schemas are scripted with their schema names.";
    public static string WizardForm_SaveProject => "Save Project...";
    /// <summary>
    /// {0} takes the archive file name. ZipPassword_Warning is the text for a rejected password and
    /// ZipPasswordIsEmpty the text for an empty one.
    /// </summary>
    public static string ZipPassword_Text => "The archive {0} is protected by a password. Enter it:";
    public static string ZipPassword_Warning => "The password is not valid.";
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
    /// <summary>
    /// {0} takes the file name, although no summary says so as it does for the members above.
    /// </summary>
    public static string FileNotExists => "The file {0} does not exist.";
    public static string InvalidFileName => "The file name is not valid.";
  }

  /// <summary>Texts of the console.</summary>
  internal static class ConsoleSR
  {
    public static string ErrorCodesExecutionError => "The command ended with errors.";
  }

  /// <summary>Captions of the command-line editors.</summary>
  internal static class CompareRes
  {
    /// <summary>
    /// The same words as the SchemaExportCmdEditorBuilder captions, except that the file caption
    /// reads "Input file" instead of "Output file".
    /// </summary>
    public static string SnapshotCommandLineSettingsEditor_Connection => "Connection";
    public static string SnapshotCommandLineSettingsEditor_Database => "Database";
    public static string SnapshotCommandLineSettingsEditor_File => "Input file";
  }
}
