// Stand-in for the IDE's connection support: the connection, its server information and its command.
using System;
using System.Collections;
using System.Data;
using Devart.Shell;

namespace Devart.DbForge
{
  public interface IDataConnectionSupport : ISummaryObject, IContainerObject
  {
    Guid Provider { get; }
    IServerInformation ServerInformation { get; }
    string Database { get; }
    SchemaType SchemaType { get; }
    IHierarchy Hierarchy { get; }
    IDataConnection DataConnection { get; }
    IDbObjectNodeFactory DbObjectNodeFactory { get; }
    IDbObject FindDatabase(string name, IDbCommandExtension command);
    IDbObject CreateObjectByType(string fullName, bool describe, bool forceCreate, bool forceRefresh, string ownerType, params string[] types);
    IDbCommandExtension CreateCommand(string sql);
    IDbConnection LockIDbConnection(IAsyncOperation operation);
    void UnlockIDbConnection(IDbConnection connection, bool close);
    // Used by the windows: the database lists.
    ICollection GetDatabaseNames(bool force);
  }

  public interface IDataConnection
  {
    bool IsValid { get; }
    // Used by the windows: connection lists and the wizards.
    string Name { get; }
    IDataConnectionSupport ConnectionSupport { get; }
    IHierarchy ParentHierarchy { get; }
  }

  public interface IDbObjectNodeFactory
  {
    int GetNodeImageIndex(string objectType);
  }

  public interface IServerInformation
  {
    object GetProperty(string name);
    bool IsPropertySupported(string name);
  }

  public interface IDbCommandExtension : IDbCommand
  {
  }
}
