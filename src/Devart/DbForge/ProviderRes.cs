/*
 * Each property returns the fixed caption of one control. Its name joins page, control and
 * property with underscores, so ConnectionPage_lbFileName_Text is the Text of lbFileName on the
 * connection page. None of these texts takes format arguments, and each one is returned anew on
 * every call from the same literal.
 */
namespace Devart.DbForge
{
  /// <summary>Texts of the controls of the export and execution pages.</summary>
  internal static class ProviderRes
  {
    public static string ConnectionPage_lbConnection_Text => "Connection:";
    public static string ConnectionPage_lbDatabase_Text => "Database:";
    public static string ConnectionPage_lbFileEncoding_Text => "Encoding:";
    public static string ConnectionPage_lbFileName_Text => "File name:";
    public static string ErrorOptionsPage_btBrowse_Text => "...";
    public static string ErrorOptionsPage_chkWriteLog_Text => "Write a report to a log file";
    public static string ErrorOptionsPage_lbErrorsHandling_Text => "Errors handling";
    public static string ErrorOptionsPage_lbLogFile_Text => "Log file:";
    public static string ErrorOptionsPage_lbLogSettings_Text => "Log settings";
    /// <summary>
    /// The three rbError texts give the choices under the "Errors handling" heading: stop at the
    /// first error, go on past every error, or ask each time.
    /// </summary>
    public static string ErrorOptionsPage_rbErrorAbort_Text => "Abort at the first error";
    public static string ErrorOptionsPage_rbErrorIgnore_Text => "Ignore all errors";
    public static string ErrorOptionsPage_rbErrorPromt_Text => "Prompt for an action";
    public static string ExecuteScriptConnectionPage_chkCreateIfExists_Text => "Create the database if it does not exist";
    public static string ExecuteScriptConnectionPage_gbArchiveInfo_Text => "Archive";
    public static string ExecuteScriptConnectionPage_lbArchiveComment_Text => "Comment:";
    public static string ExecuteScriptConnectionPage_lbFileEncoding_Text => "Encoding:";
    public static string ExecuteScriptConnectionPage_lbSqlFilename_Text => "File name:";
    public static string ObjectSelectPage_chkShowAll_Text => "Show all objects";
    public static string SchemaExportConnectionPage_chkAppendTimestamp_Text => "Append timestamp to the file name";
    public static string SchemaExportConnectionPage_gbAutodelete_Text => "Delete old files automatically";
    public static string SchemaExportConnectionPage_gbCompression_Text => "Use compression (zip)";
    public static string SchemaExportConnectionPage_lbCompressionComment_Text => "Comment:";
    public static string SchemaExportConnectionPage_lbCompressionLevel_Text => "Compression level:";
    /// <summary>
    /// lbFilesOlder and lbDays read as one phrase around a number: "Delete files older than" N
    /// "days".
    /// </summary>
    public static string SchemaExportConnectionPage_lbDays_Text => "days";
    public static string SchemaExportConnectionPage_lbEncryptType_Text => "Encryption:";
    public static string SchemaExportConnectionPage_lbFileName_Text => "File name:";
    public static string SchemaExportConnectionPage_lbFilesOlder_Text => "Delete files older than";
    public static string SchemaExportConnectionPage_lbPassword_Text => "Password:";
    public static string SchemaExportConnectionPage_lbPath_Text => "Path:";
    /// <summary>
    /// Ends with a colon, unlike lbFilesOlder, so the count stands after it as a separate value.
    /// </summary>
    public static string SchemaExportConnectionPage_lbQuantityMore_Text => "Keep at most this number of files:";
    public static string SchemaExportObjectsPage_chkAllObjects_Text => "All objects";
    public static string SchemaExportObjectsPage_chkData_Text => "Data";
    public static string SchemaExportObjectsPage_chkStructure_Text => "Structure";
  }

  /// <summary>Texts of the command-line editors the wizards open.</summary>
  internal static class UISR
  {
    /// <summary>
    /// UISR holds only these two editor captions, which are title-cased unlike the control texts
    /// above.
    /// </summary>
    public static string ExecuteScript => "Execute Script";
    public static string GenerateScripts => "Generate Script";
  }
}
