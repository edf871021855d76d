namespace Devart.DbForge.SqlServer
{
  /// <summary>Texts of the SQL Server controls.</summary>
  internal static class MsSqlRes
  {
    public static string SqlDataConnectionEditor_lbDatabase_Text => "Database:";
  }

  /// <summary>Texts of the SQL Server Generate Script pages.</summary>
  internal static class SqlSchemaExportRes
  {
    public static string SqlSchemaExportObjectsPage_lbWarning_Text => "Some objects of this server cannot be scripted for SQL Azure.";
  }
}
