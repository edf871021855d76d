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
  }
}
