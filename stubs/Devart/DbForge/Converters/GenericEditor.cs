// Stand-in for the SQL Server editor's parsing types; the modules name them only in using aliases.
namespace Devart.DbForge.Converters.SqlServer.Native.GenericEditor
{
  /// <summary>A DML statement found by the editor's parser.</summary>
  public class DmlStatement
  {
  }

  public delegate void ParsingHandler(DmlStatement statement);
}
