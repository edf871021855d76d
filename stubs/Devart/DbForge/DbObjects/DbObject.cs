// Stand-in for the IDE's database object model classes; what reads the server is left abstract for the server stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using Devart.Shell;

namespace Devart.DbForge.DbObjects
{
  public abstract class DbObject : IDbObject, IDependencySortProvider, ICloneable
  {
    public virtual string Name { get; set; }
    public abstract string FullName { get; }
    public virtual string Owner { get; set; }
    public virtual string SchemaName { get; set; }
    public virtual string ObjectType { get; set; }
    public virtual IDataConnectionSupport ConnectionSupport { get; set; }
    public virtual IServerInformation ServerInformation => ConnectionSupport?.ServerInformation;
    public virtual DbObjectState ObjectState { get; set; }
    public virtual IDbObject OwnerObject { get; set; }
    /// <summary>The database object the object lives in; null for a database itself.</summary>
    public virtual IDbObject Database { get; set; }
    /// <summary>The explorer collection holding the object, if any.</summary>
    public virtual DbObjectCollection Collection { get; set; }
    public virtual DbDependencyObject DependencyObject { get; set; }
    public virtual SummaryTypes SupportedTypes => SummaryTypes.Text | SummaryTypes.Properties;

    /// <summary>The object sorts as itself.</summary>
    public IDbObject SortEntity => this;

    public abstract string GetDdlText(IOptionGroup options);
    public abstract string GetDropText(IOptionGroup options);
    public abstract string GetAlterText(IDbObject target, IOptionGroup options);
    public abstract void Describe(bool forceRefresh, IAsyncOperation operation);
    public abstract void ResetDescribe();

    /// <summary>The name with its schema, quoted by the converter when one is given.</summary>
    public virtual string GetNameWithSchema(ISchemaObjectNameConverter converter)
    {
      string name = converter == null ? Name : converter.Validate(Name);
      if (string.IsNullOrEmpty(SchemaName))
        return name;
      return (converter == null ? SchemaName : converter.Validate(SchemaName)) + "." + name;
    }

    public virtual object CloneTo(IDbObject ownerObject)
    {
      var clone = (DbObject)MemberwiseClone();
      clone.OwnerObject = ownerObject;
      return clone;
    }

    public object Clone() => CloneTo(OwnerObject);

    public override string ToString() => FullName;

    // Used by the windows: explorer paths.
    /// <summary>The separator of the node texts in a hierarchy path.</summary>
    public const char PathSeparator = '\u0001';

    /// <summary>
    /// The path of the object's node in an explorer hierarchy: the node texts from the root, joined by
    /// PathSeparator. Under a database hierarchy (SchemaType.Database or None) the root is the object
    /// folders; otherwise the database comes first. An owned object follows its owner's path.
    /// </summary>
    public string GetPath(SchemaType schemaType) => JoinPath(OwnerObject as DbObject, schemaType);

    public string GetPath() => GetPath(SchemaType.Database);

    protected string JoinPath(DbObject owner, SchemaType schemaType)
    {
      var parts = new List<string>();
      if (owner != null && !(owner is IDatabase))
        parts.Add(owner.GetPath(schemaType));
      else if (schemaType != SchemaType.Database && schemaType != SchemaType.None && (Database ?? owner) != null)
        parts.Add((Database ?? owner).Name);
      if (Collection != null)
        parts.Add(Collection.Name);
      parts.Add(GetNameWithSchema((ISchemaObjectNameConverter)null));
      return string.Join(PathSeparator.ToString(), parts);
    }
  }

  public class DbDependencyObject
  {
    public DbObjectCollection Dependencies { get; set; }
    public DbObjectCollection Dependents { get; set; }
  }

  public abstract class DbTable : DbObject, IDbTable
  {
    public DbObjectCollection Columns { get; protected set; }
    IList<IDbColumn> IDbTable.Columns => Columns == null ? new List<IDbColumn>() : new List<IDbColumn>(System.Linq.Enumerable.OfType<IDbColumn>(Columns));
    public DbObjectCollection Constraints { get; protected set; }
    public DbObjectCollection Indexes { get; protected set; }
    public DbObjectCollection Triggers { get; protected set; }

    /// <summary>Copies the member collections, so a member removed from the copy stays in this table.</summary>
    public override object CloneTo(IDbObject ownerObject)
    {
      var clone = (DbTable)base.CloneTo(ownerObject);
      clone.Columns = Columns?.Copy(clone);
      clone.Constraints = Constraints?.Copy(clone);
      clone.Indexes = Indexes?.Copy(clone);
      clone.Triggers = Triggers?.Copy(clone);
      return clone;
    }
  }

  public class DbColumnType : IDbColumnType
  {
    public string TypeName { get; set; }
    string IDbColumnType.Name => TypeName;
    public int Length { get; set; }
    public int Precision { get; set; }
    public int Scale { get; set; }
    public string DefaultValue { get; set; }
    public bool IsDateTime { get; set; }

    /// <summary>The type as written in DDL, e.g. varchar(50) or decimal(10, 2).</summary>
    public virtual string GetTypeString()
    {
      if (Precision > 0)
        return Scale > 0 ? string.Format("{0}({1}, {2})", TypeName, Precision, Scale) : string.Format("{0}({1})", TypeName, Precision);
      return Length > 0 ? string.Format("{0}({1})", TypeName, Length) : TypeName;
    }

    public static explicit operator string(DbColumnType type) => type?.GetTypeString();
  }

  public abstract class DbColumn : DbObject, IDbColumn
  {
    public DbColumnType DataType { get; set; }
    IDbColumnType IDbColumn.DataType => DataType;
    public bool IsPrimary { get; set; }
    public bool Nullable { get; set; }
    public bool IsAutoIncrement { get; set; }
    public int Length => DataType == null ? 0 : DataType.Length;
    public int Precision => DataType == null ? 0 : DataType.Precision;
    public int Scale => DataType == null ? 0 : DataType.Scale;
    public string Collation { get; set; }

    /// <summary>Type and nullability, with the key mark when detailed.</summary>
    public virtual string GetDetailedColumnInfo(bool detailed)
    {
      string info = (DataType?.GetTypeString() ?? string.Empty) + (Nullable ? ", null" : ", not null");
      return detailed && IsPrimary ? "PK, " + info : info;
    }
  }

  public abstract class DbIndex : DbObject
  {
    public bool Unique { get; set; }
  }

  public abstract class DbUniqueKey : DbObject, IDbConstraint
  {
    public bool IsPrimary { get; set; }
    public bool Unique { get; set; }
  }

  public abstract class DbForeignKey : DbObject, IDbForeignKey
  {
    public bool Unique { get; set; }
    public string ReferencedTableName { get; set; }
    public string ReferencedTableSchema { get; set; }
    public string ReferencedTableDatabase { get; set; }
  }

  /// <summary>A trigger and the table or view it belongs to.</summary>
  public abstract class DbTrigger : DbObject
  {
    public string TableObjectType { get; set; }
    public string TableName { get; set; }

    /// <summary>The trigger's path without its owner table: where a tree lists triggers by themselves.</summary>
    public string GetAlternativePath(SchemaType schemaType) => JoinPath(null, schemaType);
  }

  public abstract class DbCheckConstraint : DbObject, IDbConstraint
  {
  }

  public abstract class DbDatabase : DbObject, IDatabase, IContainerObject
  {
    public DbObjectCollection Tables { get; protected set; }
    public DbObjectCollection Views { get; protected set; }
    public DbObjectCollection Procedures { get; protected set; }
    public DbObjectCollection Functions { get; protected set; }
    public DbObjectCollection Triggers { get; protected set; }

    public abstract void CreateChildren(IList children, IDbCommandExtension command, bool forceRefresh, SchemaType schemaType, IAsyncOperation operation);
  }

  public abstract class DbDependency : DbObject, IDbDependency
  {
    public DbObject ReferencedObject { get; set; }
    IDbObject IDbDependency.ReferencedObject => ReferencedObject;
  }

  public abstract class DbParameter : DbObject
  {
    public ParameterDirection Direction { get; set; }
    public string DataType { get; set; }
  }

  /// <summary>An object with source text: views, procedures, functions, triggers.</summary>
  public abstract class DbSourceObject : DbObject
  {
    public static bool IsSourceObject(IDbObject dbObject) => dbObject is DbSourceObject;
  }

  /// <summary>A collection of objects of one type under an owner; the server stand-in reads it in CreateChildren.</summary>
  public class DbObjectCollection : Collection<IDbObject>, IDbObjectCollection
  {
    public DbObjectCollection(IDataConnectionSupport connectionSupport, string name, IDbObject ownerObject)
    {
      ConnectionSupport = connectionSupport;
      Name = name;
      OwnerObject = ownerObject;
    }

    public string Name { get; set; }
    public string ItemType { get; set; }
    public IDataConnectionSupport ConnectionSupport { get; private set; }
    public IDbObject OwnerObject { get; private set; }
    public bool Filled { get; protected set; }
    public bool IsSystem { get; set; }
    public virtual SummaryTypes SupportedTypes => SummaryTypes.Properties;

    /// <summary>Hands out the objects held; a server-bound subclass reads them first.</summary>
    public virtual void CreateChildren(IList children, IDbCommandExtension command, bool forceRefresh, SchemaType schemaType, IAsyncOperation operation)
    {
      if (children != null)
        foreach (IDbObject item in this)
          children.Add(item);
    }

    public int IndexOf(string name)
    {
      for (int i = 0; i < Count; i++)
        if (this[i].Name == name)
          return i;
      return -1;
    }

    internal DbObjectCollection Copy(IDbObject ownerObject)
    {
      var copy = new DbObjectCollection(ConnectionSupport, Name, ownerObject) { ItemType = ItemType, Filled = Filled };
      foreach (IDbObject item in this)
        copy.Add(item);
      return copy;
    }
  }

  public class DbIndexCollection : DbObjectCollection
  {
    public DbIndexCollection(IDataConnectionSupport connectionSupport, string name, IDbObject ownerObject) : base(connectionSupport, name, ownerObject)
    {
    }
  }

  /// <summary>A folder holding objects and further folders.</summary>
  public class DbObjectExtendedCollection : DbObjectCollection
  {
    public DbObjectExtendedCollection(IDataConnectionSupport connectionSupport, string name, IDbObject ownerObject) : base(connectionSupport, name, ownerObject)
    {
      SubCollections = new List<IDbObjectCollection>();
    }

    public IList<IDbObjectCollection> SubCollections { get; private set; }
  }

  /// <summary>An object that does not exist on the server: the other side of a create or drop comparison.</summary>
  public class EmptyDbObject : DbObject
  {
    readonly IServerInformation serverInformation;

    public EmptyDbObject(IIocContainer container, string name, string owner, string schemaName, string objectType, IDataConnectionSupport connectionSupport, IServerInformation serverInformation)
    {
      Name = name;
      Owner = owner;
      SchemaName = schemaName;
      ObjectType = objectType;
      ConnectionSupport = connectionSupport;
      this.serverInformation = serverInformation;
    }

    public override string FullName => GetNameWithSchema(null);
    public override IServerInformation ServerInformation => serverInformation;
    public override string GetDdlText(IOptionGroup options) => string.Empty;
    public override string GetDropText(IOptionGroup options) => string.Empty;
    public override string GetAlterText(IDbObject target, IOptionGroup options) => string.Empty;
    public override void Describe(bool forceRefresh, IAsyncOperation operation) { }
    public override void ResetDescribe() { }
  }

  public class NotExistedException : Exception
  {
    public NotExistedException(string name) : base(string.Format("Object '{0}' does not exist.", name))
    {
    }
  }
}
