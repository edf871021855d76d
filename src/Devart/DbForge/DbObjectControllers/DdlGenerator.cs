/*
 * Turns queued requests for database objects into a DDL script. Callers queue requests with
 * AddObjectInfo into objectsInfo, keyed by object type and then owner, where a null list asks for
 * the whole group. GenerateDdl first describes every request through the shared describer, can
 * then reorder the result with the dependency sorter, and then writes each object's drop and
 * create text. EnumerateDdl instead describes and writes one request at a time. Every piece of
 * text, including USE, delimiter and header statements, is raised through ObjectDdlGenerated and,
 * when a collection is being filled, added to it. Describer events feed back errors and progress,
 * and decide which groups and objects get described.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using Devart.DbForge.Compare;
using Devart.DbForge.Data;
using Devart.DbForge.DbObjects;
using Devart.Shell;
using Devart.Shell.Common.Utils;

namespace Devart.DbForge.DbObjectControllers
{
  /// <summary>
  /// Derived classes supply the dependency ordering and, through the virtual hooks, the dialect's
  /// USE, delimiter, schema-restore and header text. The base GetUseStatement and
  /// GetDelimiterStatement return empty strings, so those statements are skipped unless overridden.
  /// </summary>
  public abstract class DdlGenerator: IDdlGenerator
  {
    /// <summary>
    /// Shared by every run. Its events are wired to this instance in the constructor, and its
    /// connection, command and options are kept in step by this class's setters.
    /// </summary>
    private IDbObjectDescriber _describer;
    private IDataConnectionSupport _connection;
    private IDbCommandExtension _command;
    private bool _analyseDependencies;
    /// <summary>
    /// Set by Abort and reset at the start of each run. It is checked between requests and before
    /// each object, and while it is set ReportProgress raises no events.
    /// </summary>
    private bool _canceled;
    private ISchemaObjectNameConverter _converter;
    /// <summary>
    /// Latches once a handled Ignore answer is given to a describe error. Later describer errors
    /// are then ignored without prompting until the next run resets it.
    /// </summary>
    private bool _isDdlGenerateError;
    /// <summary>
    /// Counts (type, owner) entries in objectsInfo, not objects. Together with _processedCount, the
    /// number of entries already described, it drives the first half of the progress bar.
    /// </summary>
    private int _totalCount;
    private int _processedCount;
    private IOptionGroup _options;
    /// <summary>
    /// Describe failures keyed by object, filled by describer_Error. An object found here gets a
    /// commented error message instead of its DDL. The dictionary is cleared at the start and end
    /// of each run.
    /// </summary>
    private Dictionary<IDbObject, Exception> _objectsDbMembersErrors;
    /// <summary>
    /// Group-level describe errors, already commented out. GenerateDdl appends them as one block at
    /// the end of its output.
    /// </summary>
    private StringBuilder _ddlGenererationErrorsText;
    private IComparisonService _comparisonService;
    private ISchemaComparisonOptions _synchronizationOptions;
    protected bool useIncludeTriggers;
    /// <summary>
    /// Objects waiting to be written. GenerateDdl collects all requests here before writing, while
    /// EnumerateDdlCore clears it after each request. describer_ObjectDescribing also uses it to
    /// skip objects already present.
    /// </summary>
    protected List<IDbObject> describedObjects;
    protected ICodeFormatter sqlFormatter;
    /// <summary>
    /// Optional whitelist of group names for the describer. It is reset to null before each
    /// describe call and TuneDescriber runs afterwards, so an override can narrow it for that call.
    /// </summary>
    protected ICollection<string> groupsToDescribe;
    private DependencySorter _sorter;
    /// <summary>
    /// Exception reported by the describer's Failed event during Invoke. It is reset before each
    /// call and rethrown after it.
    /// </summary>
    private Exception _failException;
    private IIocContainer _container;
    private bool _noDdlGenerate;
    private bool _forceRefresh;
    /// <summary>
    /// When true, describe errors are answered through a message box; when false, through the Error
    /// event.
    /// </summary>
    private bool _useDefaultErrorHandler = true;
    /// <summary>
    /// These four fields and _progress hold the last reported progress, so ReportProgress can drop
    /// repeats. _progress starts at -1, so a first report at position 0 still goes out.
    /// </summary>
    private string _lastOwner = string.Empty;
    private string _lastName = string.Empty;
    private string _lastParent = string.Empty;
    private string _lastSubParent = string.Empty;
    private int _progress = -1;
    private bool _generateComments = true;
    /// <summary>
    /// Requests are keyed by object type, ordered by the type comparer, then by owner (database)
    /// name, and hold a list of names or objects. A null list means the whole group for that owner.
    /// The type order is the order in which requests are described.
    /// </summary>
    protected SortedList<string, SortedList<string, IList>> objectsInfo = new SortedList<string, SortedList<string, IList>>(ComparerHolder.ObjectTypeComparer.Instance());
    /// <summary>
    /// Reused buffer for one piece of text. Its Length is reset to 0 before each object and each
    /// appendix.
    /// </summary>
    protected StringBuilder text = new StringBuilder();
    /// <summary>
    /// Guards the sorter, so Abort cannot overlap the DependencySorter getter.
    /// </summary>
    private object _syncObject = new object();

    /// <summary>
    /// Receives described objects grouped under the sorter's group names and returns them in
    /// scripting order. It is called only when AnalyseDependencies is set.
    /// </summary>
    protected abstract List<IDbObject> SortByDependencies(IDictionary<string, IList<IDependencySortProvider>> objectsByTypes);

    protected DdlGenerator(IIocContainer container)
    {
      _container = container;

      // The describer comes from the container and stays subscribed for this generator's lifetime.
      // The handlers below decide which groups and objects get described and collect errors and
      // progress.
      _describer = IocContainerExtensions.Resolve<IDbObjectDescriber>(container);
      _describer.Failed += DescriberOnFailed;
      _describer.ObjectDescribing += describer_ObjectDescribing;
      _describer.GroupDescribing += DescriberOnGroupDescribing;
      _describer.Progress += new EventHandler<DescribeProgressEventArgs>(describer_Progress);
      _describer.Error += new EventHandler<DbObjectErrorEventArgs>(describer_Error);

      // The sorter receives Options as it stands at construction. The Options setter pushes later
      // values to it.
      _sorter = (DependencySorter)IocContainerExtensions.Resolve<IDependencySorter>(container, container, Options);

      _comparisonService = IocContainerExtensions.Resolve<IComparisonService>(container, container);
      _synchronizationOptions = IocContainerExtensions.Resolve<ISchemaComparisonOptions>(_comparisonService.Container);

      IDbObjectScriptGenerationHelper scriptHelper = IocContainerExtensions.Resolve<IDbObjectScriptGenerationHelper>(container);
      scriptHelper.TuneSynchronizationOptions(_synchronizationOptions);
    }

    private void DescriberOnFailed(object sender, AsyncExceptionEventArgs e)
    {
      // Only stored here. The generation loops rethrow it after Invoke returns, so a describer
      // failure stops the run on the calling thread.
      _failException = e.Exception;
    }

    /// <summary>
    /// Progress runs from 0 to 100: describing fills the first half and writing fills the second.
    /// </summary>
    public event EventHandler<DescribeProgressEventArgs> Progress;

    /// <summary>
    /// Raised for every emitted piece, including USE, delimiter, header and error text, whether or
    /// not a collection is being filled.
    /// </summary>
    public event EventHandler<ObjectDdlGeneratedEventArgs> ObjectDdlGenerated;

    /// <summary>
    /// Raised for describe errors only when UseDefaultErrorHandler is false. Handlers answer by
    /// setting Handled and Action.
    /// </summary>
    public event EventHandler<DbObjectErrorEventArgs> Error;

    #region Properties

    /// <summary>
    /// When set, GenerateDdl reports the described objects with empty text instead of generating
    /// their DDL.
    /// </summary>
    public bool NoDdlGenerate
    {
      get
      {
        return _noDdlGenerate;
      }
      set
      {
        _noDdlGenerate = value;
      }
    }

    public IDataConnectionSupport ConnectionSupport
    {
      get
      {
        return _connection;
      }
      set
      {
        // Runs only when a different connection is set. It hands the connection to the describer
        // and takes the name converter and SQL formatter from the provider's language service.
        // GetComment, SetUse, SetDelimiter and FormatDdl all rely on those two.
        if (_connection != value)
        {
          _connection = value;
          _describer.ConnectionSupport = _connection;
          IDbLanguageService dbLanguageService = IocContainerExtensions.ResolveDbLanguage(ServiceManager.GetContainer(_connection.Provider));

          _converter = dbLanguageService.NameConverter;
          sqlFormatter = dbLanguageService.CreateFormatter();
        }
      }
    }

    public IDbCommandExtension Command
    {
      get
      {
        return _command;
      }
      set
      {
        _command = value;
        // The describer runs its queries through this command, and the FindDatabase lookups in
        // this class use it too.
        _describer.Command = _command;
      }
    }

    /// <summary>
    /// Read only by GenerateDdl. EnumerateDdl ignores it.
    /// </summary>
    public bool AnalyseDependencies
    {
      get
      {
        return _analyseDependencies;
      }
      set
      {
        if (_analyseDependencies != value)
        {
          _analyseDependencies = value;
        }
      }
    }

    public bool UseDefaultErrorHandler
    {
      get
      {
        return _useDefaultErrorHandler;
      }
      set
      {
        _useDefaultErrorHandler = value;
      }
    }

    public IOptionGroup Options
    {
      get
      {
        return _options;
      }
      set
      {
        _options = value;
        // Options reach the describer and the sorter here, so later option changes apply to both.
        _describer.Options = _options;

        _sorter.Options = _options;
      }
    }

    /// <summary>
    /// TuneDescriber copies this to the describer before each describe call.
    /// </summary>
    public bool ForceRefresh
    {
      get
      {
        return _forceRefresh;
      }
      set
      {
        _forceRefresh = value;
      }
    }

    public bool CancelRequested
    {
      get
      {
        return _canceled;
      }
    }

    protected virtual string StartCommentString
    {
      get
      {
        // Prefix for commented-out error lines. Dialects can override it.
        return "--";
      }
    }

    public IDependencySorter DependencySorter
    {
      get
      {
        // Each access points the sorter's repository at the current connection. The lock keeps
        // this from overlapping Abort.
        lock (_syncObject)
        {
          if (_sorter != null && _sorter.Repository != null)
          {
            _sorter.Repository.ConnectionSupport = ConnectionSupport;
          }

          return _sorter;
        }
      }
    }

    protected virtual void TuneDescriber(IDbObjectDescriber describer)
    {
      // The base tuning only copies ForceRefresh. It runs after the criteria are set and just
      // before each describe call.
      describer.ForceRefresh = ForceRefresh;
    }

    protected virtual bool IsDbObjectValid(IDbObject dbObject)
    {
      // Objects reported invalid here are written unformatted, because the format-settings
      // callback returns null for them.
      return true;
    }

    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    private void EnumerateDdlCore()
    {
      // Streams the script: each (type, owner) request is described and written at once. There is
      // no dependency sorting, no header, no appendix, no group error block, and nothing is
      // collected.
      PreGenerateDDL();

      // Read here so that CopyToDescribedObjects and CanDescribe see the current IncludeTriggers
      // value while describing.
      useIncludeTriggers = _options != null && _options.GetValue<bool>("IncludeTriggers");
      _totalCount = 0;
      _processedCount = 0;
      if (_objectsDbMembersErrors != null)
      {
        _objectsDbMembersErrors.Clear();
      }

      _ddlGenererationErrorsText = null;

      _generateComments = _options != null && _options.GetValue<bool>("GenerateComments");
      bool useGenerateUse = _options != null && _options.IsOptionSupported("IncludeUseDatabase") && _options.GetValue<bool>("IncludeUseDatabase");

      bool useFormatText = _options != null && _options.GetValue<bool>("FormatDdlText");
      bool useDropInScript = _options != null && _options.GetValue<bool>("IncludeDrop");
      bool useDrop = useDropInScript;
      bool forDatabase = false;
      // The server's own delimiter. The script switches to it before source objects and back to
      // ";" after them.
      string delimiter = (string)_connection.ServerInformation.GetProperty("Delimiter");
      bool oldUseDelimiter = false;
      bool useNewDelimiter = false;
      string owner = string.Empty;
      if (_options != null)
      {
        // The caller's UseDelimiter value is saved and restored at the end, because it is forced
        // to true while the script is built.
        oldUseDelimiter = _options.GetValue<bool>("UseDelimiter");
        _options.SetValue("UseDelimiter", true);
      }

      // One count per (type, owner) entry, used as the denominator of the first-half progress.
      foreach (ICollection objNames in objectsInfo.Values)
      {
        _totalCount += objNames.Count;
      }

      if (describedObjects == null)
      {
        describedObjects = new List<IDbObject>();
      }
      else
      {
        describedObjects.Clear();
      }

      _isDdlGenerateError = false;
      _canceled = false;

      try
      {
        // Counts only explicitly named objects, as the denominator for the second-half progress.
        int objectsCount = 0;
        foreach (KeyValuePair<string, SortedList<string, IList>> o in objectsInfo)
        {
          foreach (KeyValuePair<string, IList> pair in o.Value)
          {
            // A null list requests the whole group, whose size is not known before it is described.
            if (pair.Value != null)
              objectsCount += pair.Value.Count;
          }
        }

        int generatedCount = 0;
        foreach (KeyValuePair<string, SortedList<string, IList>> objectInfoItem in objectsInfo)
        {
          string objectType = objectInfoItem.Key;

          foreach (KeyValuePair<string, IList> objName in objectInfoItem.Value)
          {
            object[] objNameParameters = null;

            // The request list is copied into an array for the describer's criteria; a null list
            // stays null.
            if (objName.Value != null)
            {
              var list = new ArrayList();
              list.AddRange(objName.Value);
              objNameParameters = list.ToArray();
            }

            try
            {
              // Database and Schema requests bypass the describer, and their criteria are
              // described one by one.
              if (objectType != "Database" && objectType != "Schema")
              {
                groupsToDescribe = null;
                _failException = null;
                // The owner key goes to the describer as the database name and the name list as
                // criteria; null criteria mean the whole group.
                _describer.DatabaseName = objName.Key;
                _describer.GroupName = objectType;
                _describer.Criteria = objNameParameters;
                TuneDescriber(_describer);
                _describer.Invoke();

                // A cancel becomes OperationCanceledException and is thrown along the same path as
                // a describer failure. The outer catch swallows it.
                if (_describer.CancelRequested || CancelRequested)
                {
                  _failException = new OperationCanceledException();
                }

                if (_failException != null)
                {
                  throw _failException;
                }

                // Described objects move into describedObjects only after a successful Invoke.
                CopyToDescribedObjects(_describer, objectType, objName.Key);
              }
              else if (objNameParameters != null)
              {
                foreach (var objNameParameter in objNameParameters)
                {
                  // A string criterion is a database name looked up on the connection; anything
                  // else is cast to IDbObject.
                  string dbname = objNameParameter as string;
                  IDbObject dbObject = dbname != null ? _connection.FindDatabase(dbname, _command) : (IDbObject)objNameParameter;

                  // A null criterion is not caught here, so the Describe call below gets a null
                  // dbObject.
                  if (dbObject == null && objNameParameter != null)
                    throw new NotExistedException(objNameParameter.ToString());

                  dbObject.Describe(true, null);
                  describedObjects.Add(dbObject);
                }
              }

              foreach (IDbObject dbObjectItem in describedObjects)
              {
                try
                {
                  // Checked before each object so that Abort also stops the write loop.
                  if (CancelRequested)
                  {
                    throw new OperationCanceledException();
                  }

                  Exception ex = null;
                  // Objects whose describe failed are written as comments instead of DDL.
                  if (_objectsDbMembersErrors != null && _objectsDbMembersErrors.ContainsKey(dbObjectItem))
                  {
                    ex = _objectsDbMembersErrors[dbObjectItem];
                  }

                  text.Length = 0;

                  if (ex == null)
                  {
                    // A USE statement goes out each time the owner changes. It ends with whichever
                    // delimiter is active at that moment.
                    string ownerName = dbObjectItem.Owner;
                    if (!string.IsNullOrEmpty(ownerName) && owner != ownerName)
                    {
                      owner = ownerName;
                      if (useGenerateUse)
                      {
                        SetUse(dbObjectItem.Owner, useNewDelimiter ? delimiter : ";", _generateComments, null);
                      }
                    }

                    // Once a Database object appears with IncludeDrop on, only Database objects
                    // get drop text afterwards. For example, with the order table T, database D,
                    // table U, both T and D get a drop but U does not.
                    if (useDropInScript && (dbObjectItem.ObjectType == "Database"))
                    {
                      forDatabase = true;
                      useDrop = true;
                    }

                    // The switch statement is written only when the delimiter state changes, so
                    // consecutive source objects share one switch.
                    bool isSourceObject = DbSourceObject.IsSourceObject(dbObjectItem);
                    if (isSourceObject)
                    {
                      if (!useNewDelimiter)
                      {
                        SetDelimiter(delimiter, null);
                        useNewDelimiter = true;
                      }
                    }
                    else
                    {
                      if (useNewDelimiter)
                      {
                        SetDelimiter(";", null);
                        useNewDelimiter = false;
                      }
                    }

                    bool ansiQuotes = false;

                    if (ConnectionSupport.ServerInformation.IsPropertySupported("AnsiQuotes"))
                    {
                      ansiQuotes = (bool)ConnectionSupport.ServerInformation.GetProperty("AnsiQuotes");
                    }

                    // Called once for the drop text and once for the create text; null means the
                    // text is written as described. Source objects keep the server delimiter and
                    // skip the syntax check.
                    Func<CodeFormatterSettings> getFormatSettings =
                    () =>
                    {
                      if (useFormatText && IsDbObjectValid(dbObjectItem))
                      {
                        return new CodeFormatterSettings(_container)
                        {
                          AnsiQuotes = ansiQuotes,
                          Delimiter = isSourceObject ? delimiter : null,
                          SyntaxCheckEnabled = !isSourceObject
                        };
                      }
                      return null;
                    };

                    // text was emptied above, so it now holds only this object's header, drop and
                    // create text.
                    GetObjectDdlText(text, dbObjectItem, getFormatSettings, _generateComments, useDrop);

                    ProcessReadyDdl(dbObjectItem, null, text.ToString(), null);

                    if (forDatabase)
                    {
                      useDrop = false;
                    }

                    // Incremented before the report, so the first object already moves the bar.
                    // With only whole groups, objectsCount is 0 and Math.Max turns every report
                    // into 50 + 100/2 = 100.
                    generatedCount++;
                    // The second half of the bar runs from 50 to 100 as objects are written: e.g.
                    // 3 of 6 objects done gives 50 + 300/6/2 = 75. Integer division is applied
                    // left to right, so the per-object share is truncated before halving. Objects
                    // of whole groups are counted as they are written.
                    ReportProgress(50 + generatedCount * 100 / Math.Max(objectsCount, generatedCount) / 2,
                      dbObjectItem.Owner, dbObjectItem.Name, string.Empty, string.Empty,
                      generatedCount, objectsCount);
                  }
                  else
                  {
                    if (_generateComments)
                    {
                      text.Append(GetComment("ScriptCommentCreateObject", dbObjectItem));
                    }

                    text.Append(StartCommentString)
                      .AppendFormat(CultureInfo.InvariantCulture, DbErrorsRes.GenerateDdlError, dbObjectItem.Name).AppendLine()
                      .Append(MiscUtils.CommentString(ex.Message, StartCommentString));

                    // The exception travels with the event arguments, and the text stands in for
                    // the DDL.
                    ProcessReadyDdl(dbObjectItem, ex, text.ToString(), null);
                  }
                }
                finally
                {
                  // The bar is full once the last counted object is written.
                  if (generatedCount >= objectsCount)
                    ReportProgress(100, string.Empty, string.Empty, string.Empty, string.Empty, 0, 0);
                }
              }

              // Cleared per request, so the duplicate checks in CopyToDescribedObjects and
              // describer_ObjectDescribing only look within one request.
              describedObjects.Clear();
            }
            finally
            {
              _processedCount++;
              // Tracks finished requests: 1 of 4 gives 25, halved to 12. It runs in finally, so a
              // failing request still counts.
              ReportProgress((int)((float)_processedCount / (float)_totalCount * 100) / 2,
                string.Empty, string.Empty, string.Empty, string.Empty, 0, 0);
            }
          }
        }

        // Returns the script to ";" mode when the last object was a source object.
        if (useNewDelimiter)
        {
          SetDelimiter(";", null);
          useNewDelimiter = false;
        }
      }
      catch (OperationCanceledException)
      {
      }

      // The restore also runs after a cancel, because the catch above swallows it.
      if (_options != null)
      {
        _options.SetValue("UseDelimiter", oldUseDelimiter);
      }

      if (this._objectsDbMembersErrors != null)
      {
        this._objectsDbMembersErrors.Clear();
      }

      this._ddlGenererationErrorsText = null;
    }

    public void Abort()
    {
      _canceled = true;
      // The describer is told directly. The loops also poll CancelRequested between requests and
      // between objects.
      _describer.Cancel();
      lock (_syncObject)
      {
        if (_sorter != null)
        {
          _sorter.Abort();
        }
      }
    }

    public void EnumerateDdl()
    {
      // EnumerateDdl and GenerateDdl both turn object caching off and give the describer a fresh
      // text cache, which is cleared even if generation throws. GetDdlCollection turns caching on
      // and leaves the text cache as it is.
      _describer.CacheObjects = false;
      _describer.TextCache = new TextCache(IocContainerExtensions.Resolve<IProductInfo>(_container));

      try
      {
        EnumerateDdlCore();
      }
      finally
      {
        _describer.TextCache.Clear();
      }
    }

    public void GenerateDdl()
    {
      _describer.CacheObjects = false;
      _describer.TextCache = new TextCache(IocContainerExtensions.Resolve<IProductInfo>(_container));

      try
      {
        GenerateDdl(false);
      }
      finally
      {
        _describer.TextCache.Clear();
      }
    }

    public IDdlCollection GetDdlCollection()
    {
      // Fills and returns a collection; the result is null if the run is cancelled.
      _describer.CacheObjects = true;

      return GenerateDdl(true);
    }

    /// <summary>
    /// Describes every request first (progress 0 to 50), can then sort by dependencies, and then
    /// writes each object (50 to 100). Returns null when cancelled, and also when fillCollection is
    /// false because no collection is made.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    protected virtual IDdlCollection GenerateDdl(bool fillCollection)
    {
      PreGenerateDDL();

      useIncludeTriggers = _options != null && _options.GetValue<bool>("IncludeTriggers");
      _totalCount = 0;
      _processedCount = 0;
      if (_objectsDbMembersErrors != null)
      {
        _objectsDbMembersErrors.Clear();
      }

      _ddlGenererationErrorsText = null;

      foreach (ICollection objNames in objectsInfo.Values)
      {
        _totalCount += objNames.Count;
      }

      IDdlCollection ddlCollection = null;

      if (fillCollection)
      {
        ddlCollection = new DbObjectCollections.DdlObjectList();
      }

      if (describedObjects == null)
      {
        describedObjects = new List<IDbObject>();
      }
      else
      {
        describedObjects.Clear();
      }

      _isDdlGenerateError = false;

      _canceled = false;

      try
      {
        foreach (KeyValuePair<string, SortedList<string, IList>> objectInfoItem in objectsInfo)
        {

          string objectType = objectInfoItem.Key;

          foreach (KeyValuePair<string, IList> objName in objectInfoItem.Value)
          {
            object[] objNameParameters = null;
            if (objName.Value != null)
            {
              var list = new ArrayList();
              list.AddRange(objName.Value);
              objNameParameters = list.ToArray();
            }

            #region Describe db objects

            // Same describe step as in EnumerateDdlCore, but all requests are gathered before
            // anything is written.
            try
            {
              if (objectType != "Database" && objectType != "Schema")
              {
                groupsToDescribe = null;
                _failException = null;
                _describer.DatabaseName = objName.Key;
                _describer.GroupName = objectType;
                _describer.Criteria = objNameParameters;
                TuneDescriber(_describer);
                _describer.Invoke();

                if (_describer.CancelRequested || CancelRequested)
                {
                  _failException = new OperationCanceledException();
                }

                if (_failException != null)
                {
                  throw _failException;
                }

                CopyToDescribedObjects(_describer, objectType, objName.Key);
              }
              else if (objNameParameters != null)
              {
                foreach (object objNameParameter in objNameParameters)
                {
                  string dbname = objNameParameter as string;
                  IDbObject dbObject = dbname != null ? _connection.FindDatabase(dbname, _command) : (IDbObject)objNameParameter;

                  if (dbObject == null && objNameParameter != null)
                    throw new NotExistedException(objNameParameter.ToString());

                  dbObject.Describe(true, null);
                  describedObjects.Add(dbObject);
                }
              }
            }
            finally
            {
              _processedCount++;
              ReportProgress(
                (int)((float)_processedCount / (float)_totalCount * 100) / 2,
                string.Empty, string.Empty, string.Empty, string.Empty,
                0, 0);
            }
          }

          #endregion
        }

        // Objects are bucketed by the sorter's group name and replaced by the order
        // SortByDependencies returns. Every described object must then be a DbObject that is also
        // an IDependencySortProvider, or the casts throw.
        if (AnalyseDependencies)
        {
          // Only the describer's cancel flag is checked here. A pending Abort is still caught by
          // the check at the top of the write loop.
          if (_describer.CancelRequested)
          {
            throw new OperationCanceledException();
          }

          ReportProgress(50, string.Empty, SR.ProcessDependenciesMessage, string.Empty, string.Empty, 0, 0);

          Dictionary<string, IList<IDependencySortProvider>> objectByType =
            new Dictionary<string, IList<IDependencySortProvider>>();

          foreach (DbObject dbObject in describedObjects)
          {
            string type = ((DependencySorter)DependencySorter).GetSortGroupName(dbObject.ObjectType);

            if (!objectByType.ContainsKey(type))
            {
              objectByType[type] = new List<IDependencySortProvider>();
            }

            objectByType[type].Add((IDependencySortProvider)dbObject);
          }

          describedObjects = SortByDependencies(objectByType);
        }

        _generateComments = _options != null && _options.GetValue<bool>("GenerateComments");

        // The base implementation emits the general script header, so it is the first piece raised
        // and collected.
        PreProcessDdlCollection(ddlCollection);

        bool useUse = _options != null && _options.IsOptionSupported("IncludeUseDatabase") && _options.GetValue<bool>("IncludeUseDatabase");
        bool isSetUse = false;

        #region Generate synchronize ddl

        // Objects are reported with empty text, and only the first owner gets a USE statement.
        // Progress goes by index over the whole range, so with 4 objects it reports 0, 25, 50 and
        // 75.
        if (_noDdlGenerate)
        {
          for (int i = 0; i < describedObjects.Count; i++)
          {
            IDbObject dbObject = describedObjects[i];

            if (!isSetUse && useUse && !String.IsNullOrEmpty(dbObject.Owner))
            {
              SetUse(dbObject.Owner, ";", _generateComments, ddlCollection);
              isSetUse = true;
            }

            if (dbObject == null)
              continue;
            ReportProgress(i * 100 / describedObjects.Count,
              dbObject.Owner, dbObject.Name,
              string.Empty, string.Empty, i, describedObjects.Count);
            ProcessReadyDdl(dbObject, null, string.Empty, ddlCollection);
          }

          // Returns before the UseDelimiter option is touched and before RestoreCurrentSchema.
          return ddlCollection;
        }

        #endregion

        bool useFormatText = _options != null && _options.GetValue<bool>("FormatDdlText");
        bool useDropInScript = _options != null && _options.GetValue<bool>("IncludeDrop");
        bool useDrop = useDropInScript;
        bool forDatabase = false;
        string delimiter = (string)_connection.ServerInformation.GetProperty("Delimiter");
        bool oldUseDelimiter = false;
        bool useNewDelimiter = false;
        string owner = string.Empty;
        if (_options != null)
        {
          oldUseDelimiter = _options.GetValue<bool>("UseDelimiter");
          // Forced on while writing and restored in the finally below, including on cancel or
          // failure.
          _options.SetValue("UseDelimiter", true);
        }

        try
        {
          #region Generate object creation scripts

          for (int i = 0; i < describedObjects.Count; i++)
          {

            if (CancelRequested)
            {
              throw new OperationCanceledException();
            }

            IDbObject dbObjectItem = describedObjects[i];
            if (dbObjectItem != null)
            {
              Exception exception = null;
              if (_objectsDbMembersErrors != null && _objectsDbMembersErrors.ContainsKey(dbObjectItem))
              {
                exception = _objectsDbMembersErrors[dbObjectItem];
              }

              text.Length = 0;

              if (exception == null)
              {
                string ownerName = dbObjectItem.Owner;
                if (!string.IsNullOrEmpty(ownerName) && owner != ownerName)
                {
                  owner = ownerName;
                  if (useUse)
                  {
                    // Recorded so that RestoreCurrentSchema can run at the end.
                    isSetUse = true;
                    SetUse(dbObjectItem.Owner, useNewDelimiter ? delimiter : ";", _generateComments, ddlCollection);
                  }
                }

                if (useDropInScript && (dbObjectItem.ObjectType == "Database"))
                {
                  useDrop = true;
                  forDatabase = true;
                }

                bool isSourceObject = DbSourceObject.IsSourceObject(dbObjectItem);
                if (isSourceObject)
                {
                  if (!useNewDelimiter)
                  {
                    SetDelimiter(delimiter, ddlCollection);
                    useNewDelimiter = true;
                  }
                }
                else
                {
                  if (useNewDelimiter)
                  {
                    SetDelimiter(";", ddlCollection);
                    useNewDelimiter = false;
                  }
                }

                bool ansiQuotes = false;

                if (ConnectionSupport.ServerInformation.IsPropertySupported("AnsiQuotes"))
                {
                  ansiQuotes = (bool)ConnectionSupport.ServerInformation.GetProperty("AnsiQuotes");
                }

                Func<CodeFormatterSettings> getFormatSettings =
                () =>
                {
                  if (useFormatText && IsDbObjectValid(dbObjectItem))
                  {
                    return new CodeFormatterSettings(_container)
                    {
                      AnsiQuotes = ansiQuotes,
                      Delimiter = isSourceObject ? delimiter : null,
                      SyntaxCheckEnabled = !isSourceObject
                    };
                  }
                  return null;
                };

                GetObjectDdlText(text, dbObjectItem, getFormatSettings, _generateComments, useDrop);

                ProcessReadyDdl(dbObjectItem, null, text.ToString(), ddlCollection);

                if (forDatabase)
                {
                  useDrop = false;
                }

                // The index is zero-based, so with 5 objects the third (i = 2) gives 50 + 200/5/2
                // = 70. The last object never reaches 100; the finally reports 100.
                ReportProgress(50 + i * 100 / describedObjects.Count / 2,
                  dbObjectItem.Owner, dbObjectItem.Name, string.Empty, string.Empty,
                  i, describedObjects.Count);

                // Extra statements the sorter attached to this object follow it. They are always
                // written in ";" mode, with a USE when the owner changes, and run through the SQL
                // formatter.
                if (AnalyseDependencies
                  && DependencySorter.Appendices.ContainsKey((IDependencySortProvider)describedObjects[i]))
                {
                  IList<IObjectInfo> appendices = DependencySorter.Appendices[(IDependencySortProvider)describedObjects[i]];
                  foreach (IObjectInfo appendix in appendices)
                  {
                    text.Length = 0;
                    if (useNewDelimiter)
                    {
                      SetDelimiter(";", ddlCollection);
                      useNewDelimiter = false;
                    }

                    ObjectInfo appendixInfo = (ObjectInfo)appendix;

                    if (!string.IsNullOrEmpty(appendixInfo.Owner) && owner != appendixInfo.Owner)
                    {
                      owner = appendixInfo.Owner;
                      if (useUse)
                      {
                        SetUse(appendixInfo.Owner, useNewDelimiter ? delimiter : ";", _generateComments, ddlCollection);
                      }
                    }

                    text.Append(sqlFormatter.FormatText(appendixInfo.Ddl));
                    // The formatted text is written back into the sorter's ObjectInfo before it is
                    // raised.
                    appendixInfo.Ddl = text.ToString();

                    ProcessReadyDdl(appendixInfo, ddlCollection);
                  }
                }
              }
              else
              {
                if (_generateComments)
                {
                  text.Append(GetComment("ScriptCommentCreateObject", dbObjectItem));
                }

                // After the optional header comes a comment line with the object's name, then the
                // exception message commented out with StartCommentString.
                text.Append(StartCommentString)
                  .AppendFormat(CultureInfo.InvariantCulture, DbErrorsRes.GenerateDdlError, dbObjectItem.Name).AppendLine()
                  .Append(MiscUtils.CommentString(exception.Message, StartCommentString));
                ProcessReadyDdl(dbObjectItem, exception, text.ToString(), ddlCollection);
              }
            }
          }

          if (useNewDelimiter)
          {
            SetDelimiter(";", ddlCollection);
            useNewDelimiter = false;
          }

          #endregion

          // Runs only when a USE was written and RestoreUseDatabase is both supported and on.
          if (isSetUse && _options.IsOptionSupported("RestoreUseDatabase") && _options.GetValue<bool>("RestoreUseDatabase"))
          {
            RestoreCurrentSchema(ddlCollection);
          }

          // Group errors gathered by describer_Error go out as one final piece with empty owner,
          // type and name.
          if (_ddlGenererationErrorsText != null)
          {
            var info = new ObjectInfo(string.Empty, string.Empty, string.Empty, string.Empty, _ddlGenererationErrorsText.ToString());
            ProcessReadyDdl(info, ddlCollection);
          }
        }
        finally
        {
          // 100 is reported whether the loop completes, is cancelled or throws.
          ReportProgress(100, string.Empty, string.Empty, string.Empty, string.Empty, 0, 0);

          if (_options != null)
          {
            _options.SetValue("UseDelimiter", oldUseDelimiter);
          }
        }
      }
      catch (OperationCanceledException)
      {
        // Cancellation drops any partial collection, and callers get null.
        ddlCollection = null;
      }

      if (this._objectsDbMembersErrors != null)
      {
        this._objectsDbMembersErrors.Clear();
      }

      this._ddlGenererationErrorsText = null;

      return ddlCollection;
    }

    /// <summary>
    /// Adds objects of the <paramref name="groupName"/> type to the local collection. This operation is required to describe the dependencies.
    /// </summary>
    protected virtual void CopyToDescribedObjects(IDbObjectDescriber describer, string groupName, string ownerName)
    {
      // When triggers are included but the whole trigger group was not requested for this owner,
      // triggers travel with their tables. A Trigger request adds only triggers not already
      // present, and a table group adds its tables' triggers ahead of the tables. If the whole
      // group was requested, triggers come from their own request and are added like any other
      // object.
      if (useIncludeTriggers && !IsAllTriggersRequested(ownerName))
      {
        if (groupName == "Trigger")
        {
          foreach (IDbObject obj in describer.DescribedObjects)
          {
            if (!describedObjects.Contains(obj))
            {
              describedObjects.Add(obj);
            }
          }
          return;
        }
        else if (IsGroupContainsTrigger(groupName))
        {
          for (int i = 0; i < describer.DescribedObjects.Count; i++)
          {
            IDbTable table = describer.DescribedObjects[i] as IDbTable;
            if (table != null && table.Triggers != null)
            {
              foreach (IDbObject trigger in table.Triggers)
              {
                if (!describedObjects.Contains(trigger))
                {
                  describedObjects.Add(trigger);
                }
              }
            }
          }
        }
      }

      // The group's own objects are appended without a duplicate check.
      describedObjects.AddRange(describer.DescribedObjects);
    }

    protected virtual bool IsGroupContainsTrigger(string groupName)
    {
      // Only Table groups carry triggers in the base version.
      return groupName == "Table";
    }

    protected virtual void RestoreCurrentSchema(IDdlCollection ddlCollection)
    {
    }

    protected void SetDelimiter(string delimiter, IDdlCollection ddlCollection)
    {
      string resultText = GetDelimiterStatement(delimiter);
      // An empty statement means the dialect has no delimiter command, so nothing is emitted.
      if (string.IsNullOrEmpty(resultText))
        return;

      resultText = sqlFormatter.FormatText(resultText);

      // Raised as its own piece with the "Delimiter" type and no owner or name.
      ObjectInfo info = new ObjectInfo(string.Empty, "Delimiter", string.Empty, string.Empty, resultText);
      ProcessReadyDdl(info, ddlCollection);
    }

    protected virtual string GetDelimiterStatement(string delimiter)
    {
      return string.Empty;
    }

    protected void SetUse(string databaseName, string delimiter, bool useGenerateComments, IDdlCollection ddlCollection)
    {
      // delimiter ends the USE statement. Callers pass the server delimiter while source-object
      // mode is on.
      string resultText = GetUseStatement(databaseName, delimiter);
      if (String.IsNullOrEmpty(resultText))
        return;

      resultText = sqlFormatter.FormatText(resultText);

      if (useGenerateComments)
      {
        // The comment goes in front of the already formatted statement, so the comment itself is
        // not formatted.
        resultText = GetUseComment() + resultText;
      }

      ObjectInfo info = new ObjectInfo(string.Empty, "UseStatement", string.Empty, string.Empty, resultText);

      ProcessReadyDdl(info, ddlCollection);
    }

    protected virtual string GetUseStatement(string databaseName, string delimiter)
    {
      return string.Empty;
    }

    protected virtual string GetUseComment()
    {
      return string.Empty;
    }

    protected virtual void PreGenerateDDL()
    {
    }

    protected virtual void PreProcessDdlCollection(IDdlCollection ddlCollection)
    {
      // Raised under the type "ScriptCommentGeneral" with a null owner, schema and name.
      this.ProcessReadyDdl(new ObjectInfo(null, "ScriptCommentGeneral", null, null, this.GetComment("ScriptCommentGeneral", null)), ddlCollection);
    }

    protected virtual string GetComment(string commentType, IDbObject dbObject)
    {
      // The dropping and general comments return fixed text, and any other unknown type gives an
      // empty string. Only ScriptCommentCreateObject falls through to build a per-object header.
      switch (commentType)
      {
        case "ScriptCommentDropping":
          return SR.CommentDropping;

        case "ScriptCommentCreateObject":
          break;

        case "ScriptCommentGeneral":
          return DbForgeUtils.GenerateScriptHeader(ConnectionSupport, false);

        default:
          return string.Empty;
      }

      string value = string.Empty;
      string fullName;

      // Without options the full name is used. With UseSchemaNamePrefix off, the bare name goes
      // through the name converter instead.
      if (_options == null || _options.GetValue<bool>("UseSchemaNamePrefix"))
      {
        fullName = dbObject.FullName;
      }
      else
      {
        fullName = _converter.Validate(dbObject.Name, ValidateOptions.SchemaNamePrefix | ValidateOptions.BuiltInName);
      }

      fullName = DbForgeUtils.TrimObjectName(fullName);

      if (dbObject.ObjectType == "Table")
      {
        value = SR.ForTable;
      }
      else if (dbObject.ObjectType == "View")
      {
        value = SR.ForView;
      }
      else if (dbObject.ObjectType == "Procedure")
      {
        value = SR.ForProcedure;
      }
      else if (dbObject.ObjectType == "Function")
      {
        value = SR.ForFunction;
      }
      else if (dbObject.ObjectType == "Trigger")
      {
        value = SR.ForTrigger;
      }
      else if (dbObject.ObjectType == "Package")
      {
        value = SR.ForPackage;
      }
      else if (dbObject.ObjectType == "Sequence")
      {
        value = SR.ForSequence;
      }
      else if (dbObject.ObjectType == "MaterializedView")
      {
        value = SR.ForMaterializedView;
      }
      else if (dbObject.ObjectType == "MaterializedViewLog")
      {
        value = SR.ForMaterializedViewLog;
      }
      else if (dbObject.ObjectType == "Synonym")
      {
        value = SR.ForSynonym;
      }
      else if (dbObject.ObjectType == "Cluster")
      {
        value = SR.ForCluster;
      }
      else if (dbObject.ObjectType == "DatabaseLink")
      {
        value = SR.ForDbLink;
      }
      else if (dbObject.ObjectType == "User")
      {
        value = SR.ForUser;
      }
      else if (dbObject.ObjectType == "DatabaseRole")
      {
        value = SR.ForRole;
      }
      else if (dbObject.ObjectType == "Profile")
      {
        value = SR.ForProfile;
      }
      else if (dbObject.ObjectType == "Event")
      {
        value = SR.ForEvent;
      }
      else if (dbObject.ObjectType == "Udf")
      {
        value = GlossaryRes.Udf;
      }
      else if (dbObject.ObjectType == "Database")
      {
        value = SR.ForDatabase;
      }
      else
      {
        // Types without a label use the plain definition pattern with just the name.
        return string.Format(CultureInfo.CurrentCulture, SR.CommentDefinition, fullName);
      }

      return String.Format(CultureInfo.CurrentCulture, SR.CommentDefinitionPattern, value, fullName);
    }

    protected virtual bool IsGroupValid(string group, string prevInvalidGroup)
    {
      return true;
    }

    #endregion

    #region Methods

    /// <summary>
    /// All four overloads share addObjectInfoCore. A null objectType requests every schema group of
    /// the database named by owner.
    /// </summary>
    public void AddObjectInfo(string owner, string objectType, ICollection<IDbObject> dbObjects)
    {
      addObjectInfoCore(owner, objectType, dbObjects);
    }

    public void AddObjectInfo(string owner, string objectType, ICollection<string> names)
    {
      addObjectInfoCore(owner, objectType, names);
    }

    public void AddObjectInfo(string owner, string objectType, string name)
    {
      addObjectInfoCore(owner, objectType, name);
    }

    public void AddObjectInfo(string owner, string objectType, IDbObject dbObject)
    {
      addObjectInfoCore(owner, objectType, dbObject);
    }

    public void ClearObjectInfo()
    {
      // Requests persist across runs until cleared here; generation does not clear them.
      objectsInfo.Clear();
    }

    #endregion

    #region Private methods

    protected virtual bool CanDescribe(string groupName, string databaseName)
    {
      // IncludeColumnsOnly vetoes every sub-group listed below. Without options they are all
      // described except Trigger, which then returns false.
      switch (groupName)
      {
        case "Constraint":
        case "ForeignKey":
        case "ConstraintColumns":
          return _options == null || (!_options.GetValue<bool>("IncludeColumnsOnly") && _options.GetValue<bool>("IncludeConstraints"));

        case "Index":
        case "IndexColumn":
          return _options == null || (!_options.GetValue<bool>("IncludeColumnsOnly") && _options.GetValue<bool>("IncludeIndexes"));

        case "Trigger":
          // Table trigger sub-groups are skipped when the whole trigger group is requested for
          // this database, because those triggers come from their own request.
          if (_options == null || _options.GetValue<bool>("IncludeColumnsOnly") || !useIncludeTriggers)
            return false;

          return !IsAllTriggersRequested(databaseName);

        case "ObjectPrivileges":
          if (_options != null)
          {
            return !_options.GetValue<bool>("IncludeColumnsOnly") && _options.GetValue<bool>("IncludeObjectGrants"); ;
          }
          return true;

        case "Comment":
        case "ColumnComment":
          return _options == null || (!_options.GetValue<bool>("IncludeColumnsOnly") && _options.GetValue<bool>("IncludeComments"));

        case "Partition":
        case "Template":
        case "PartitionInfo":
        case "PartitionColumn":
        case "SubPartitionColumn":
          return _options == null || (!_options.GetValue<bool>("IncludeColumnsOnly") && _options.GetValue<bool>("IncludePartitionClause"));

        // Index partition groups need both index columns and partition info to be allowed.
        case "IndexPartition":
        case "IndexPartitionInfo":
        case "IndexSubPartitionColumn":
        case "IndexPartitionColumn":
          return CanDescribe("IndexColumn", databaseName) && CanDescribe("PartitionInfo", databaseName);
      }

      return true;
    }

    protected virtual string GetGroupName(string objectName)
    {
      return objectName;
    }

    protected void ProcessReadyDdl(ObjectInfo info, IDdlCollection ddlCollection)
    {
      // Raised with a null object, so handlers see only the ObjectInfo fields.
      this.RaiseObjectDdlGenerated(null, null, info);
      if (ddlCollection != null)
      {
        ddlCollection.AddObject(info.Owner, info.ObjectType, info.Schema, info.Name, info.Ddl);
      }
    }

    /// <summary>
    /// Occurs when the generation of the object DDL code is completed.
    /// </summary>
    protected void OnObjectDdlGenerated(ObjectDdlGeneratedEventArgs e)
    {
      var objectDdlGenerated = this.ObjectDdlGenerated;
      objectDdlGenerated?.Invoke(this, e);
    }

    protected void OnGenerateProgress(DescribeProgressEventArgs e)
    {
      var progress = this.Progress;
      progress?.Invoke(this, e);
    }

    #endregion

    protected virtual void GetObjectDdlText(StringBuilder ddlText, IDbObject dbObject, Func<CodeFormatterSettings> formatSettingsCreator, bool useGenerateComments, bool useIncludeDrop)
    {
      // Appends the header comment, then the optional drop text and a newline, then the create
      // text. The drop and create texts are formatted separately with fresh settings from the
      // callback.
      if (useGenerateComments)
      {
        ddlText.Append(GetComment("ScriptCommentCreateObject", dbObject));
      }

      if (useIncludeDrop)
      {
        ddlText.Append(FormatDdl(dbObject.GetDropText(_options), formatSettingsCreator.Invoke()));
        ddlText.Append(Environment.NewLine);
      }

      ddlText.Append(FormatDdl(dbObject.GetDdlText(_options), formatSettingsCreator.Invoke()));
    }

    private string FormatDdl(string ddl, CodeFormatterSettings settings)
    {
      if (settings == null)
      {
        return ddl;
      }

      // The settings carry the delimiter and the syntax-check flag, and no option group is passed.
      return sqlFormatter.FormatText(ddl, (IOptionGroup)null, settings);
    }

    private bool IsAllTriggersRequested(string owner)
    {
      // True only when the Trigger request for this owner has a null list, meaning the whole
      // group. A named trigger list gives false.
      if (objectsInfo.ContainsKey("Trigger"))
      {
        SortedList<string, IList> triggerRequests = objectsInfo["Trigger"];
        if (triggerRequests.ContainsKey(owner) && triggerRequests[owner] == null)
        {
          return true;
        }
      }
      return false;
    }

    private void addObjectInfoCore(string owner, string objectType, object value)
    {
      if (objectType != null)
      {
        addGroupObjectInfo(owner, objectType, value);
      }
      else
      {
        // Every schema group the database reports for the current options is requested in full. An
        // unknown database adds nothing.
        IDbObject database = _connection.FindDatabase(owner, _command);
        if (database != null)
        {
          foreach (string group in ((IDbObjectDescriberHost)database).GetSchemaInfoGroups(_options))
          {
            addGroupObjectInfo(owner, group, null);
          }
        }
      }
    }

    private void addGroupObjectInfo(string owner, string groupName, object value)
    {
      SortedList<string, IList> nameAndParameters = null;
      string objectType = groupName;
      // GetGroupName can map the group to another key; the base returns it unchanged.
      objectType = GetGroupName(objectType);
      if (objectsInfo.ContainsKey(objectType))
      {
        nameAndParameters = objectsInfo[objectType];
      }
      else
      {
        nameAndParameters = new SortedList<string, IList>();
        objectsInfo.Add(objectType, nameAndParameters);
      }

      if (value == null)
      {
        // A null value widens the owner's request to the whole group and drops any names already
        // listed.
        nameAndParameters[owner] = null;
      }
      else
      {
        // A named request replaces an earlier whole-group null with a fresh list, which narrows
        // it. Requesting all tables of db1 and then table T leaves only T.
        if (!nameAndParameters.ContainsKey(owner) || nameAndParameters[owner] == null)
        {
          nameAndParameters[owner] = new ArrayList();
        }

        IList objects = nameAndParameters[owner];

        // Collections are flattened item by item. A single string is not an ICollection, so it is
        // added whole, and duplicates are kept.
        if (value is ICollection)
        {
          foreach (object item in (ICollection)value)
          {
            objects.Add(item);
          }
        }
        else
        {
          objects.Add(value);
        }
      }
    }

    private void describer_Error(object sender, DbObjectErrorEventArgs e)
    {
      string message = null;
      IDbObject dbObject;
      // Errors that name objects are recorded per object, and the first exception for an object
      // wins. Errors that name only a group go into the group error block, with a blank line
      // between entries.
      if (e.DbObjects != null)
      {
        if (_objectsDbMembersErrors == null)
        {
          _objectsDbMembersErrors = new Dictionary<IDbObject, Exception>();

          for (int i = 0; i < e.DbObjects.Length; i++)
          {
            _objectsDbMembersErrors.Add(e.DbObjects[i], e.Exception);
          }
        }
        else
        {
          for (int i = 0; i < e.DbObjects.Length; i++)
          {
            IDbObject dbObj = e.DbObjects[i];
            if (!_objectsDbMembersErrors.ContainsKey(dbObj))
            {
              _objectsDbMembersErrors.Add(dbObj, e.Exception);
            }
          }
        }
      }
      else if (!string.IsNullOrEmpty(e.GroupName))
      {
        if (_ddlGenererationErrorsText == null)
        {
          _ddlGenererationErrorsText = new StringBuilder();
        }
        else
        {
          _ddlGenererationErrorsText.AppendLine().AppendLine();
        }

        message = string.Format(CultureInfo.CurrentCulture, DbErrorsRes.GenerateDdlGroupError,
          DbForgeUtils.GetStringResourceByType(e.GroupName, true), e.Exception.Message);
        message = MiscUtils.CommentString(message, StartCommentString);
        _ddlGenererationErrorsText.Append(message);
      }

      // The object's name is quoted only when exactly one object is involved.
      dbObject = e.DbObjects != null && e.DbObjects.Length == 1 ? e.DbObjects[0] : null;

      message = dbObject == null
        ? string.Format(CultureInfo.CurrentCulture, DbErrorsRes.ErrorDDLDescribe, e.Exception.Message)
        : string.Format(CultureInfo.CurrentCulture, DbErrorsRes.ErrorObjectDDLDescribe, dbObject.FullName, e.Exception.Message);

      // Line breaks become spaces, so each error takes one line in the General output pane.
      ServiceManager.Output.OutputString("General", message.Replace("\r\n", " "), false);

      // After the ignore-all latch is set, errors are ignored without a prompt.
      if (_isDdlGenerateError)
      {
        e.Action = ErrorAction.Ignore;
        return;
      }

      HandleError(e);
      // Only a handled Ignore answer sets the latch. The default dialog maps Ignore All Errors to
      // Ignore.
      if (e.Handled && e.Action == ErrorAction.Ignore)
      {
        _isDdlGenerateError = true;
      }
    }
    /// <summary>
    /// Adds information about the generated DDL statement for the specified database object.
    /// </summary>

    private void ProcessReadyDdl(IDbObject dbObject, Exception exception, string ddl, IDdlCollection ddlCollection)
    {
      RaiseObjectDdlGenerated(dbObject, exception, new ObjectInfo(dbObject.Owner, dbObject.ObjectType, dbObject.SchemaName, dbObject.Name, ddl));
      // The piece is collected only when a collection is being filled.
      if (ddlCollection != null && dbObject != null)
      {
        ddlCollection.AddObject(dbObject.Owner, dbObject.ObjectType, dbObject.SchemaName, dbObject.Name, ddl);
      }
    }

    private void RaiseObjectDdlGenerated(IDbObject dbObject, Exception exception, ObjectInfo info)
    {
      var args = new ObjectDdlGeneratedEventArgs(
        dbObject,
        info.Owner,
        info.ObjectType,
        info.Schema,
        info.Name,
        info.Ddl,
        exception);
      OnObjectDdlGenerated(args);
    }

    private void ReportProgress(int position, string ownerName, string objectName, string groupName, string subGroupName, int indexFrom, int indexTo)
    {
      // An event is raised only when something differs from the previous report. The last values
      // are updated even while cancelled, and no event is raised after Abort.
      if (_lastOwner != ownerName || _lastName != objectName || _lastParent != groupName || _lastSubParent != subGroupName || _progress != position)
      {
        if (!_canceled)
        {
          var args = new DescribeProgressEventArgs(position, ownerName, objectName, groupName, subGroupName, indexFrom, indexTo);
          OnGenerateProgress(args);
        }

        _lastOwner = ownerName;
        _lastName = objectName;
        _lastParent = groupName;
        _lastSubParent = subGroupName;
        _progress = position;
      }
    }

    private void HandleError(DbObjectErrorEventArgs e)
    {
      // A fresh argument is built so the dialog or Error handlers start unhandled, and their
      // answer is copied back onto e.
      var forwardEventArgs = new DbObjectErrorEventArgs(false, e.Exception, e.DbObjects, e.Action);

      if (UseDefaultErrorHandler)
      {
        e.Handled = true;
        // When called off the UI thread, the dialog is run through SyncInvoke and its result is
        // returned as the action.
        if (ServiceManager.SyncInvoke.InvokeRequired)
        {
          e.Action = (ErrorAction)ServiceManager.SyncInvoke.Invoke(new Func<DbObjectErrorEventArgs, ErrorAction>(ShowErrorDialog), new object[] { forwardEventArgs });
        }
        else
        {
          e.Action = ShowErrorDialog(forwardEventArgs);
        }
        return;
      }

      if (Error != null)
      {
        // Pass the same action to the user
        forwardEventArgs.Action = e.Action;

        // The handler sees the current action and can change it. The change counts only if the
        // handler sets Handled.
        Error(this, forwardEventArgs);
        if (forwardEventArgs.Handled)
        {
          // Return the user action
          e.Action = forwardEventArgs.Action;
          return;
        }
      }

      // With no handler, or an unhandled event, the action becomes Intellectual.
      e.Action = ErrorAction.Intellectual;
    }

    private static ErrorAction ShowErrorDialog(DbObjectErrorEventArgs e)
    {
      IDbObject dbObject = e.DbObjects != null && e.DbObjects.Length == 1 ? e.DbObjects[0] : null;

      var info = dbObject == null
        ? string.Format(CultureInfo.CurrentCulture, DbErrorsRes.ErrorDDLDescribe, e.Exception.Message)
        : string.Format(CultureInfo.CurrentCulture, DbErrorsRes.ErrorObjectDDLDescribe, dbObject.FullName, e.Exception.Message);

      var content = string.Format(CultureInfo.CurrentCulture, SR.ErrorGeneratingDDL, info);
      var caption = ServiceManager.Messages.DefaultCaption;
      var buttons = new[] {
          GlossaryRes.YesButton,
          GlossaryRes.NoButton,
          GlossaryRes.RetryButton,
          GlossaryRes.IgnoreAllErrors
        };
      int button = ServiceManager.Messages.ShowMessage(null, content, caption, buttons, 0, 1, MessageIcon.Warning);

      // The index follows the button array: 0 (Yes) gives Throw, 2 (Retry) gives Retry and 3
      // (Ignore All Errors) gives Ignore. No and any other result give Intellectual.
      switch (button)
      {
        case 0:
          return ErrorAction.Throw;
        case 2:
          return ErrorAction.Retry;
        case 3:
          return ErrorAction.Ignore;
        default:
          return ErrorAction.Intellectual;
      }
    }

    private void DescriberOnGroupDescribing(object sender, GroupDescribingEventArgs e)
    {
      // A non-null whitelist cancels every group not in it before the option checks run.
      if (groupsToDescribe != null && !groupsToDescribe.Contains(e.GroupName))
      {
        e.Cancel = true;
        return;
      }

      // With no previous invalid group, CanDescribe decides from the options; otherwise
      // IsGroupValid decides, which the base always allows.
      if (e.PreviousInvalidGroupName == null)
        e.Cancel = !CanDescribe(e.GroupName, _describer.DatabaseName);
      else
        e.Cancel = !IsGroupValid(e.GroupName, e.PreviousInvalidGroupName);
    }

    private void describer_ObjectDescribing(object sender, ObjectDescribingEventArgs e)
    {
      // Objects already gathered, such as triggers pulled in with their tables, are not described
      // again.
      e.Cancel = describedObjects.Contains(e.DbObject);
    }

    private void describer_Progress(object sender, DescribeProgressEventArgs e)
    {
      float fProgress = e.Position;
      // Maps the describer's progress within the current request into the first half. Position 50
      // with 1 of 4 requests done gives 0.5/4 + 1/4 = 0.375, so 37, halved to 18.
      fProgress = fProgress / 100 / _totalCount + (float)_processedCount / _totalCount;
      int progress = (int)(fProgress * 100);
      progress /= 2;
      ReportProgress(progress, e.OwnerName, e.ObjectName, e.GroupName, e.SubGroupName, e.IndexFrom, e.IndexTo);
    }

  }
}
