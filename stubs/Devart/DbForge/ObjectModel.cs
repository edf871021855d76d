// Stand-in for the IDE's database object model interfaces (objects, tables, columns, collections).
using System.Collections;
using System.Collections.Generic;
using Devart.DbForge.DbObjects;
using Devart.Shell;

namespace Devart.DbForge
{
  public enum SchemaType { Virtual, Self, None, NonMultiSchema, Database, Server, Complete }

  public enum DbObjectState { Existing, Create, Modify, Drop }

  /// <summary>A database object as the explorer and the script generators see it.</summary>
  public interface IDbObject : ISummaryObject
  {
    string Name { get; }
    string FullName { get; }
    /// <summary>The database the object belongs to.</summary>
    string Owner { get; }
    string SchemaName { get; }
    string ObjectType { get; }
    IDataConnectionSupport ConnectionSupport { get; }
    IServerInformation ServerInformation { get; }
    DbObjectState ObjectState { get; }
    IDbObject OwnerObject { get; }
    string GetDdlText(IOptionGroup options);
    string GetDropText(IOptionGroup options);
    string GetAlterText(IDbObject target, IOptionGroup options);
    void Describe(bool forceRefresh, IAsyncOperation operation);
  }

  public interface IDbTable : IDbObject
  {
    IList<IDbColumn> Columns { get; }
    DbObjectCollection Constraints { get; }
    DbObjectCollection Indexes { get; }
    DbObjectCollection Triggers { get; }
    /// <summary>A copy whose member collections can be changed without touching this table.</summary>
    object CloneTo(IDbObject ownerObject);
  }

  public interface IDbColumn : IDbObject
  {
    IDbColumnType DataType { get; }
  }

  public interface IDbColumnType
  {
    /// <summary>The type name, such as int or nvarchar.</summary>
    string Name { get; }
    bool IsDateTime { get; }
  }

  public interface IDbConstraint : IDbObject
  {
  }

  public interface IDbForeignKey : IDbConstraint
  {
    string ReferencedTableName { get; }
    string ReferencedTableSchema { get; }
    string ReferencedTableDatabase { get; }
  }

  public interface IDbProcedure : IDbObject
  {
  }

  public interface IDatabase : IDbObject
  {
  }

  public interface IDbDependency
  {
    IDbObject ReferencedObject { get; }
  }

  /// <summary>A node whose children are read from the server on demand.</summary>
  public interface IContainerObject
  {
    void CreateChildren(IList children, IDbCommandExtension command, bool forceRefresh, SchemaType schemaType, IAsyncOperation operation);
  }

  public interface IDbObjectCollection : ISummaryObject, IContainerObject, IEnumerable
  {
    /// <summary>A folder of the server's own objects.</summary>
    bool IsSystem { get; }
    string ItemType { get; }
    // Used by the windows: the folder's text and owner.
    string Name { get; }
    IDbObject OwnerObject { get; }
  }

  /// <summary>Decrypts the source text of objects created WITH ENCRYPTION.</summary>
  public interface ISourceObjectDecryptor
  {
    void DecryptObjects(string database, List<IDbObject> objects, IDataConnectionSupport connectionSupport);
  }

  public static class ObjectExtensions
  {
    /// <summary>Disposes the object when it is disposable.</summary>
    public static void TryDispose(this object value) => (value as System.IDisposable)?.Dispose();
  }

  public static class ListExtensions
  {
    public static void AddRange<T>(IList<T> list, T[] items)
    {
      foreach (T item in items)
        list.Add(item);
    }
  }

  public interface IDbObjectDescriberHost
  {
    IEnumerable<string> GetSchemaInfoGroups(IOptionGroup options);
  }
}
