namespace Devart.DbForge
{
  /// <summary>
  /// Texts of the database modules.
  /// </summary>
  internal static class DbStringsRes
  {
    public static string ObjectsNumber => "Number of Objects";
    /// <summary>Stands in a generated UPDATE or DELETE for the condition the user has to write.</summary>
    public static string SearchCondition => "  <search_condition>";

    // Export, execution and command lines (parts 003 and 004).
    /// <summary>{0}: connection string without password.</summary>
    public static string Log_ConnectionString => "Connection: {0}";
    public static string NoObjectsToExport => " There are no objects to export.";
    public static string SchemaImportFileFilter => "SQL files (*.sql)|*.sql|Zip archives (*.zip)|*.zip|All files (*.*)|*.*";
    public static string SqlFileFilter => "SQL files (*.sql)|*.sql|All files (*.*)|*.*";
    public static string DataOption_InsertCommit => "Commit after every {0} rows";
    public static string DataOption_InsertCommitAfter => "Rows between commits";
    public static string FinishPage_Description => "The result of the operation.";
    public static string FinishPage_MessageErrorsOccured => "Errors occurred: {0}.";
    public static string FinishPage_MessageWarningsOccured => "Warnings occurred: {0}.";
    public static string ManageConnectionsItem => "Database > New Connection";
  }
}
