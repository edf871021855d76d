/*
 * Builds schema-comparison option sets for generating and synchronizing scripts for single
 * database objects, stores object DDL with its identity in a list that can be joined into one
 * script or searched by owner, type, schema and name, and orders object-type names by a fixed
 * rank. The option methods set named values by string key. ObjectInfo carries one object's
 * identity and DDL, and DdlObjectList holds these in insertion order. ObjectTypeComparer is
 * reached through a static Instance accessor.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Devart.Shell;
using Devart.DbForge;
using Devart.DbForge.DbObjects;
using Devart.DbForge.DbObjectControllers;
using Devart.DbForge.Compare;

namespace Devart.DbForge.DbObjectControllers
{
  public class DbObjectScriptGenerationHelper : IDbObjectScriptGenerationHelper
  {
    readonly IIocDependency<IComparisonService> comparisonServiceDependency;

    public DbObjectScriptGenerationHelper(IIocContainer container)
    {
      comparisonServiceDependency = container.CreateDependency<IComparisonService>();
    }

    #region IDbObjectScriptGenerationHelper Methods

    /// <summary>
    /// Resolves an options object from the comparison service's container, then sets eight keys by
    /// name, so the script has no header, no dependency analysis, whitespace, case and comment
    /// differences kept, and column order forced.
    /// </summary>
    public virtual ISchemaComparisonOptions CreateMinimalSynchronizationOptions()
    {
      ISchemaComparisonOptions options = comparisonServiceDependency.Value.Container.Resolve<ISchemaComparisonOptions>();
      
      options.SetValue("GenerateScriptHeader", false);
      options.SetValue("DisableDependencyAnalysis", true);
      options.SetValue("ExcludeDependencies", true);
      options.SetValue("IgnoreWhiteSpace", false);
      options.SetValue("IgnoreCase", false);
      options.SetValue("IgnoreComments", false);
      options.SetValue("ForceColumnOrder", true);
      options.SetValue("CheckInconsistency", false);

      return options;
    }

    /// <summary>
    /// Changes the given group in place rather than returning a new one.
    /// </summary>
    public virtual void TuneSynchronizationOptions(IOptionGroup options)
    {
      options.SetValue("ExcludeDependencies", true);
      options.SetValue("DisableDependencyAnalysis", true);
      options.SetValue("PureScript", true);
      options.SetValue("ExecuteAsSingleTransaction", false);
      options.SetValue("UseSchemaNamePrefix", true);
      options.SetValue("SetDelimiter", false);
      options.SetValue("UseDelimiter", false);
      options.SetValue("GenerateScriptHeader", false);
			options.SetValue("CheckInconsistency", false);
    }

    #endregion
  }

  #region ObjectInfo Structure

  public struct ObjectInfo : IObjectInfo
  {
    private string owner;
    private string objectType;
    private string schema;
    private string name;
    private string ddl;
    /// <summary>
    /// Zero means not yet computed.
    /// </summary>
    private int hashCode;

    public ObjectInfo(string owner, string objectType, string schema, string name, string ddl)
    {
      this.owner = owner;
      this.objectType = objectType;
      this.schema = schema;
      this.name = name;
      this.ddl = ddl;

      this.hashCode = 0;
    }

    #region IObjectKey Members

    public string Owner
    {
      get { return owner; }
    }

    public string ObjectType
    {
      get { return objectType; }
    }

    public string Schema
    {
      get { return schema; }
    }

    public string Name
    {
      get { return name; }
    }

    public string Ddl
    {
      get { return ddl; }
      set { ddl = value; }
    }

    #endregion

    /// <summary>
    /// The hash uses only owner, type, schema and name, so setting Ddl leaves it unchanged. If the
    /// combined string itself hashes to zero, it is recomputed on every call.
    /// </summary>
    public override int GetHashCode()
    {
      if (hashCode == 0)
      {
        hashCode = (owner + objectType + schema + name).GetHashCode();
      }
      return hashCode;
    }
  }

  #endregion
}

namespace DbObjectCollections
{
  internal class DdlObjectList : List<ObjectInfo>, IDdlCollection
  {
    #region IDdlCollection Members

    public string this[int index]
    {
      get { return base[index].Ddl; }
    }

    /// <summary>
    /// Joins every DDL in list order with a blank line between items: for "A" and "B" the result is
    /// "A", newline, empty line, "B". An empty list gives an empty string.
    /// </summary>
    public string Script
    {
      get
      {
        System.Text.StringBuilder script = new System.Text.StringBuilder();
        for (int i = 0; i < Count; i++)
        {
          if (i < Count - 1)
            script.AppendLine(base[i].Ddl).AppendLine();
          else
            script.Append(base[i].Ddl);
        }
        return script.ToString();
      }
    }

    public void GetObjectInfo(int index, out string owner, out string objectType, out string schema, out string name)
    {
      ObjectInfo objInfo = base[index];

      owner = objInfo.Owner;
      objectType = objInfo.ObjectType;
      schema = objInfo.Schema;
      name = objInfo.Name;
    }

    /// <summary>
    /// Linear search with case-sensitive equality on all four keys; the first match wins. No match
    /// throws NotExistedException carrying only the name.
    /// </summary>
    public string GetObjectDdl(string owner, string objectType, string schema, string name)
    {
      foreach (ObjectInfo objInfo in this)
      {
        if (objInfo.Owner == owner &&
            objInfo.ObjectType == objectType &&
            objInfo.Schema == schema &&
            objInfo.Name == name)
          return objInfo.Ddl;
      }

      throw new NotExistedException(name);
    }

    public void AddObject(string owner, string objectType, string schema, string name, string ddl)
    {
      Add(new ObjectInfo(owner, objectType, schema, name, ddl));
    }

    #endregion
  }
}

namespace ComparerHolder
{
  #region ObjectTypeComparer Class

  internal class ObjectTypeComparer : IComparer<string>
  {
    static ObjectTypeComparer instance;
    /// <summary>
    /// The array position is the sort rank, from "Schema" lowest to "User" highest.
    /// </summary>
    static string[] dbObjects = new string[] { "Schema", "Database", "Table", "View", "Procedure", "Function", "TypeBody", "PackageBody", "ObjectType", "Package", "Trigger", "Event", "Udf", "User" };
    static System.Collections.Specialized.StringCollection dbObjectCollection = new System.Collections.Specialized.StringCollection();

    /// <summary>
    /// The first call creates the instance and rebuilds the lookup collection from the rank array.
    /// </summary>
    public static ObjectTypeComparer Instance()
    {
      if (instance == null)
      {
        instance = new ObjectTypeComparer();
        dbObjectCollection = new System.Collections.Specialized.StringCollection();
        dbObjectCollection.AddRange(dbObjects);
      }
      return instance;
    }

    #region IComparable<String> Members

    /// <summary>
    /// "User" always sorts last. For "Table" against "View", the ranks 2 and 3 give -1, so tables
    /// come first.
    /// </summary>
    public int Compare(string x, string y)
    {
      if (x != null && y != null)
      {
        bool isUser1 = (x == "User");
        bool isUser2 = (y == "User");

        if (isUser1 && isUser2)
          return 0; // users are same
        if (isUser1)
          return 1; // user is greater
        if (isUser2)
          return -1; // user is lower

        int index1 = dbObjectCollection.IndexOf(x);

        // A type not in the list sorts after known types; two unknown types sort by name.
        if (index1 == -1)
          return dbObjectCollection.IndexOf(y) == -1 ? String.Compare(x, y, true) : 1; // x is unknown token

        int index2 = dbObjectCollection.IndexOf(y);

        if (index2 == -1)
          return -1; // y is unknown token

        // Equal ranks mean the same string, so the compare returns 0.
        if (index1 == index2)
          return String.Compare(y, x, true);

        if (index1 < index2)
          return -1;

        return 1;
      }

      // use default comparer by default
      return System.Collections.Comparer.Default.Compare(x, y);
    }
    #endregion
  }
  #endregion
}
