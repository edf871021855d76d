// Stand-in for the IDE's SQL execution contracts: the script parser (IDbScript) and its statement events,
// the asynchronous SQL operation, and QueryHelper.
using System;
using System.Data;
using System.Drawing;
using System.IO;
using Devart.Shell;

namespace Devart.DbForge
{
  /// <summary>A connection lent by connection support.</summary>
  public interface IDbConnectionExtension : IDbConnection
  {
  }

  public enum SqlStatementType { Unknown, Select, Insert, Update, Delete, Create, Alter, Drop, Use, Database, Set, Other }

  public enum SqlStatementStatus { None, Succeeded, Failed, Cancelled }

  /// <summary>One statement of a script with where it starts.</summary>
  public interface ISqlStatement
  {
    string Text { get; }
    SqlStatementType StatementType { get; }
    long Offset { get; }
    int LineNumber { get; }
    int LinePosition { get; }
  }

  public class DbStatementExecuteEventArgs : EventArgs
  {
    public DbStatementExecuteEventArgs(ISqlStatement statement)
    {
      Statement = statement;
    }

    public ISqlStatement Statement { get; private set; }
    public string Text => Statement.Text;
    public SqlStatementType StatementType => Statement.StatementType;
    public long Offset => Statement.Offset;
    /// <summary>Set by the handler: Cancelled stops the script.</summary>
    public SqlStatementStatus StatementStatus { get; set; }
  }

  public delegate void StatementExecuteEventHandler(object sender, DbStatementExecuteEventArgs e);

  public class ScriptErrorEventArgs : EventArgs
  {
    public ScriptErrorEventArgs(Exception exception, int lineNumber, int linePosition)
    {
      Exception = exception;
      LineNumber = lineNumber;
      LinePosition = linePosition;
    }

    public Exception Exception { get; private set; }
    public int LineNumber { get; private set; }
    public int LinePosition { get; private set; }
    /// <summary>Set by the handler to go on with the next statement.</summary>
    public bool Ignore { get; set; }
  }

  public delegate void ScriptErrorEventHandler(object sender, ScriptErrorEventArgs e);

  /// <summary>A script read from text: Execute raises StatementExecute for each statement in order.</summary>
  public interface IDbScript
  {
    event StatementExecuteEventHandler StatementExecute;
    event ScriptErrorEventHandler Error;
    IDbConnection Connection { get; set; }
    void Open(TextReader reader);
    void Execute();
  }

  /// <summary>Runs one fragment of SQL on a connection.</summary>
  public interface IAsyncSqlOperation
  {
    ISqlStatement FragmentSqlStatement { get; set; }
    string FragmentText { get; set; }
    /// <summary>X is the line position, Y the line number of the fragment.</summary>
    Rectangle FragmentRange { get; set; }
    IDbConnection ExternalConnection { get; set; }
    void Invoke();
    void Cancel();
  }

  public static class QueryHelper
  {
    public static int ExecuteNonQuery(IDbCommandExtension command, string sql)
    {
      command.CommandText = sql;
      return command.ExecuteNonQuery();
    }

    /// <summary>Runs a query; the server information is the dialect the query was written for.</summary>
    public static IDataReader ExecuteReader(IDbCommandExtension command, string sql, IServerInformation serverInformation)
    {
      command.CommandText = sql;
      return command.ExecuteReader();
    }
  }
}
