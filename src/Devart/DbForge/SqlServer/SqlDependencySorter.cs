namespace Devart.DbForge.SqlServer
{
  using System.Collections.Generic;
  using System.Globalization;

  using Devart.DbForge.DbObjectControllers;
  using Devart.Shell;

  /// <summary>
  /// Orders SQL Server objects for a script: tables by their foreign keys, then views, functions, procedures
  /// and triggers, each type in a group of its own.
  /// </summary>
  internal sealed class SqlDependencySorter : DependencySorter
  {
    public SqlDependencySorter(IIocContainer container, IOptionGroup options)
      : base(container, options)
    {
      sortGroups.Add(new SortGroup("Table", true));
      sortGroups.Add(new SortGroup("View", false));
      sortGroups.Add(new SortGroup("Function", false));
      sortGroups.Add(new SortGroup("Procedure", false));
      sortGroups.Add(new SortGroup("Trigger", false));
    }

    public override string GetSortGroupName(string type)
    {
      return type;
    }

    protected override void BuildDependencies(IDictionary<ObjectId, DependencySortEntry> objects, string group)
    {
      if (group == "Table")
        BuildTableDependencies(objects);
    }

    /// <summary>Database, schema and name, without case: SQL Server names compare so.</summary>
    protected override ObjectId GetObjectId(IDependencySortProvider sortableObject)
    {
      IDbObject dbObject = sortableObject.SortEntity;
      return new ObjectId(string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", dbObject.Owner, dbObject.SchemaName, dbObject.Name).ToLowerInvariant());
    }
  }
}
