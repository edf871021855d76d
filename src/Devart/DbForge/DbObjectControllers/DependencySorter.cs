/*
 * Orders objects, grouped by type name, into a dependency-respecting sequence. SortByDependencies
 * builds a DependencySortEntry map for each sort group flagged for internal sorting, keyed by the
 * subclass's GetObjectId. It lets the overridable BuildDependencies fill each entry's references,
 * then orders each map in layers through Sort. Entries caught in a cycle go to SortByRelations,
 * which returns clones stripped of foreign keys and records alter text for them in Appendices and
 * AppendixOwners. Both maps are cleared at the start of every call. Abort sets a flag that the
 * loops check, ending the run with OperationCanceledException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.DbForge.DbObjects;
using Devart.DbForge.Repository.Obsolete;
using Devart.Shell;

namespace Devart.DbForge.DbObjectControllers {
  public abstract class DependencySorter : IDependencySorter {
    #region Constructors

    protected DependencySorter(IIocContainer container, IOptionGroup options) {
      this.options = options;
      this.container = container;

      appendices = new Dictionary<IDependencySortProvider, IList<IObjectInfo>>();
      appendixOwners = new Dictionary<IObjectInfo, IDependencySortProvider>();
    }

    #endregion

    #region Interface Overrides

    public IDictionary<IDependencySortProvider, IList<IObjectInfo>> Appendices {
      get { return appendices; }
    }

    public IDictionary<IObjectInfo, IDependencySortProvider> AppendixOwners {
      get { return appendixOwners; }
    }

    public IOptionGroup Options {
      get { return options; }
      set { options = value; }
    }

    public virtual IDbDeclarationRepository Repository { get; set; }

    public abstract string GetSortGroupName(string type);

    #endregion

    /// <summary>
    /// Only takes effect during a run, because SortByDependencies resets the flag when it starts.
    /// </summary>
    public virtual void Abort() {
      cancelRequested = true;
    }

    public virtual List<IDependencySortProvider> SortByDependencies(IDictionary<string, IList<IDependencySortProvider>> objectsByTypes) {
      cancelRequested = false;
      appendices.Clear();
      appendixOwners.Clear();
      var entries = new Dictionary<string, IDictionary<ObjectId, DependencySortEntry>>();
      var list = new List<IDependencySortProvider>();

      foreach (SortGroup sortGroup in sortGroups) {
        // Only groups that need internal sorting and have input get a map, so the later entries
        // lookups are limited to these groups.
        if (sortGroup.NeedInternalSort && objectsByTypes.ContainsKey(sortGroup.Name))
          entries[sortGroup.Name] = new Dictionary<ObjectId, DependencySortEntry>();
      }

      foreach (KeyValuePair<string, IList<IDependencySortProvider>> objectByType in objectsByTypes) {
        string type = objectByType.Key;
        if (entries.ContainsKey(type)) {
          if (cancelRequested)
            throw new OperationCanceledException();
          foreach (IDependencySortProvider provider in objectsByTypes[type]) {
            // Providers without a SortEntity skip sorting and land at the front of the result,
            // ahead of every group's output.
            if (provider.SortEntity == null)
              list.Add(provider);
            else {
              // Dictionary.Add throws ArgumentException if two providers in one group map to the
              // same ObjectId.
              entries[type].Add(GetObjectId(provider), new DependencySortEntry(provider));

              if (cancelRequested)
                throw new OperationCanceledException();
            }
          }
          BuildDependencies(entries[type], type);
        }
      }

      // Output order follows sortGroups, not objectsByTypes, and types with no matching SortGroup
      // are never emitted.
      foreach (SortGroup sortGroup in sortGroups) {
        if (objectsByTypes.ContainsKey(sortGroup.Name)) {
          if (sortGroup.NeedInternalSort) {
            list.AddRange(Sort(entries[sortGroup.Name]));
          }
          else {
            list.AddRange(objectsByTypes[sortGroup.Name]);
          }
        }
      }
      return list;
    }

    protected abstract ObjectId GetObjectId(IDependencySortProvider sortableObject);

    protected void BuildTableDependencies(IDictionary<ObjectId, DependencySortEntry> tables) {
      if ((tables == null) || (tables.Count == 0))
        return;

      foreach (DependencySortEntry entry in tables.Values) {

        if (cancelRequested)
          throw new OperationCanceledException();

        // Assumes every entry in the map wraps an IDbTable; any other entity makes this cast throw
        // InvalidCastException.
        foreach (IDbConstraint constraint in ((IDbTable)entry.SortProvider.SortEntity).Constraints) {

          IDbForeignKey fk = constraint as IDbForeignKey;
          if (fk != null) {
            // The referenced database is matched against each entry's Owner. An unresolved
            // reference gets ObjectId(-1), which Sort skips unless some key in the map equals it.
            ObjectId id = FindTableId(fk.ReferencedTableName, fk.ReferencedTableSchema, fk.ReferencedTableDatabase, tables);

            entry.References.Add(id);
          }
        }
      }
    }

    protected  virtual ObjectId FindTableId(string tableName, string tableSchema, string tableOwner, IDictionary<ObjectId, DependencySortEntry> tables, ObjectId notFoundObjectId = null)
    {
      foreach (DependencySortEntry entry in tables.Values) {

        if (cancelRequested)
          throw new OperationCanceledException();

        // A table matches only when both name and owner compare as 0 under these options; the
        // first match wins.
        if ((NameConverter.Compare(entry.SortProvider.SortEntity.Name, tableName, ValidateOptions.CaseInsensitive | ValidateOptions.LeftQuote | ValidateOptions.RightQuote) == 0) &&
          (NameConverter.Compare(entry.SortProvider.SortEntity.Owner, tableOwner, ValidateOptions.CaseInsensitive | ValidateOptions.LeftQuote | ValidateOptions.RightQuote) == 0)) {
          return GetObjectId(entry.SortProvider);
        }
      }
      return notFoundObjectId ?? new ObjectId(-1);
    }

    protected ISchemaObjectNameConverter NameConverter {
      get {
        // Resolved lazily from the container on first use and then cached.
        if (nameConverter == null)
          nameConverter = container.Resolve<ISchemaObjectNameConverter>();
        return nameConverter;
      }
    }

    /// <summary>
    /// Each pass emits every unprocessed entry whose references are all processed, outside the map,
    /// or itself. For example, if A references B and B references nothing, pass 1 emits B and pass
    /// 2 emits A. Entries are marked only after the scan, so an entry that becomes ready mid-pass
    /// waits for the next pass.
    /// </summary>
    IList<IDependencySortProvider> Sort(IDictionary<ObjectId, DependencySortEntry> objects) {
      var result = new List<IDependencySortProvider>();
      var addQueue = new SortedList<ObjectId, IDependencySortProvider>();
      while (result.Count < objects.Count) {
        bool foundReady = false;
        foreach (KeyValuePair<ObjectId, DependencySortEntry> pair in objects) {
          DependencySortEntry entry = pair.Value;
          if (!entry.Processed) {
            bool referencesProcessed = true;
            foreach (ObjectId id in entry.References) {
              if (id != pair.Key && objects.ContainsKey(id) && !objects[id].Processed) {
                referencesProcessed = false;
                break;
              }
            }

            if (referencesProcessed) {
              // SortedList needs ObjectId.CompareTo and throws on duplicate keys; the queue only
              // orders the marking, while output order comes from FullName below.
              addQueue.Add(GetObjectId(entry.SortProvider), entry.SortProvider);
              foundReady = true;
            }
          }
        }

        result.AddRange(addQueue.Values.OrderBy(o => o.SortEntity.FullName));

        foreach (ObjectId key in addQueue.Keys)
          objects[key].Processed = true;

        addQueue.Clear();

        // When no entry is ready, the remaining ones form a cycle (for example A references B and
        // B references A). These are handed over in FullName order and the loop stops.
        if (!foundReady) {
          List<IDependencySortProvider> rest = new List<IDependencySortProvider>();

          foreach (DependencySortEntry restEntry in objects.Values.OrderBy(o => o.SortProvider.SortEntity.FullName)) {
            if (!restEntry.Processed)
              rest.Add(restEntry.SortProvider);
          }
          result.AddRange(SortByRelations(rest));
          break;
        }
      }
      return result;
    }

    IList<IDependencySortProvider> SortByRelations(IList<IDependencySortProvider> controllers) {
      List<IDependencySortProvider> result = new List<IDependencySortProvider>();
      List<IObjectInfo> appendix = new List<IObjectInfo>();
      foreach (IDependencySortProvider controller in controllers) {
        // The foreign keys are removed from the clone's entity, while the alter text below is
        // asked of the controller's own entity.
        IDependencySortProvider appendixController = (controller as ICloneable).Clone() as IDependencySortProvider;
        IDbObject uncompletedObj = controller.SortEntity;

        DbTable dbtable = appendixController.SortEntity as DbTable;
        if (dbtable != null) {
          // The index advances only when nothing is removed, because RemoveAt shifts the later
          // constraints down.
          for (int i = 0; i < dbtable.Constraints.Count; ) {
            if (dbtable.Constraints[i] is DbForeignKey)
              dbtable.Constraints.RemoveAt(i);
            else
              i++;
          }

          // Only table entities produce a result item; the other leftover controllers are not
          // returned.
          string alterText = uncompletedObj.GetAlterText(dbtable, options);
          result.Add(appendixController);
          IObjectInfo appendixInfo = new ObjectInfo(uncompletedObj.Owner, uncompletedObj.ObjectType, uncompletedObj.SchemaName, uncompletedObj.Name, alterText);
          appendix.Add(appendixInfo);
          appendixOwners[appendixInfo] = appendixController;
        }
      }
      // The alter texts of the whole batch are attached to the last returned clone.
      if (result.Count > 0)
        appendices.Add(result[result.Count - 1], appendix);
      return result;
    }

    /// <summary>
    /// Filled by subclasses; the order of this list sets the order of the groups in the output.
    /// </summary>
    protected List<SortGroup> sortGroups = new List<SortGroup>();

    protected Devart.Shell.IOptionGroup options;
    Dictionary<IDependencySortProvider, IList<IObjectInfo>> appendices;
    Dictionary<IObjectInfo, IDependencySortProvider> appendixOwners;

    private ISchemaObjectNameConverter nameConverter;

    private IIocContainer container;

    protected bool cancelRequested;

    /// <summary>
    /// By default no references are added, so Sort emits the whole group in one pass in FullName
    /// order.
    /// </summary>
    protected virtual void BuildDependencies(IDictionary<ObjectId, DependencySortEntry> objects, string group) {
    }
  }
}
