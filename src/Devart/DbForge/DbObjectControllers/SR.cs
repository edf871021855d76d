/*
 * Every member returns a fixed literal. The Comment texts are complete SQL comment blocks ending
 * in \r\n, and the For words are the object kinds that fill {0} of CommentDefinitionPattern.
 */
namespace Devart.DbForge.DbObjectControllers
{
  /// <summary>
  /// Texts of the script generators: the comments they write into scripts and their messages.
  /// </summary>
  internal static class SR
  {
    public static string ProcessDependenciesMessage => "Processing dependencies...";
    /// <summary>
    /// {0} takes the error text. The message is phrased as a yes/no question, so answering yes
    /// stops the generation.
    /// </summary>
    public static string ErrorGeneratingDDL => "An error occurred while generating the script.\r\n{0}\r\n\r\nStop generating the script?";

    /// <summary>
    /// Three "--" lines with the title in the middle, ready to be written before the dropped
    /// objects.
    /// </summary>
    public static string CommentDropping => "--\r\n-- Dropping objects\r\n--\r\n";
    /// <summary>{0}: full object name.</summary>
    public static string CommentDefinition => "--\r\n-- Definition for {0}\r\n--\r\n";
    /// <summary>{0}: object kind (ForTable, ...), {1}: full object name.</summary>
    public static string CommentDefinitionPattern => "--\r\n-- Definition for {0} {1}\r\n--\r\n";

    /// <summary>
    /// These are lower-case nouns so they read mid-sentence: CommentDefinitionPattern with ForTable
    /// and a name N gives the middle line "-- Definition for table N".
    /// </summary>
    public static string ForTable => "table";
    public static string ForView => "view";
    public static string ForProcedure => "stored procedure";
    public static string ForFunction => "function";
    public static string ForTrigger => "trigger";
    public static string ForPackage => "package";
    public static string ForSequence => "sequence";
    public static string ForMaterializedView => "materialized view";
    public static string ForMaterializedViewLog => "materialized view log";
    public static string ForSynonym => "synonym";
    public static string ForCluster => "cluster";
    public static string ForDbLink => "database link";
    public static string ForUser => "user";
    public static string ForRole => "role";
    public static string ForProfile => "profile";
    public static string ForEvent => "event";
    public static string ForDatabase => "database";
  }
}
