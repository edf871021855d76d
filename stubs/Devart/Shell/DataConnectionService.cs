// Stand-in for the IDE's list of the user's connections (the database explorer's connections).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Devart.DbForge
{
  /// <summary>The connections the host adds; the default one of a provider is the first of that provider.</summary>
  public class DataConnectionService : IDataConnectionService
  {
    readonly List<IDataConnection> connections = new List<IDataConnection>();

    public void Add(IDataConnection connection) => connections.Add(connection);

    public void Remove(IDataConnection connection) => connections.Remove(connection);

    public IDataConnection GetDefaultConnection(Guid provider) =>
      connections.Find(connection => connection.ConnectionSupport != null && connection.ConnectionSupport.Provider == provider);

    public IEnumerator<IDataConnection> GetEnumerator() => connections.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
