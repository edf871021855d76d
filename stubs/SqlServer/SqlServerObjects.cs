// Stands in for SQL Server's catalog as the IDE's SQL Server provider reads it: databases, tables with columns,
// keys, checks, indexes and triggers, and views, read from the SQLite catalog; and the object describer.
// An object's DDL text is its stored CREATE text, its drop text a plain DROP.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Devart.DbForge.DbObjects;
using Devart.Shell;
using Mono.Data.Sqlite;

namespace Devart.DbForge.SqlServer.DbObjects
{
  internal class SqlDatabase : DbDatabase, IDbObjectDescriberHost
  {
    public SqlDatabase(SqlServerConnectionSupport connectionSupport, string name)
    {
      ConnectionSupport = connectionSupport;
      Name = name;
      ObjectType = "Database";
      Tables = new DbObjectCollection(connectionSupport, "Tables", this) { ItemType = "Table" };
      Views = new DbObjectCollection(connectionSupport, "Views", this) { ItemType = "View" };
      Triggers = new DbObjectCollection(connectionSupport, "Triggers", this) { ItemType = "Trigger" };
    }

    SqlServerConnectionSupport Server => (SqlServerConnectionSupport)ConnectionSupport;
    public override string FullName => Name;
    public override string GetDdlText(IOptionGroup options) => "CREATE DATABASE " + SqlServerNameConverter.Quote(Name);
    public override string GetDropText(IOptionGroup options) => "DROP DATABASE " + SqlServerNameConverter.Quote(Name);
    public override string GetAlterText(IDbObject target, IOptionGroup options) => string.Empty;
    public IEnumerable<string> GetSchemaInfoGroups(IOptionGroup options) => new[] { "Table", "View", "Trigger" };

    public override void Describe(bool forceRefresh, IAsyncOperation operation)
    {
      if (!forceRefresh && Tables.Count + Views.Count + Triggers.Count > 0)
        return;
      ResetDescribe();
      foreach (DbObjectCollection collection in new[] { Tables, Views, Triggers })
        foreach (DbObject dbObject in ReadObjects(collection.ItemType, null))
          collection.Add(dbObject);
    }

    public override void ResetDescribe()
    {
      Tables.Clear();
      Views.Clear();
      Triggers.Clear();
    }

    public override void CreateChildren(IList children, IDbCommandExtension command, bool forceRefresh, SchemaType schemaType, IAsyncOperation operation)
    {
      Describe(forceRefresh, operation);
      foreach (DbObjectCollection collection in new[] { Tables, Views, Triggers })
        children.Add(collection);
    }

    /// <summary>Runs a catalog query on the database's file; each row as its column values.</summary>
    public List<object[]> Query(string sql, params object[] parameters)
    {
      var rows = new List<object[]>();
      using (var connection = new SqlServerConnection(Server.Folder, Name))
      {
        connection.Open();
        using (var command = new SqliteCommand(sql, connection.Inner))
        {
          for (int i = 0; i < parameters.Length; i++)
            command.Parameters.AddWithValue("@p" + i, parameters[i]);
          using (var reader = command.ExecuteReader())
            while (reader.Read())
            {
              var row = new object[reader.FieldCount];
              for (int i = 0; i < row.Length; i++)
                row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
              rows.Add(row);
            }
        }
      }
      return rows;
    }

    /// <summary>The tables, views, triggers or indexes of the database (of one table when given), by name.</summary>
    public IEnumerable<DbObject> ReadObjects(string objectType, string tableName)
    {
      string type = (objectType ?? string.Empty).ToLowerInvariant();
      string sql = "SELECT name, tbl_name, sql, (SELECT t.type FROM sqlite_master t WHERE t.name = m.tbl_name) FROM sqlite_master m " +
        "WHERE type = @p0 AND sql IS NOT NULL AND name NOT LIKE 'sqlite_%'" + (tableName == null ? "" : " AND tbl_name = @p1 COLLATE NOCASE") + " ORDER BY name";
      foreach (object[] row in Query(sql, type, tableName))
      {
        string name = (string)row[0], text = (string)row[2];
        switch (type)
        {
          case "table": yield return new SqlTable(this, name, text, "Table"); break;
          case "view": yield return new SqlTable(this, name, text, "View"); break;
          case "trigger": yield return new SqlTrigger(this, name, text, (string)row[1], row[3] as string == "view" ? "View" : "Table"); break;
          case "index": yield return new SqlIndex(this, name, text); break;
        }
      }
    }
  }

  /// <summary>What the objects of a database share: the schema dbo, the owner database, the stored text.</summary>
  internal static class SqlObject
  {
    public static void Init(DbObject dbObject, DbObject owner, SqlDatabase database, string name, string objectType)
    {
      dbObject.ConnectionSupport = database.ConnectionSupport;
      dbObject.Database = database;
      dbObject.OwnerObject = owner;
      dbObject.Owner = database.Name;
      // Every object gets the schema dbo in this stub, whereas in SQL Server a database's objects
      // can belong to other schemas, which its catalog reports.
      dbObject.SchemaName = "dbo";
      dbObject.Name = name;
      dbObject.ObjectType = objectType;
    }

    /// <summary>[dbo].[name], the name as T-SQL writes it.</summary>
    public static string Quoted(IDbObject dbObject) => SqlServerNameConverter.Quote(dbObject.SchemaName) + "." + SqlServerNameConverter.Quote(dbObject.Name);

    public static string ConstraintName(string text)
    {
      Match name = Regex.Match(text ?? string.Empty, @"^CONSTRAINT\s+(\[[^\]]*\]|""[^""]*""|\S+)", RegexOptions.IgnoreCase);
      return name.Success ? SqlServerNameConverter.Unquote(name.Groups[1].Value) : string.Empty;
    }

    public static string AddConstraint(IDbObject constraint, string text) => text == null ? string.Empty : "ALTER TABLE " + Quoted(constraint.OwnerObject) + " ADD " + text;

    public static string DropConstraint(IDbObject constraint) => "ALTER TABLE " + Quoted(constraint.OwnerObject) + " DROP CONSTRAINT " + SqlServerNameConverter.Quote(constraint.Name);

    public static string Drop(IDbObject dbObject) => "DROP " + dbObject.ObjectType.ToUpperInvariant() + " " + Quoted(dbObject);

    /// <summary>The target's text turned into the source's: nothing when they are the same, else a drop and a create.</summary>
    public static string Alter(IDbObject source, IDbObject target, IOptionGroup options)
    {
      string ddl = source.GetDdlText(options);
      return ddl == target.GetDdlText(options) ? string.Empty : target.GetDropText(options) + Environment.NewLine + "GO" + Environment.NewLine + ddl;
    }
  }

  /// <summary>A table or a view (both are IDbTable to the engine), with its columns, constraints and indexes.</summary>
  internal class SqlTable : DbTable
  {
    readonly SqlDatabase database;
    readonly string text;
    bool described;

    public SqlTable(SqlDatabase database, string name, string text, string objectType)
    {
      this.database = database;
      this.text = text;
      SqlObject.Init(this, database, database, name, objectType);
      Columns = new DbObjectCollection(ConnectionSupport, "Columns", this) { ItemType = "Column" };
      Constraints = new DbObjectCollection(ConnectionSupport, "Constraints", this) { ItemType = "Constraint" };
      Indexes = new DbIndexCollection(ConnectionSupport, "Indexes", this) { ItemType = "Index" };
      Triggers = new DbObjectCollection(ConnectionSupport, "Triggers", this) { ItemType = "Trigger" };
    }

    public override string FullName => GetNameWithSchema(null);
    public override string GetDropText(IOptionGroup options) => SqlObject.Drop(this);
    public override string GetAlterText(IDbObject target, IOptionGroup options) => SqlObject.Alter(this, target, options);

    /// <summary>The stored CREATE text; for a table without the table constraints the options leave out.</summary>
    public override string GetDdlText(IOptionGroup options)
    {
      Describe(false, null);
      if (ObjectType != "Table")
        return text;
      var parts = SplitDefinition(text, out int open, out int close);
      if (parts == null)
        return text;
      // A table constraint stays when the options keep its kind and the table still holds it (a copy may not).
      var kept = parts.Where(part => ConstraintKind(part) == null || !Skip(ConstraintKind(part), options) &&
        Constraints.Any(c => ((c as SqlConstraint)?.Text ?? (c as SqlForeignKey)?.Text) == part.Trim())).ToList();
      // Each part keeps its own spacing, so with nothing left out the text is the stored one.
      if (kept.Count == parts.Count)
        return text;
      return text.Substring(0, open + 1) + string.Join(",", kept) + text.Substring(close);
    }

    static bool Skip(string kind, IOptionGroup options)
    {
      string option = kind == "PRIMARY" ? "IgnorePrimaryKeys" : kind == "UNIQUE" ? "IgnoreUniqueKeys" : kind == "FOREIGN" ? "IgnoreForeignKeys" : kind == "CHECK" ? "IgnoreCheckConstraints" : null;
      return option != null && DbForgeUtils.GetOptionValue(options, option, false);
    }

    /// <summary>The comma-separated parts between the outer parentheses of a CREATE TABLE, with their positions.</summary>
    static List<string> SplitDefinition(string sql, out int open, out int close)
    {
      open = close = -1;
      var parts = new List<string>();
      int depth = 0, start = 0;
      for (int i = 0; i < sql.Length; i++)
      {
        int end = SqlServerScript.SkipQuoted(sql, i);
        if (end > i)
        {
          i = end - 1;
          continue;
        }
        if (sql[i] == '(' && depth++ == 0 && open < 0)
          start = (open = i) + 1;
        else if (sql[i] == ')' && --depth == 0 && close < 0)
        {
          parts.Add(sql.Substring(start, i - start));
          close = i;
        }
        else if (sql[i] == ',' && depth == 1 && close < 0)
        {
          parts.Add(sql.Substring(start, i - start));
          start = i + 1;
        }
      }
      return close < 0 ? null : parts;
    }

    /// <summary>PRIMARY, UNIQUE, FOREIGN or CHECK for a table constraint, null for a column.</summary>
    static string ConstraintKind(string part)
    {
      Match match = Regex.Match(part, @"^\s*(CONSTRAINT\s+(\[[^\]]*\]|""[^""]*""|\S+)\s+)?(PRIMARY|UNIQUE|FOREIGN|CHECK)\b", RegexOptions.IgnoreCase);
      return match.Success ? match.Groups[3].Value.ToUpperInvariant() : null;
    }

    public override void Describe(bool forceRefresh, IAsyncOperation operation)
    {
      if (described && !forceRefresh)
        return;
      ResetDescribe();
      foreach (object[] row in database.Query("SELECT name, type, \"notnull\", dflt_value, pk FROM pragma_table_info(@p0)", Name))
        Columns.Add(new SqlColumn(this, database, (string)row[0], (string)row[1] ?? string.Empty, Convert.ToInt64(row[2]) == 0, (string)row[3], Convert.ToInt64(row[4]) > 0));
      if (ObjectType == "Table")
      {
        var parts = SplitDefinition(text, out int open, out int close) ?? new List<string>();
        foreach (string part in parts)
        {
          string kind = ConstraintKind(part);
          if (kind != null && kind != "FOREIGN")
            Constraints.Add(new SqlConstraint(this, database, kind, part.Trim()));
        }
        // Foreign keys come from the catalog, which also knows those written on a column.
        var foreignParts = new Queue<string>(parts.Where(p => ConstraintKind(p) == "FOREIGN").Select(p => p.Trim()));
        foreach (var key in database.Query("SELECT id, \"table\" FROM pragma_foreign_key_list(@p0) GROUP BY id ORDER BY id DESC", Name))
          Constraints.Add(new SqlForeignKey(this, database, foreignParts.Count > 0 ? foreignParts.Dequeue() : null, (string)key[1]));
        foreach (DbObject index in database.ReadObjects("index", Name))
        {
          index.OwnerObject = this;
          Indexes.Add(index);
        }
      }
      described = true;
    }

    public override void ResetDescribe()
    {
      Columns.Clear();
      Constraints.Clear();
      Indexes.Clear();
      described = false;
    }
  }

  internal class SqlColumn : DbColumn
  {
    public SqlColumn(DbObject table, SqlDatabase database, string name, string type, bool nullable, string defaultValue, bool isPrimary)
    {
      SqlObject.Init(this, table, database, name, "Column");
      Nullable = nullable;
      IsPrimary = isPrimary;
      Match match = Regex.Match(type, @"^\s*([^(]*?)\s*(\(\s*(\w+)\s*(,\s*(\d+)\s*)?\))?\s*$");
      string typeName = match.Groups[1].Value.Trim('[', ']').ToLowerInvariant();
      DataType = new DbColumnType { TypeName = typeName, DefaultValue = defaultValue, IsDateTime = typeName.Contains("date") || typeName.Contains("time") };
      int size;
      if (int.TryParse(match.Groups[3].Value, out size))
      {
        if (typeName == "decimal" || typeName == "numeric")
        {
          DataType.Precision = size;
          DataType.Scale = match.Groups[5].Success ? int.Parse(match.Groups[5].Value) : 0;
        }
        else
          DataType.Length = size;
      }
      else if (match.Groups[3].Value.Equals("max", StringComparison.OrdinalIgnoreCase))
        DataType.Length = -1;
    }

    public override string FullName => Name;
    public override string GetDdlText(IOptionGroup options) => SqlServerNameConverter.Quote(Name) + " " + DataType.GetTypeString() + (Nullable ? " NULL" : " NOT NULL");
    public override string GetDropText(IOptionGroup options) => "ALTER TABLE " + SqlObject.Quoted(OwnerObject) + " DROP COLUMN " + SqlServerNameConverter.Quote(Name);
    public override string GetAlterText(IDbObject target, IOptionGroup options) => string.Empty;
    public override void Describe(bool forceRefresh, IAsyncOperation operation) { }
    public override void ResetDescribe() { }
  }

  /// <summary>A primary, unique or check constraint: its text as the table's CREATE TABLE writes it.</summary>
  internal class SqlConstraint : DbObject, IDbConstraint
  {
    public SqlConstraint(DbObject table, SqlDatabase database, string kind, string text)
    {
      SqlObject.Init(this, table, database, SqlObject.ConstraintName(text), kind == "PRIMARY" ? "PrimaryKey" : kind == "UNIQUE" ? "UniqueKey" : "Check");
      Text = text;
    }

    public string Text { get; private set; }
    public override string FullName => Name;
    public override string GetDdlText(IOptionGroup options) => SqlObject.AddConstraint(this, Text);
    public override string GetDropText(IOptionGroup options) => SqlObject.DropConstraint(this);
    public override string GetAlterText(IDbObject target, IOptionGroup options) => string.Empty;
    public override void Describe(bool forceRefresh, IAsyncOperation operation) { }
    public override void ResetDescribe() { }
  }

  internal class SqlForeignKey : DbForeignKey
  {
    public SqlForeignKey(DbObject table, SqlDatabase database, string text, string referencedTable)
    {
      SqlObject.Init(this, table, database, SqlObject.ConstraintName(text), "ForeignKey");
      Text = text;
      ReferencedTableName = referencedTable;
      ReferencedTableSchema = "dbo";
      ReferencedTableDatabase = database.Name;
    }

    public string Text { get; private set; }
    public override string FullName => Name;
    public override string GetDdlText(IOptionGroup options) => SqlObject.AddConstraint(this, Text);
    public override string GetDropText(IOptionGroup options) => SqlObject.DropConstraint(this);
    public override string GetAlterText(IDbObject target, IOptionGroup options) => string.Empty;
    public override void Describe(bool forceRefresh, IAsyncOperation operation) { }
    public override void ResetDescribe() { }
  }

  internal class SqlIndex : DbIndex
  {
    readonly string text;

    public SqlIndex(SqlDatabase database, string name, string text)
    {
      this.text = text;
      SqlObject.Init(this, null, database, name, "Index");
      Unique = Regex.IsMatch(text, @"^\s*CREATE\s+UNIQUE\b", RegexOptions.IgnoreCase);
    }

    public override string FullName => Name;
    public override string GetDdlText(IOptionGroup options) => text;
    public override string GetDropText(IOptionGroup options) => "DROP INDEX " + SqlServerNameConverter.Quote(Name);
    public override string GetAlterText(IDbObject target, IOptionGroup options) => SqlObject.Alter(this, target, options);
    public override void Describe(bool forceRefresh, IAsyncOperation operation) { }
    public override void ResetDescribe() { }
  }

  internal class SqlTrigger : DbTrigger
  {
    readonly string text;

    public SqlTrigger(SqlDatabase database, string name, string text, string tableName, string tableObjectType)
    {
      this.text = text;
      SqlObject.Init(this, null, database, name, "Trigger");
      TableName = tableName;
      TableObjectType = tableObjectType;
    }

    public override string FullName => GetNameWithSchema(null);
    public override string GetDdlText(IOptionGroup options) => text;
    public override string GetDropText(IOptionGroup options) => SqlObject.Drop(this);
    public override string GetAlterText(IDbObject target, IOptionGroup options) => SqlObject.Alter(this, target, options);
    public override void Describe(bool forceRefresh, IAsyncOperation operation) { }
    public override void ResetDescribe() { }
  }

  /// <summary>Reads the objects of one group (Table, View, Trigger) of a database, optionally only the named ones.</summary>
  internal class SqlServerObjectDescriber : IDbObjectDescriber
  {
    volatile bool cancelRequested;

    public event EventHandler<ObjectDescribingEventArgs> ObjectDescribing;
    public event EventHandler<GroupDescribingEventArgs> GroupDescribing;
    public event EventHandler<DescribeProgressEventArgs> Progress;
    public event EventHandler<DbObjectErrorEventArgs> Error;
    public event System.ComponentModel.CancelEventHandler StartOperation;
    public event EventHandler<AsyncExceptionEventArgs> Failed;

    public IDataConnectionSupport ConnectionSupport { get; set; }
    public IDbCommandExtension Command { get; set; }
    public IOptionGroup Options { get; set; }
    public bool ForceRefresh { get; set; }
    public bool CacheObjects { get; set; }
    public TextCache TextCache { get; set; }
    public string DatabaseName { get; set; }
    public string GroupName { get; set; }
    public string SchemaCriteria { get; set; }
    public object[] Criteria { get; set; }
    public bool CriteraContainsAllDatabaseObjects { get; set; }
    public IList<IDbObject> DescribedObjects { get; private set; } = new List<IDbObject>();
    public bool CancelRequested => cancelRequested;
    public bool IsDone { get; private set; } = true;
    public bool HasCompleted { get; private set; }

    public void Cancel() => cancelRequested = true;

    public void Invoke()
    {
      var args = new System.ComponentModel.CancelEventArgs();
      StartOperation?.Invoke(this, args);
      cancelRequested = args.Cancel;
      IsDone = HasCompleted = false;
      DescribedObjects = new List<IDbObject>();
      try
      {
        var group = new GroupDescribingEventArgs(GroupName, null);
        GroupDescribing?.Invoke(this, group);
        var database = ConnectionSupport.FindDatabase(DatabaseName ?? ConnectionSupport.Database, Command) as SqlDatabase;
        // Any schema criterion other than dbo finds nothing here, because this stub puts every
        // object in dbo, unlike SQL Server, where other schemas can hold objects.
        if (group.Cancel || database == null || (SchemaCriteria != null && !SqlServerNameConverter.Same(SchemaCriteria, "dbo")))
          return;
        var names = Criteria?.Select(c => c is IDbObject o ? o.Name : Convert.ToString(c)).ToList();
        var objects = database.ReadObjects(GroupName, null).Where(o => names == null || names.Any(n => Names(n, o))).ToList();
        for (int i = 0; i < objects.Count && !cancelRequested; i++)
        {
          var describing = new ObjectDescribingEventArgs(objects[i]);
          ObjectDescribing?.Invoke(this, describing);
          if (describing.Cancel)
            continue;
          Progress?.Invoke(this, new DescribeProgressEventArgs(i * 100 / objects.Count, database.Name, objects[i].Name, GroupName, string.Empty, i, objects.Count));
          if (DescribeObject(objects[i]))
            DescribedObjects.Add(objects[i]);
        }
        HasCompleted = !cancelRequested;
      }
      catch (Exception e)
      {
        Failed?.Invoke(this, new AsyncExceptionEventArgs(this, e));
        throw;
      }
      finally
      {
        IsDone = true;
      }
    }

    public void DescribeSingleObject(IDbObject dbObject) => DescribeObject(dbObject);

    /// <summary>Describes the object; false when it failed and its error was ignored (it is then left out of DescribedObjects).</summary>
    bool DescribeObject(IDbObject dbObject)
    {
      try
      {
        dbObject.Describe(ForceRefresh, this);
        return true;
      }
      catch (SqliteException e)
      {
        var args = new DbObjectErrorEventArgs(false, e, new[] { dbObject }, ErrorAction.Throw) { GroupName = GroupName };
        Error?.Invoke(this, args);
        if (args.Action == ErrorAction.Throw || args.Action == ErrorAction.Cancel)
          throw;
        return false;
      }
    }

    /// <summary>Whether a criterion names the object: by its name, or by schema and name ("dbo.Orders", "[dbo].[Orders]").</summary>
    static bool Names(string criterion, IDbObject dbObject)
    {
      var parts = Regex.Matches(criterion ?? string.Empty, @"\[(?:[^\]]|\]\])*\]|""(?:[^""]|"""")*""|[^.]+").Cast<Match>().Select(m => m.Value).ToList();
      return parts.Count > 0 && SqlServerNameConverter.Same(parts[parts.Count - 1], dbObject.Name)
        && (parts.Count == 1 || SqlServerNameConverter.Same(parts[parts.Count - 2], dbObject.SchemaName));
    }
  }
}
