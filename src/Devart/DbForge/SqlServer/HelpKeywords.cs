/*
 * Each value equals its constant's own name, so a topic key matches the page name. Because the
 * strings are const, their values are copied into the calling code when it is compiled.
 */
namespace Devart.DbForge.SqlServer
{
  /// <summary>Help topics of the SQL Server Generate Script wizard pages.</summary>
  internal static class HelpKeywords
  {
    public const string SchemaExportConnectionPage = "SchemaExportConnectionPage";
    public const string SchemaExportErrorsPage = "SchemaExportErrorsPage";
    public const string SchemaExportFinishPage = "SchemaExportFinishPage";
    public const string SchemaExportObjectsPage = "SchemaExportObjectsPage";
    public const string SchemaExportOptionsPage = "SchemaExportOptionsPage";
    public const string SchemaExportProgressPage = "SchemaExportProgressPage";
  }
}
