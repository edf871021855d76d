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
    IDbConnectionExtension LockIDbConnection(IAsyncOperation operation);
    void UnlockIDbConnection(IDbConnection connection, bool close = false);
    string ConnectionString { get; }
    bool IsOpen { get; }
    void Open();
    void Ping();
    /// <summary>A property of the connection, such as "Encoding".</summary>
    object GetProperty(string name);
    /// <summary>Whether the error broke the connection itself.</summary>
    bool IsFatalError(Exception exception);
    void ChangeDatabase(IDbConnection connection, string database);
    /// <summary>A script parser for the connection's SQL, over the given text.</summary>
    IDbScript CreateScript(string text);
    bool SupportKillIDbConnection { get; }
    void KillIDbConnectionAsync(IDbConnection connection, object state, object callback);
    // Used by the windows: the database lists.
    ICollection GetDatabaseNames(bool force);
  }

  public interface IDataConnection
  {
    bool IsValid { get; }
    string Name { get; }
    /// <summary>The connection string without its password.</summary>
    string DisplayConnectionString { get; }
    // Used by the windows: connection lists and the wizards.
    IDataConnectionSupport ConnectionSupport { get; }
    IHierarchy ParentHierarchy { get; }
  }

  public interface IDbObjectNodeFactory
  {
    int GetNodeImageIndex(string objectType);
  }

  public interface IServerInformation
  {
    /// <summary>The version as major * 1000000 + minor * 10000 + build, e.g. 15000000 for 15.0.</summary>
    int ServerVersionNumber { get; }
    object GetProperty(string name);
    bool IsPropertySupported(string name);
  }

  public interface IDbCommandExtension : IDbCommand
  {
  }
}
