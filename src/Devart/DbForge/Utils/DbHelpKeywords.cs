/*
 * Four string constants serve as help topic keywords, each value spelled exactly like its constant
 * name.
 */
namespace Devart.DbForge.Utils
{
  /// <summary>Help topics of the export and execution windows.</summary>
  internal static class DbHelpKeywords
  {
    /// <summary>
    /// Being const, these values are compiled into each caller, so changing one requires rebuilding
    /// the code that uses it.
    /// </summary>
    public const string ExecuteScriptCommandLine = "ExecuteScriptCommandLine";
    public const string ExecuteScriptFilePage = "ExecuteScriptFilePage";
    public const string GenerateScripts = "GenerateScripts";
    public const string OptionsGenerateDdlObjects = "OptionsGenerateDdlObjects";
  }
}
