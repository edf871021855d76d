// Stands in for the IDE's SQL Server provider services: the name converter, the language service and formatter,
// the schema comparison service writing the DDL of the objects it is handed, the script parser, the SQL
// executor, the source decryptor, and SqlServerProvider.Register, which puts them in the SQL Server provider container.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Devart.DbForge.DbObjects;
using Devart.DbForge.Compare;
using Devart.Shell;
using Devart.Shell.Common.AsyncOperation;

namespace Devart.DbForge.SqlServer.DbObjects
{
  /// <summary>Registers the SQL Server stand-in's services into the SQL Server provider container.</summary>
  public static class SqlServerProvider
  {
    public static void Register(IIocContainer container)
    {
      var target = (IocContainer)container;
      target.Register<IDataConnectionSupport, SqlServerConnectionSupport>();
      target.Register<IDataConnectionHierarchy, SqlServerStructureHierarchy>("StructureHierarchy");
      target.Register<UI.Interfaces.IDatabaseComboBoxPresenter, UI.Interfaces.DatabaseComboBoxPresenter>();
      target.RegisterInstance<ISchemaObjectNameConverter>(new SqlServerNameConverter());
      target.Register<IDbLanguageService, SqlServerLanguageService>();
      target.Register<IComparisonService, SqlServerComparisonService>();
      target.Register<ISchemaComparisonOptions, SqlServerComparisonOptions>();
      target.Register<IDbObjectDescriber, SqlServerObjectDescriber>();
      target.Register<ISqlExecutor, SqlServerSqlExecutor>();
      target.Register<ISourceObjectDecryptor, SqlServerObjectDecryptor>();
    }
  }

  /// <summary>Objects on the stand-in are never created WITH ENCRYPTION: their text stays as described.</summary>
  internal class SqlServerObjectDecryptor : ISourceObjectDecryptor
  {
    public void DecryptObjects(string database, List<IDbObject> objects, IDataConnectionSupport connectionSupport)
    {
    }
  }

  /// <summary>Names are quoted with [...] and compared without case.</summary>
  internal class SqlServerNameConverter : ISchemaObjectNameConverter
  {
    /// <summary>
    /// This list holds only some of T-SQL's reserved keywords. Words that SQL Server also reserves,
    /// such as EXISTS or IDENTITY, are not in it, so with a "needed" option Validate leaves them
    /// unquoted.
    /// </summary>
    static readonly HashSet<string> reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
      "ADD", "ALL", "ALTER", "AND", "AS", "BEGIN", "BY", "CASE", "CHECK", "COLUMN", "CONSTRAINT", "CREATE", "DATABASE", "DEFAULT",
      "DELETE", "DROP", "END", "EXEC", "FOREIGN", "FROM", "GROUP", "IN", "INDEX", "INSERT", "INTO", "IS", "JOIN", "KEY", "NOT",
      "NULL", "OR", "ORDER", "PRIMARY", "PROCEDURE", "REFERENCES", "SELECT", "SET", "TABLE", "TO", "TRIGGER", "UNION", "UNIQUE",
      "UPDATE", "USE", "USER", "VALUES", "VIEW", "WHERE"
    };

    public static string Quote(string name) => "[" + Unquote(name).Replace("]", "]]") + "]";

    public static string Unquote(string name)
    {
      name = (name ?? string.Empty).Trim();
      if (name.Length > 1 && name[0] == '[' && name[name.Length - 1] == ']')
        return name.Substring(1, name.Length - 2).Replace("]]", "]");
      if (name.Length > 1 && name[0] == '"' && name[name.Length - 1] == '"')
        return name.Substring(1, name.Length - 2).Replace("\"\"", "\"");
      return name;
    }

    public static bool Same(string name1, string name2) => string.Equals(Unquote(name1), Unquote(name2), StringComparison.OrdinalIgnoreCase);

    public string Validate(string name) => Quote(name);

    /// <summary>Quotes always, or with a "needed" option only names that are not plain identifiers or are reserved words.</summary>
    public string Validate(string name, ValidateOptions options)
    {
      if ((options & ValidateOptions.SchemaIncluded) != 0 && !string.IsNullOrEmpty(name) && name.Contains('.') && !name.StartsWith("["))
        return string.Join(".", name.Split('.').Select(part => Validate(part, options & ~ValidateOptions.SchemaIncluded)));
      const ValidateOptions needed = ValidateOptions.QuoteIfNeeded | ValidateOptions.CheckReservedWords | ValidateOptions.FullProhibitedWords | ValidateOptions.SpecificCharsAndFirstLetter;
      string plain = Unquote(name);
      if ((options & needed) != 0 && Regex.IsMatch(plain, @"^[A-Za-z_][A-Za-z0-9_@#$]*$") && !reserved.Contains(plain))
        return plain;
      return Quote(plain);
    }

    public int Compare(string name1, string name2, ValidateOptions options) => string.Compare(Unquote(name1), Unquote(name2), StringComparison.OrdinalIgnoreCase);

    public string Build(params string[] parts) => string.Join(".", parts.Where(part => !string.IsNullOrEmpty(part)).Select(Quote));

    public string NormalizeObjectName(string name) => Unquote(name);
  }

  internal class SqlServerLanguageService : IDbLanguageService
  {
    public SqlServerLanguageService(IIocContainer container)
    {
      NameConverter = container.Resolve<ISchemaObjectNameConverter>();
    }

    public ISchemaObjectNameConverter NameConverter { get; private set; }
    public ICodeFormatter CreateFormatter() => new SqlServerFormatter();
  }

  /// <summary>Lays text out plainly: Windows line ends, no trailing blanks.</summary>
  internal class SqlServerFormatter : ICodeFormatter
  {
    public string FormatText(string text) => text == null ? null : string.Join("\r\n", Regex.Split(text, "\r\n|\n|\r").Select(line => line.TrimEnd()));
    public string FormatText(string text, IOptionGroup options, CodeFormatterSettings settings) => FormatText(text);
  }

  /// <summary>Comparison options: own values, and those of the groups registered into them.</summary>
  internal class SqlServerComparisonOptions : GenericOptionsBase, ISchemaComparisonOptions, ICloneable
  {
    List<IOptionGroup> groups = new List<IOptionGroup>();

    public SqlServerComparisonOptions()
    {
      foreach (string name in new[] { "IncludeUseDatabase" })
        base.SetValue(name, true);
      foreach (string name in new[] { "ScriptCreateDatabase", "ExcludeComments", "IncludePrintComments", "IgnorePrimaryKeys", "IgnoreUniqueKeys",
        "IgnoreForeignKeys", "IgnoreCheckConstraints", "IgnoreIndexes", "IgnoreTableDMLTriggers", "IgnoreInsteadOfTriggers", "ExecuteAsSingleTransaction" })
        base.SetValue(name, false);
    }

    IOptionGroup Holder(string name) => groups.LastOrDefault(group => group.IsOptionSupported(name));
    public void RegisterOptionGroup(IOptionGroup group) => groups.Add(group);
    public override bool IsOptionSupported(string name) => base.IsOptionSupported(name) || Holder(name) != null;
    public override object GetValue(string name)
    {
      IOptionGroup holder = Holder(name);
      return holder != null ? holder.GetValue(name) : base.GetValue(name);
    }

    public override void SetValue(string name, object value)
    {
      IOptionGroup holder = Holder(name);
      if (holder != null)
        holder.SetValue(name, value);
      else
        base.SetValue(name, value);
    }

    public override object Clone()
    {
      var clone = (SqlServerComparisonOptions)base.Clone();
      clone.groups = new List<IOptionGroup>(groups);
      return clone;
    }
  }

  /// <summary>
  /// Writes the scripts that turn the target objects into the source objects: a source with no target is
  /// created, a target with no source dropped (drops first), a database source with its target only gives its USE.
  /// An empty placeholder (EmptyDbObject) stands for the object being absent on its side. Statements are separated by GO.
  /// </summary>
  internal class SqlServerComparisonService : IComparisonService
  {
    public SqlServerComparisonService(IIocContainer container)
    {
      Container = container;
    }

    public IIocContainer Container { get; private set; }

    public string GetAlterScript(IDbObject source, IDbObject target, ISchemaComparisonOptions options, bool includeHeader, bool includeDependencies, bool useTransaction)
    {
      return GetAlterScript(source == null ? new List<IDbObject>() : new List<IDbObject> { source }, target == null ? new List<IDbObject>() : new List<IDbObject> { target },
        options, includeHeader, includeDependencies, useTransaction);
    }

    public string GetAlterScript(List<IDbObject> sources, List<IDbObject> targets, ISchemaComparisonOptions options, bool includeHeader, bool includeDependencies, bool useTransaction)
    {
      var writer = new StringWriter();
      WriteAlterScript(writer, sources, targets, options, includeHeader, includeDependencies, useTransaction);
      return writer.ToString();
    }

    /// <summary>The script, from a line of its own.</summary>
    public void WriteAlterScript(TextWriter writer, IList<IDbObject> sources, IList<IDbObject> targets, ISchemaComparisonOptions options, bool includeHeader, bool includeDependencies, bool useTransaction)
    {
      var script = new StringWriter();
      WriteScript(script, sources, targets ?? new List<IDbObject>(), options, useTransaction);
      if (script.GetStringBuilder().Length > 0)
      {
        writer.WriteLine();
        writer.Write(script.ToString());
      }
    }

    static void WriteScript(TextWriter writer, IList<IDbObject> sources, IList<IDbObject> targets, ISchemaComparisonOptions options, bool useTransaction)
    {
      bool transaction = useTransaction && Option(options, "ExecuteAsSingleTransaction");
      if (transaction)
        Write(writer, options, null, "BEGIN TRANSACTION");
      foreach (IDbObject target in targets.Where(t => !(t is EmptyDbObject) && (Absent(sources, t) || !(t is IDatabase) && !sources.Any(s => Same(s, t)))))
        Write(writer, options, "Drop " + Describe(target), target.GetDropText(options));
      foreach (IDbObject source in Order(sources).Where(s => !(s is EmptyDbObject)))
      {
        IDbObject target = Absent(targets, source) ? null : targets.FirstOrDefault(t => Same(t, source));
        if (source is IDatabase)
        {
          if (target == null)
            Write(writer, options, "Create database " + SqlServerNameConverter.Quote(source.Name), source.GetDdlText(options));
          if (Option(options, "IncludeUseDatabase"))
            Write(writer, options, null, "USE " + SqlServerNameConverter.Quote(source.Name));
        }
        else if (target != null)
          Write(writer, options, "Alter " + Describe(source), source.GetAlterText(target, options));
        else
        {
          Write(writer, options, "Create " + Describe(source), CreateText(source, options));
          if (source is IDbTable table && !Option(options, "IgnoreIndexes"))
            foreach (IDbObject index in table.Indexes)
              Write(writer, options, "Create " + Describe(index) + " on " + Describe(table), index.GetDdlText(options));
          if (source is IDbTable owner)
            foreach (IDbObject trigger in owner.Triggers)
              if (!Option(options, owner.ObjectType == "View" ? "IgnoreInsteadOfTriggers" : "IgnoreTableDMLTriggers"))
                Write(writer, options, "Create " + Describe(trigger), CreateText(trigger, options));
        }
      }
      if (transaction)
        Write(writer, options, null, "COMMIT TRANSACTION");
    }

    /// <summary>The object's DDL; with UseCreateOrAlter a view or trigger is written CREATE OR ALTER.</summary>
    static string CreateText(IDbObject dbObject, IOptionGroup options)
    {
      string ddl = dbObject.GetDdlText(options);
      return Option(options, "UseCreateOrAlter") ? Regex.Replace(ddl, @"^\s*CREATE\s+(VIEW|TRIGGER)\b", "CREATE OR ALTER $1", RegexOptions.IgnoreCase) : ddl;
    }

    static bool Option(IOptionGroup options, string name) => DbForgeUtils.GetOptionValue(options, name, false);

    static bool Same(IDbObject x, IDbObject y) => x.ObjectType == y.ObjectType && SqlServerNameConverter.Same(x.Name, y.Name) && SqlServerNameConverter.Same(x.Owner, y.Owner);

    static string Describe(IDbObject dbObject) => DbForgeUtils.GetStringResourceByType(dbObject.ObjectType, false) + " " + (dbObject is IDatabase ? SqlServerNameConverter.Quote(dbObject.Name) : SqlObject.Quoted(dbObject));

    /// <summary>The objects as given, but a table after the tables its foreign keys reference.</summary>
    static IEnumerable<IDbObject> Order(IList<IDbObject> sources)
    {
      var done = new List<IDbObject>();
      foreach (IDbObject source in sources)
        Visit(source, sources, done, new HashSet<IDbObject>());
      return done;
    }

    static void Visit(IDbObject dbObject, IList<IDbObject> all, List<IDbObject> done, HashSet<IDbObject> visiting)
    {
      if (done.Contains(dbObject) || !visiting.Add(dbObject))
        return;
      if (dbObject is IDbTable table && table.Constraints != null)
        foreach (IDbForeignKey key in table.Constraints.OfType<IDbForeignKey>())
          foreach (IDbObject referenced in all.Where(o => o is IDbTable && o.ObjectType == "Table" && SqlServerNameConverter.Same(o.Name, key.ReferencedTableName)))
            Visit(referenced, all, done, visiting);
      done.Add(dbObject);
    }

    /// <summary>One statement and GO, after its comment and PRINT when the options ask for them.</summary>
    static void Write(TextWriter writer, IOptionGroup options, string comment, string statement)
    {
      if (string.IsNullOrEmpty(statement))
        return;
      if (comment != null && !Option(options, "ExcludeComments"))
      {
        writer.WriteLine("--");
        writer.WriteLine("-- " + char.ToUpperInvariant(comment[0]) + comment.Substring(1));
        writer.WriteLine("--");
      }
      if (comment != null && Option(options, "IncludePrintComments"))
      {
        writer.WriteLine("PRINT (N'" + comment.Replace("'", "''") + "')");
        writer.WriteLine("GO");
      }
      writer.WriteLine(statement.Trim());
      writer.WriteLine("GO");
      writer.WriteLine();
    }

    /// <summary>Whether an empty placeholder on the side stands for the object: the object is absent there.</summary>
    static bool Absent(IList<IDbObject> side, IDbObject dbObject) => side.Any(o => o is EmptyDbObject && Same(o, dbObject));
  }

  internal class SqlServerStatement : ISqlStatement
  {
    public string Text { get; set; }
    public SqlStatementType StatementType { get; set; }
    public long Offset { get; set; }
    public int LineNumber { get; set; }
    public int LinePosition { get; set; }
  }

  /// <summary>
  /// A script split into statements on GO lines and on semicolons outside BEGIN...END; each statement is handed
  /// to StatementExecute, and run on the connection when the handler leaves its status unset.
  /// </summary>
  internal class SqlServerScript : IDbScript
  {
    string text;

    public SqlServerScript(string text)
    {
      this.text = text ?? string.Empty;
    }

    public event StatementExecuteEventHandler StatementExecute;
    public event ScriptErrorEventHandler Error;
    public IDbConnection Connection { get; set; }

    public void Open(TextReader reader) => text = reader.ReadToEnd();

    public void Execute()
    {
      foreach (SqlServerStatement statement in Split(text))
      {
        var args = new DbStatementExecuteEventArgs(statement);
        StatementExecute?.Invoke(this, args);
        if (args.StatementStatus == SqlStatementStatus.Cancelled)
          return;
        if (args.StatementStatus != SqlStatementStatus.None || Connection == null)
          continue;
        try
        {
          using (IDbCommand command = Connection.CreateCommand())
          {
            command.CommandText = statement.Text;
            command.ExecuteNonQuery();
          }
        }
        catch (DbException e)
        {
          var error = new ScriptErrorEventArgs(e, statement.LineNumber, statement.LinePosition);
          Error?.Invoke(this, error);
          if (!error.Ignore)
            throw;
        }
      }
    }

    /// <summary>The end of a string, quoted name or comment starting at i; i when none starts there.</summary>
    public static int SkipQuoted(string s, int i)
    {
      if (i + 1 < s.Length && s[i] == '-' && s[i + 1] == '-')
      {
        int end = s.IndexOf('\n', i);
        return end < 0 ? s.Length : end;
      }
      if (i + 1 < s.Length && s[i] == '/' && s[i + 1] == '*')
      {
        int end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
        return end < 0 ? s.Length : end + 2;
      }
      char close = s[i] == '\'' ? '\'' : s[i] == '"' ? '"' : s[i] == '[' ? ']' : '\0';
      if (close == '\0')
        return i;
      for (int j = i + 1; j < s.Length; j++)
        if (s[j] == close)
        {
          if (j + 1 < s.Length && s[j + 1] == close)
            j++;
          else
            return j + 1;
        }
      return s.Length;
    }

    public static List<SqlServerStatement> Split(string s)
    {
      var statements = new List<SqlServerStatement>();
      int start = 0, depth = 0, i = 0;
      while (i <= s.Length)
      {
        int lineStart = i == 0 || s[i - 1] == '\n' ? i : -1;
        Match go = lineStart >= 0 ? Regex.Match(s.Substring(i, Math.Min(s.Length - i, 200)), @"^[ \t]*GO(?![\w$#@])[ \t]*(\d+[ \t]*)?(--[^\n]*)?(\r?\n|$)", RegexOptions.IgnoreCase) : Match.Empty;
        if (i == s.Length || go.Success)
        {
          Add(statements, s, start, i);
          if (i == s.Length)
            break;
          start = i += go.Length;
          depth = 0;
          continue;
        }
        int end = SkipQuoted(s, i);
        if (end > i)
        {
          i = end;
          continue;
        }
        if (char.IsLetter(s[i]))
        {
          int wordStart = i;
          while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_'))
            i++;
          string word = s.Substring(wordStart, i - wordStart).ToUpperInvariant();
          if (word == "BEGIN" && !Regex.IsMatch(s.Substring(i, Math.Min(s.Length - i, 30)), @"^\s+(TRAN|TRANSACTION|DISTRIBUTED)\b", RegexOptions.IgnoreCase) || word == "CASE")
            depth++;
          else if (word == "END" && depth > 0)
            depth--;
          continue;
        }
        if (s[i] == ';' && depth == 0)
        {
          Add(statements, s, start, i);
          start = i + 1;
        }
        i++;
      }
      return statements;
    }

    // The statement starts after the blanks and comments before it.
    static void Add(List<SqlServerStatement> statements, string s, int start, int end)
    {
      while (start < end)
      {
        if (char.IsWhiteSpace(s[start]))
          start++;
        else if (s[start] == '-' || s[start] == '/')
        {
          int skipped = SkipQuoted(s, start);
          if (skipped == start)
            break;
          start = skipped;
        }
        else
          break;
      }
      string text = start < end ? s.Substring(start, end - start).TrimEnd() : string.Empty;
      if (text.Length == 0)
        return;
      int line = 1, lineStart = 0;
      for (int i = 0; i < start; i++)
        if (s[i] == '\n')
        {
          line++;
          lineStart = i + 1;
        }
      string first = Regex.Match(text, @"^[A-Za-z]+").Value.ToUpperInvariant();
      SqlStatementType type;
      if (!Enum.TryParse(first, true, out type) || type == SqlStatementType.Unknown || type == SqlStatementType.Other || type == SqlStatementType.Database)
        type = SqlStatementType.Other;
      statements.Add(new SqlServerStatement { Text = text, StatementType = type, Offset = start, LineNumber = line, LinePosition = start - lineStart + 1 });
    }
  }

  /// <summary>Runs SQL on a connection: a fragment at a time (Invoke), or the whole text as an operation (Start).</summary>
  internal class SqlServerSqlExecutor : AsyncUIOperation, ISqlExecutor
  {
    readonly Dictionary<string, object> properties = new Dictionary<string, object>();
    IDataConnectionSupport connectionSupport;
    IErrorProvider errorProvider;
    string moniker, sql, database;

    public event EventHandler<ShowDataEventArgs> ShowData;

    public ISqlStatement FragmentSqlStatement { get; set; }
    public string FragmentText { get; set; }
    public Rectangle FragmentRange { get; set; }
    public IDbConnection ExternalConnection { get; set; }
    public bool NavigateToError { set { properties["NavigateToError"] = value; } }
    public bool ShowErrorMessages { set { properties["ShowErrorMessages"] = value; } }
    public bool IsFragmentaryExecute { set { properties["IsFragmentaryExecute"] = value; } }
    public OutputLevel OutputLevel { set { properties["OutputLevel"] = value; } }
    public string Sql { set { sql = value; } }
    public string Moniker { set { moniker = value; } }
    public IErrorProvider ErrorProvider { set { errorProvider = value; } }
    public IDataConnectionSupport ConnectionSupport { set { connectionSupport = value; } }
    public string Database { set { database = value; } }
    public int PageLength { set { properties["PageLength"] = value; } }
    public void SetProperty(string name, object value) => properties[name] = value;

    /// <summary>Runs the fragment on the external connection; an error goes to the error provider when there is one, and its answer to the error list.</summary>
    public void Invoke()
    {
      try
      {
        using (IDbCommand command = ExternalConnection.CreateCommand())
        {
          command.CommandText = FragmentText;
          command.ExecuteNonQuery();
        }
      }
      catch (DbException e)
      {
        if (errorProvider == null)
          throw;
        ServiceManager.ErrorList.AddError(errorProvider.AddError(ErrorCategory.Error, e.Message.Replace("\r\n", " "), moniker, new TextSpan { Top = FragmentRange.Y, Left = FragmentRange.X }));
      }
    }

    /// <summary>Runs each statement of Sql on a connection of its own and hands out the result sets.</summary>
    protected override void DoWork()
    {
      IDbConnection connection = ExternalConnection ?? connectionSupport.LockIDbConnection(this);
      try
      {
        if (ExternalConnection == null && !string.IsNullOrEmpty(database))
          connectionSupport.ChangeDatabase(connection, database);
        var tables = new List<DataTable>();
        foreach (SqlServerStatement statement in SqlServerScript.Split(sql ?? FragmentText ?? string.Empty))
        {
          if (CancelRequested)
            throw new OperationCanceledException();
          using (IDbCommand command = connection.CreateCommand())
          {
            command.CommandText = statement.Text;
            using (IDataReader reader = command.ExecuteReader())
              if (reader.FieldCount > 0)
              {
                var table = new DataTable();
                table.Load(reader);
                tables.Add(table);
              }
          }
        }
        if (tables.Count > 0)
          ShowData?.Invoke(this, new ShowDataEventArgs(tables));
      }
      finally
      {
        if (ExternalConnection == null)
          connectionSupport.UnlockIDbConnection(connection);
      }
    }
  }
}
