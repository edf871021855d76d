// Stands in for SQL Server and the IDE's SQL Server provider: the connection support, its connections and
// commands. A server is a folder (Data Source), each database a SQLite file <name>.db in it; the T-SQL that
// SQLite lacks is mapped here (USE, CREATE DATABASE, SET, PRINT, N'...', the schema dbo).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Devart.DbForge.DbObjects;
using Devart.Shell;
using Mono.Data.Sqlite;

namespace Devart.DbForge.SqlServer.DbObjects
{
  internal class SqlServerConnectionSupport : IDataConnectionSupport, IDbObjectNodeFactory
  {
    bool isOpen;

    public SqlServerConnectionSupport(string connectionString)
    {
      ConnectionString = connectionString;
      var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
      object value;
      Folder = builder.TryGetValue("Data Source", out value) || builder.TryGetValue("Server", out value) ? (string)value : string.Empty;
      Database = builder.TryGetValue("Initial Catalog", out value) || builder.TryGetValue("Database", out value) ? (string)value : "master";
      ServerInformation = new SqlServerInformation();
    }

    public string Folder { get; private set; }
    public string ConnectionString { get; private set; }
    public string Database { get; private set; }
    public Guid Provider => Constants.SqlProviderId;
    public IServerInformation ServerInformation { get; private set; }
    public SchemaType SchemaType => SchemaType.Server;
    public IHierarchy Hierarchy => null;
    public IDataConnection DataConnection => ServiceManager.TryGetService<IDataConnectionService>()?.FirstOrDefault(c => c.ConnectionSupport == this);
    public IDbObjectNodeFactory DbObjectNodeFactory => this;
    public SummaryTypes SupportedTypes => SummaryTypes.Properties;
    public bool IsOpen => isOpen;
    public bool SupportKillIDbConnection => false;

    /// <summary>The file of a database: an existing one whose name matches without case, else a new name.</summary>
    public static string DatabaseFile(string folder, string database)
    {
      string name = SqlServerNameConverter.Unquote(database);
      if (Directory.Exists(folder))
        foreach (string file in Directory.GetFiles(folder, "*.db"))
          if (string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase))
            return file;
      return Path.Combine(folder, name + ".db");
    }

    public void Open()
    {
      using (var connection = new SqlServerConnection(Folder, Database))
        connection.Open();
      isOpen = true;
    }

    public void Ping()
    {
      if (!Directory.Exists(Folder))
      {
        isOpen = false;
        throw new SqliteException(string.Format("The server '{0}' is not available.", Folder));
      }
    }

    public bool IsFatalError(Exception exception) => !Directory.Exists(Folder);

    public IDbConnectionExtension LockIDbConnection(IAsyncOperation operation)
    {
      var connection = new SqlServerConnection(Folder, Database);
      connection.Open();
      return connection;
    }

    public void UnlockIDbConnection(IDbConnection connection, bool close = false) => connection?.Dispose();

    public void KillIDbConnectionAsync(IDbConnection connection, object state, object callback) => connection?.Close();

    public void ChangeDatabase(IDbConnection connection, string database) => connection.ChangeDatabase(database);

    public IDbCommandExtension CreateCommand(string sql) => new SqlServerCommand { CommandText = sql };

    public IDbObject FindDatabase(string name, IDbCommandExtension command)
    {
      string file = DatabaseFile(Folder, name);
      return File.Exists(file) ? new SqlDatabase(this, Path.GetFileNameWithoutExtension(file)) : null;
    }

    public ICollection GetDatabaseNames(bool force)
    {
      var names = Directory.GetFiles(Folder, "*.db").Select(f => Path.GetFileNameWithoutExtension(f)).ToList();
      names.Sort(StringComparer.OrdinalIgnoreCase);
      return names;
    }

    /// <summary>The object of the given type and name ("database.schema.name" or shorter) in the current database.</summary>
    public IDbObject CreateObjectByType(string fullName, bool describe, bool forceCreate, bool forceRefresh, string ownerType, params string[] types)
    {
      string[] parts = (fullName ?? string.Empty).Split('.');
      var database = FindDatabase(parts.Length > 2 ? parts[0] : Database, null) as SqlDatabase;
      if (database == null)
        return null;
      foreach (string type in types)
        foreach (DbObject dbObject in database.ReadObjects(type, null))
          if (string.Equals(dbObject.Name, SqlServerNameConverter.Unquote(parts[parts.Length - 1]), StringComparison.OrdinalIgnoreCase))
          {
            if (describe)
              dbObject.Describe(forceRefresh, null);
            return dbObject;
          }
      return null;
    }

    public void CreateChildren(IList children, IDbCommandExtension command, bool forceRefresh, SchemaType schemaType, IAsyncOperation operation)
    {
      foreach (string name in GetDatabaseNames(forceRefresh))
        children.Add(new SqlDatabase(this, name));
    }

    public object GetProperty(string name) => name == "Encoding" ? Encoding.UTF8 : null;

    public IDbScript CreateScript(string text) => new SqlServerScript(text);

    public int GetNodeImageIndex(string objectType) => 0;

    public override string ToString() => Folder;
  }

  internal class SqlServerInformation : IServerInformation
  {
    static readonly Dictionary<string, object> properties = new Dictionary<string, object>
    {
      { "Delimiter", "GO" }, { "AnsiQuotes", true }, { "Trigger", true }, { "IsSqlAzure", false }, { "ServerVersion", "15.0" }
    };

    /// <summary>SQL Server 2019.</summary>
    public int ServerVersionNumber => 15000000;
    public object GetProperty(string name) => properties.TryGetValue(name, out object value) ? value : null;
    public bool IsPropertySupported(string name) => properties.ContainsKey(name);
  }

  /// <summary>A connection to one database of the server; USE and ChangeDatabase move it to another file.</summary>
  internal class SqlServerConnection : IDbConnectionExtension
  {
    readonly string folder;
    SqliteConnection inner;

    public SqlServerConnection(string folder, string database)
    {
      this.folder = folder;
      Database = database;
    }

    public SqliteConnection Inner => inner;
    public string Database { get; private set; }
    public string ConnectionString { get { return "Data Source=" + folder + ";Initial Catalog=" + Database; } set { } }
    public int ConnectionTimeout => 15;
    public ConnectionState State => inner == null ? ConnectionState.Closed : inner.State;

    public void Open()
    {
      if (!Directory.Exists(folder))
        throw new SqliteException(string.Format("The server '{0}' is not available.", folder));
      string file = SqlServerConnectionSupport.DatabaseFile(folder, Database);
      if (!File.Exists(file) && !string.Equals(Database, "master", StringComparison.OrdinalIgnoreCase))
        throw new SqliteException(string.Format("Cannot open database \"{0}\" requested by the login.", Database));
      Database = Path.GetFileNameWithoutExtension(file);
      inner = new SqliteConnection("Data Source=" + file + ";Version=3");
      inner.Open();
      using (var pragma = new SqliteCommand("PRAGMA foreign_keys = ON", inner))
        pragma.ExecuteNonQuery();
    }

    public void ChangeDatabase(string databaseName)
    {
      string old = Database;
      Close();
      Database = SqlServerNameConverter.Unquote(databaseName);
      try
      {
        Open();
      }
      catch
      {
        Database = old;
        Open();
        throw;
      }
    }

    public void Close()
    {
      inner?.Dispose();
      inner = null;
    }

    public void Dispose() => Close();

    public IDbTransaction BeginTransaction() => inner.BeginTransaction();
    public IDbTransaction BeginTransaction(IsolationLevel il) => inner.BeginTransaction(il);
    public IDbCommand CreateCommand() => new SqlServerCommand { Connection = this };

    /// <summary>
    /// The statement as SQLite runs it, or null when it was done here: USE changes the database, CREATE
    /// DATABASE makes the file, SET and PRINT do nothing.
    /// </summary>
    public string Prepare(string sql)
    {
      string text = MapText(sql).Trim().TrimEnd(';').Trim();
      string[] words = text.Split(new[] { ' ', '\t', '\r', '\n' }, 3, StringSplitOptions.RemoveEmptyEntries);
      string first = words.Length > 0 ? words[0].ToUpperInvariant() : string.Empty;
      if (first == "USE" && words.Length > 1)
      {
        ChangeDatabase(words[1]);
        return null;
      }
      if (first == "CREATE" && words.Length > 2 && words[1].Equals("DATABASE", StringComparison.OrdinalIgnoreCase))
      {
        string name = SqlServerNameConverter.Unquote(words[2].Split(new[] { ' ', '\t', '\r', '\n', ';' }, 2)[0]);
        string file = SqlServerConnectionSupport.DatabaseFile(folder, name);
        if (File.Exists(file))
          throw new SqliteException(string.Format("Database '{0}' already exists. Choose a different database name.", name));
        SqliteConnection.CreateFile(file);
        return null;
      }
      Match createOrAlter = Regex.Match(text, @"^CREATE\s+OR\s+ALTER\s+(VIEW|TRIGGER)\s+(\[[^\]]*\]|""[^""]*""|[\w$#@]+)", RegexOptions.IgnoreCase);
      if (createOrAlter.Success)
        text = string.Format("DROP {0} IF EXISTS {1};\nCREATE {0} {1}", createOrAlter.Groups[1].Value, createOrAlter.Groups[2].Value) + text.Substring(createOrAlter.Length);
      return first == "SET" || first == "PRINT" || first == "GO" || text.Length == 0 ? null : text;
    }

    /// <summary>
    /// Outside strings, identifiers and comments: N'...' becomes '...', the schema dbo is dropped from qualified
    /// names, and the size (max) from types.
    /// </summary>
    static string MapText(string sql)
    {
      var sb = new StringBuilder(sql.Length);
      int i = 0;
      while (i < sql.Length)
      {
        char c = sql[i];
        int end = SqlServerScript.SkipQuoted(sql, i);
        if (end > i)
        {
          string token = sql.Substring(i, end - i);
          int next = end;
          while (next < sql.Length && char.IsWhiteSpace(sql[next]))
            next++;
          bool dbo = (token.Equals("[dbo]", StringComparison.OrdinalIgnoreCase) || token.Equals("\"dbo\"", StringComparison.OrdinalIgnoreCase)) && next < sql.Length && sql[next] == '.';
          if (dbo)
            end = SkipSpaces(sql, next + 1);
          else
            sb.Append(token);
          i = end;
          continue;
        }
        if (char.IsLetter(c) || c == '_')
        {
          int start = i;
          while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$'))
            i++;
          string word = sql.Substring(start, i - start);
          int next = SkipSpaces(sql, i);
          if ((word == "N" || word == "n") && i < sql.Length && sql[i] == '\'')
            continue;
          if (word.Equals("dbo", StringComparison.OrdinalIgnoreCase) && next < sql.Length && sql[next] == '.' && (start == 0 || sql[start - 1] != '.'))
          {
            i = SkipSpaces(sql, next + 1);
            continue;
          }
          if (word.Equals("max", StringComparison.OrdinalIgnoreCase) && next < sql.Length && sql[next] == ')' && sb.ToString().TrimEnd().EndsWith("("))
          {
            sb.Length = sb.ToString().TrimEnd().Length - 1;
            i = next + 1;
            continue;
          }
          sb.Append(word);
          continue;
        }
        sb.Append(c);
        i++;
      }
      return sb.ToString();
    }

    static int SkipSpaces(string text, int i)
    {
      while (i < text.Length && char.IsWhiteSpace(text[i]))
        i++;
      return i;
    }
  }

  /// <summary>A command on a stand-in connection; the text is mapped to SQLite when it runs.</summary>
  internal class SqlServerCommand : IDbCommandExtension
  {
    readonly SqliteCommand inner = new SqliteCommand();

    public IDbConnection Connection { get; set; }
    public string CommandText { get; set; }
    public int CommandTimeout { get; set; }
    public CommandType CommandType { get; set; } = CommandType.Text;
    public IDbTransaction Transaction { get; set; }
    public UpdateRowSource UpdatedRowSource { get; set; }
    public IDataParameterCollection Parameters => inner.Parameters;
    public IDbDataParameter CreateParameter() => inner.CreateParameter();
    public void Prepare() { }
    public void Cancel() => inner.Cancel();
    public void Dispose() => inner.Dispose();

    // Returns false when the statement was done by the connection itself.
    bool Bind()
    {
      var connection = (SqlServerConnection)Connection;
      if (connection == null || connection.State != ConnectionState.Open)
        throw new InvalidOperationException("The command has no open connection.");
      string text = connection.Prepare(CommandText);
      inner.Connection = connection.Inner;
      inner.Transaction = Transaction as SqliteTransaction;
      inner.CommandText = text ?? "SELECT NULL WHERE 0";
      return text != null;
    }

    public int ExecuteNonQuery() => Bind() ? inner.ExecuteNonQuery() : 0;
    public object ExecuteScalar() => Bind() ? inner.ExecuteScalar() : null;
    public IDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);

    public IDataReader ExecuteReader(CommandBehavior behavior)
    {
      Bind();
      return new SqlServerDataReader(inner.ExecuteReader(behavior));
    }
  }

  /// <summary>
  /// A reader whose provider-specific values are the values as T-SQL literals (NULL, numbers, N'text', 0x...,
  /// dates), the form the script generator writes them in.
  /// </summary>
  internal class SqlServerDataReader : DbDataReader
  {
    readonly SqliteDataReader inner;

    public SqlServerDataReader(SqliteDataReader inner)
    {
      this.inner = inner;
    }

    public override object GetProviderSpecificValue(int ordinal) => new Literal(ToLiteral(inner.GetValue(ordinal), inner.GetDataTypeName(ordinal)));
    public override Type GetProviderSpecificFieldType(int ordinal) => typeof(Literal);

    public static string ToLiteral(object value, string typeName)
    {
      switch (value)
      {
        case null: case DBNull _: return "NULL";
        case bool b: return b ? "1" : "0";
        case byte[] bytes: return "0x" + BitConverter.ToString(bytes).Replace("-", string.Empty);
        case DateTime d: return "'" + d.ToString("yyyy-MM-ddTHH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + "'";
        case string s:
          return ((typeName ?? string.Empty).StartsWith("n", StringComparison.OrdinalIgnoreCase) || (typeName ?? string.Empty).Length == 0 ? "N'" : "'") + s.Replace("'", "''") + "'";
        case Guid g: return "'" + g.ToString().ToUpperInvariant() + "'";
        case IFormattable f: return f.ToString(value is double || value is float ? "R" : null, System.Globalization.CultureInfo.InvariantCulture);
        default: return "N'" + value.ToString().Replace("'", "''") + "'";
      }
    }

    /// <summary>A value already written as a literal.</summary>
    public sealed class Literal
    {
      readonly string text;

      public Literal(string text)
      {
        this.text = text;
      }

      public override string ToString() => text;
    }

    public override object this[int ordinal] => inner[ordinal];
    public override object this[string name] => inner[name];
    public override int Depth => inner.Depth;
    public override int FieldCount => inner.FieldCount;
    public override bool HasRows => inner.HasRows;
    public override bool IsClosed => inner.IsClosed;
    public override int RecordsAffected => inner.RecordsAffected;
    public override bool GetBoolean(int ordinal) => inner.GetBoolean(ordinal);
    public override byte GetByte(int ordinal) => inner.GetByte(ordinal);
    public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
    public override char GetChar(int ordinal) => inner.GetChar(ordinal);
    public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
    public override string GetDataTypeName(int ordinal) => inner.GetDataTypeName(ordinal);
    public override DateTime GetDateTime(int ordinal) => inner.GetDateTime(ordinal);
    public override decimal GetDecimal(int ordinal) => inner.GetDecimal(ordinal);
    public override double GetDouble(int ordinal) => inner.GetDouble(ordinal);
    public override IEnumerator GetEnumerator() => inner.GetEnumerator();
    public override Type GetFieldType(int ordinal) => inner.GetFieldType(ordinal);
    public override float GetFloat(int ordinal) => inner.GetFloat(ordinal);
    public override Guid GetGuid(int ordinal) => inner.GetGuid(ordinal);
    public override short GetInt16(int ordinal) => inner.GetInt16(ordinal);
    public override int GetInt32(int ordinal) => inner.GetInt32(ordinal);
    public override long GetInt64(int ordinal) => inner.GetInt64(ordinal);
    public override string GetName(int ordinal) => inner.GetName(ordinal);
    public override int GetOrdinal(string name) => inner.GetOrdinal(name);
    public override DataTable GetSchemaTable() => inner.GetSchemaTable();
    public override string GetString(int ordinal) => inner.GetString(ordinal);
    public override object GetValue(int ordinal) => inner.GetValue(ordinal);
    public override int GetValues(object[] values) => inner.GetValues(values);
    public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal);
    public override bool NextResult() => inner.NextResult();
    public override bool Read() => inner.Read();
    public override void Close() => inner.Close();
  }
}
