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
  }
}
