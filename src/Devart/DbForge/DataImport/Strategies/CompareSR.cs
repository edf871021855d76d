namespace Devart.DbForge.DataImport.Strategies
{
  /// <summary>
  /// Comments the data-import strategies write into synchronization scripts.
  /// </summary>
  internal static class CompareSR
  {
    /// <summary>{0}: full table name.</summary>
    public static string ScriptDeletingTableData => "Deleting data from table {0}";
    /// <summary>{0}: full table name.</summary>
    public static string ScriptInsertingTableData => "Inserting data into table {0}";
    /// <summary>{0}: full table name.</summary>
    public static string ScriptUpdatingTableData => "Updating data of table {0}";
  }
}
