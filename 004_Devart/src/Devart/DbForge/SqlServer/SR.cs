namespace Devart.DbForge.SqlServer
{
  /// <summary>
  /// Texts of the SQL Server script generation shared with the generic one.
  /// </summary>
  internal static class SR
  {
    public static string DdlOption_GenerateComments => "Generate comments";
    public static string DdlOptionDescription_GenerateComments => "Writes a comment before each object of the script.";
  }
}
