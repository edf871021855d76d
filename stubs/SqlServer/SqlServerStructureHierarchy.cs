// Stands in for the IDE's SQL Server "StructureHierarchy": the tree of a connection's databases (or of one database),
// their object folders and objects that the export wizard's objects page shows with check boxes. Node texts are what
// DbObject.GetPath joins: the database (only when several are shown), the folder, schema.name. Children are read when
// first asked for; each refresh raises RefreshStarted at once and Refreshed (AsyncError on failure) from the message
// loop, as the IDE's hierarchies refreshing in the background do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Devart.DbForge.DbObjects;
using Devart.Shell;
using Devart.Shell.Common;
using Devart.Shell.Common.Hierarchy;

namespace Devart.DbForge.SqlServer.DbObjects
{
  internal class SqlServerStructureHierarchy : HierarchyBase, IDataConnectionHierarchy
  {
    readonly string databaseName;
    readonly Func<string, IDbObjectCollection, bool> skipCollection;
    readonly Func<string, IDbObject, bool> skipChildren;

    public SqlServerStructureHierarchy(IDataConnectionSupport connectionSupport, string databaseName,
      Func<string, IDbObjectCollection, bool> skipCollection, Func<string, IDbObject, bool> skipChildren)
    {
      ConnectionSupport = connectionSupport;
      this.databaseName = databaseName;
      this.skipCollection = skipCollection;
      this.skipChildren = skipChildren;
      SchemaType = string.IsNullOrEmpty(databaseName) ? SchemaType.Server : SchemaType.Database;
    }

    public event EventHandler<Shell.Wizards.NodeEventArgs> RefreshStarted;
    public event EventHandler Refreshed;
    public event EventHandler<HierarchyAsyncErrorEventArgs> AsyncError;

    public IDataConnectionSupport ConnectionSupport { get; private set; }
    public SchemaType SchemaType { get; set; }

    public void ClearHierarchy() => RootNodes.Clear();

    protected override void Refresh(Node parent)
    {
      RefreshStarted?.Invoke(this, new Shell.Wizards.NodeEventArgs(parent));
      try
      {
        base.Refresh(parent);
      }
      catch (Exception e)
      {
        Post(() => AsyncError?.Invoke(this, new HierarchyAsyncErrorEventArgs(null, e)));
        throw;
      }
      Post(() => Refreshed?.Invoke(this, EventArgs.Empty));
    }

    static void Post(Action action)
    {
      SynchronizationContext context = SynchronizationContext.Current;
      if (context == null)
        action();
      else
        context.Post(state => action(), null);
    }

    protected override IEnumerable<Node> CreateChildren(Node parent)
    {
      if (parent == null && SchemaType != SchemaType.Database)
        return Read((IContainerObject)ConnectionSupport).Cast<DbObject>().Select(database => new Node(database.Name, database, null));
      if (parent == null || parent.NodeObject is IDatabase)
      {
        object database = parent?.NodeObject ?? ConnectionSupport.FindDatabase(databaseName, null);
        if (database == null)
          throw new InvalidOperationException(string.Format("Database \"{0}\" does not exist.", databaseName));
        return Read((IContainerObject)database).Cast<DbObjectCollection>()
          .Where(folder => skipCollection == null || !skipCollection(folder.ItemType, folder))
          .Select(folder => new Node(folder.Name, folder, parent));
      }
      var collection = (DbObjectCollection)parent.NodeObject;
      return Read(collection).Cast<DbObject>()
        .Where(item => skipChildren == null || !skipChildren(collection.ItemType, item))
        .Select(item =>
        {
          item.Collection = item.Collection ?? collection;
          return new Node(item.GetPath(SchemaType).Split(DbObject.PathSeparator).Last(), item, parent) { IsAlwaysLeaf = true };
        });
    }

    IList Read(IContainerObject container)
    {
      var children = new ArrayList();
      container.CreateChildren(children, null, false, SchemaType, null);
      return children;
    }
  }
}
