// Stand-in for the IDE's database explorer as the modules see it: the current connection, the selected
// nodes, the nodes that hold database objects, and the helpers reading the objects of a command's target.
using System.Collections;
using System.Collections.Generic;
using Devart.DbForge.DbObjects;
using Devart.Shell;

namespace Devart.Shell
{
  /// <summary>A node holding a database object in its NodeObject.</summary>
  public interface IDbObjectNode : INode
  {
  }
}

namespace Devart.DbForge
{
  public interface IHierarchyWindow
  {
    IList<INode> SelectedNodes { get; }
  }

  /// <summary>The database explorer; the host registers it in the shell's container.</summary>
  public interface IExplorerService
  {
    IDataConnection CurrentConnection { get; }
    IHierarchyWindow HierarchyWindow { get; }
  }

  public static class PopupProviderUtils
  {
    /// <summary>The database objects of a command's target: an object, a node, or a list of them.</summary>
    public static List<IDbObject> GetDbObjects(object instance)
    {
      var list = new List<IDbObject>();
      if (instance is IEnumerable items && !(instance is string) && !(instance is IDbObject))
      {
        foreach (object item in items)
          AddObject(list, item);
      }
      else
        AddObject(list, instance);
      return list;
    }

    static void AddObject(List<IDbObject> list, object item)
    {
      IDbObject dbObject = item as IDbObject ?? (item as INode)?.NodeObject as IDbObject;
      if (dbObject != null)
        list.Add(dbObject);
    }

    /// <summary>The database of the node: its own object or the first database object above it.</summary>
    public static IDbObject GetDatabase(INode node)
    {
      for (; node != null; node = node.ParentNode)
      {
        if (node.NodeObject is IDatabase database)
          return database;
        if (node.NodeObject is DbObject dbObject && dbObject.Database != null)
          return dbObject.Database;
      }
      return null;
    }
  }
}

namespace Devart.DbForge.DbObjects.SqlServer
{
  public static class SqlDbObjectUtils
  {
    static readonly HashSet<string> schemaObjectTypes = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
    {
      "Table", "View", "Procedure", "StoredProcedure", "Function", "Trigger", "Synonym", "Sequence", "UserDefinedType", "Type"
    };

    /// <summary>Whether objects of the type live in a schema (and are named with it).</summary>
    public static bool IsSchemaObject(string objectType) => objectType != null && schemaObjectTypes.Contains(objectType);
  }
}

namespace Devart.DbForge
{
  public static class ServerInformationExtensions
  {
    /// <summary>The property of the server; the arguments are for properties that take some.</summary>
    public static object GetProperty(this IServerInformation information, string name, object[] args) => information.GetProperty(name);
  }
}

namespace Devart.DbForge.DbObjects
{
  public static class DbObjectNameExtensions
  {
    /// <summary>The name with its schema, quoted with [...] when the options ask for "QuoteObjectNames".</summary>
    public static string GetNameWithSchema(this DbObject dbObject, GenericOptions options)
    {
      bool quote = options != null && options.IsOptionSupported("QuoteObjectNames") && (bool)options.GetValue("QuoteObjectNames");
      System.Func<string, string> q = n => quote ? "[" + n.Replace("]", "]]") + "]" : n;
      return string.IsNullOrEmpty(dbObject.SchemaName) ? q(dbObject.Name) : q(dbObject.SchemaName) + "." + q(dbObject.Name);
    }
  }
}
