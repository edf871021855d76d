namespace Devart.DbForge
{
  /// <summary>
  /// Error messages of the database modules.
  /// </summary>
  internal static class DbErrorsRes
  {
    /// <summary>{0}: object name.</summary>
    public static string GenerateDdlError => " Error generating DDL for {0}:";
    /// <summary>{0}: object group, {1}: error message.</summary>
    public static string GenerateDdlGroupError => "Error describing {0}: {1}";
    /// <summary>{0}: error message.</summary>
    public static string ErrorDDLDescribe => "Error describing objects: {0}";
    /// <summary>{0}: full object name, {1}: error message.</summary>
    public static string ErrorObjectDDLDescribe => "Error describing {0}: {1}";

    // Export, execution and command lines (parts 003 and 004).
    /// <summary>{0}: error message.</summary>
    public static string AskIgnoreError => "{0}\r\n\r\nIgnore this error and continue?";
    /// <summary>{0}: error message.</summary>
    public static string AskIgnoreErrorLine => "Error: {0}";
    /// <summary>{0}: error message.</summary>
    public static string ErrorGeneral => "Error: {0}";
    public static string ErrorNoSqlInArchive => "The archive holds no .sql file.";
    public static string ErrorSeveralSqlInArchive => "The archive holds more than one .sql file.";
    /// <summary>{0}: table name, {1}: error message.</summary>
    public static string GenerateDataBackupError => "Error exporting data of table {0}: {1}";
    /// <summary>{0}: option name, {1}: command-line argument.</summary>
    public static string IncompatibleCommandLineOption => "The option /{0} cannot be used with /{1}.";
    /// <summary>{0}: connection string, {1}: error message.</summary>
    public static string InvalidConnectionString => "The connection string \"{0}\" is not valid: {1}";
    /// <summary>{0}: file name, {1}: line number, {2}: error message.</summary>
    public static string InvalidXmlFileFormat => "The file {0} is not a valid project file (line {1}): {2}";
    public static string RequiredCmdLineOptionDatabase => "The database must be given: use the /database option or Initial Catalog in the connection string.";
    public static string AskIgnoreErrorWithPosition => "{0}\nLine {1}, column {2}.\nIgnore the error and go on?";
    public static string FileAlreadyExistsMsg => "The file {0} already exists.";
  }
}
