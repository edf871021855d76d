using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using Devart.DbForge.Compare;
using Devart.DbForge.DbObjects;
using Devart.DbForge.Utils;
using Devart.Shell;
using Devart.Shell.Common;
using Devart.Shell.Common.AsyncOperation;
using MS = System.ComponentModel;
using GLO = Devart.Shell.GlossaryRes;

namespace Devart.DbForge.SummaryControllers
{
    #region DbObjectSummaryController

    /// <summary>
    /// Represents base class for summary controllers for database objects.
    /// </summary>
    public abstract class DbObjectSummaryController : SummaryController
    {
        private IIocContainer m_container;
        private ISchemaComparisonOptions m_synchronizationOptions;

        #region Public Properties
        /// <summary>
        /// Gets the provider identifier of a summary controller.
        /// </summary>
        protected abstract Guid Provider { get; }
        #endregion

        #region Protected Properties
        /// <summary>
        /// Represents synchronization options.
        /// </summary>
        protected ISchemaComparisonOptions SynchronizationOptions
        {
            get
            {
                // The options are resolved and tuned once, then cached. If no comparison service
                // exists, nothing is cached and the lookup is retried on the next access.
                if (m_synchronizationOptions != null)
                    return m_synchronizationOptions;
                var comparisonService = Container?.Resolve<IComparisonService>();
                if (comparisonService != null)
                {
                    m_synchronizationOptions = comparisonService.Container.Resolve<ISchemaComparisonOptions>();
                    // Tuning runs only on the instance being cached, so TuneSynchronizationOptions
                    // is called at most once per controller.
                    TuneSynchronizationOptions(m_synchronizationOptions);
                }
                return m_synchronizationOptions;
            }
        }

        /// <summary>
        /// Represents container.
        /// </summary>
        protected IIocContainer Container
        {
            get
            {
                // The container is resolved lazily from Provider, because the abstract property is
                // only available on the derived class. A null result is not cached and is looked
                // up again on the next access.
                if (m_container == null)
                    m_container = ServiceManager.GetContainer(Provider);
                return m_container;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the parent object for a specified summary object.
        /// </summary>
        /// <param name="summaryObject">The summary object.</param>
        /// <returns>The parent object.</returns>
        public override ISummaryObject GetParent(ISummaryObject summaryObject)
        {
            var dbObject = summaryObject as DbObject;
            // A member of a collection reports its collection as its parent; an object outside any
            // collection reports its owner instead.
            if (dbObject.Collection != null)
                return dbObject.Collection;
            return dbObject.OwnerObject;
        }

        /// <summary>
        /// Gets the index of image in an image collection for a specified summary object.
        /// </summary>
        /// <param name="summaryObject">The summary object.</param>
        /// <returns>The index of image.</returns>
        public override int GetIconIndex(ISummaryObject summaryObject)
        {
            DbObject dbObject = summaryObject as DbObject;
            // With the Dependencies feature on, a dependency node shows the icon of the object it
            // references.
            if (ServiceManager.Features.IsAvailable("Dependencies"))
            {
                var dependency = summaryObject as DbDependency;
                if (dependency != null)
                    dbObject = dependency.ReferencedObject;
            }
            if (dbObject != null)
                return dbObject.ConnectionSupport.DbObjectNodeFactory.GetNodeImageIndex(dbObject.ObjectType);
            DbObjectCollection dbObjectCollection = summaryObject as DbObjectCollection;
            // Collection folders use the item type with "Folder" appended, so a collection of
            // "Table" items looks up "TableFolder".
            if (dbObjectCollection != null)
                return dbObjectCollection.ConnectionSupport.DbObjectNodeFactory.GetNodeImageIndex(dbObjectCollection.ItemType + "Folder");
            return base.GetIconIndex(summaryObject);
        }

        /// <summary>
        /// Gets a child object with the specified name for a summary object.
        /// </summary>
        /// <param name="summaryObject">The summary object.</param>
        /// <param name="childName">The child name.</param>
        /// <returns>The child object.</returns>
        public override ISummaryObject GetChild(ISummaryObject summaryObject, string childName)
        {
            var dbObject = (DbObject)summaryObject;
            // Dependency children are resolved only when dependency data exists. Otherwise every
            // name, including these four, goes to the base class.
            if (dbObject.DependencyObject != null)
                switch (childName)
                {
                    case "Dependency":
                    case "TableDependency":
                        return dbObject.DependencyObject.Dependencies;
                    case "Dependent":
                    case "TableDependent":
                        return dbObject.DependencyObject.Dependents;
                }
            return base.GetChild(summaryObject, childName);
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Gets the text representing a summary object.
        /// </summary>
        /// <param name="summaryObject">The summary object.</param>
        /// <param name="forceRefresh">Indicates whether to perform the operation from data source and to avoid using cached data.</param>
        /// <param name="asyncOperation">The asynchronous operation.</param>
        /// <param name="onStartInternalOperationHandler">Occurs when a new operation of describing is started</param>
        /// <returns>The text.</returns>
        protected override string GetText(ISummaryObject summaryObject, bool forceRefresh, IAsyncOperation asyncOperation, OnStartInternalOperationHandler onStartInternalOperationHandler)
        {
            var dbObject = (IDbObject)summaryObject;
            DescribeDbObject(dbObject, forceRefresh, asyncOperation, onStartInternalOperationHandler);

            string result = null;
            // Null means the option is unsupported or unavailable, so the finally block leaves it
            // untouched; otherwise it holds the user's value, which is restored after the script
            // is built.
            var useCreateOrReplace = default(bool?);
            // The null check comes first because the options are null when no comparison service
            // is available.
            if (SynchronizationOptions != null && SynchronizationOptions.IsOptionSupported("UseCreateOrReplace"))
            {
                useCreateOrReplace = SynchronizationOptions.GetValue<bool>("UseCreateOrReplace");
                // The option is forced to true only while the script is produced, so the summary
                // shows CREATE OR REPLACE text where the dialect supports it. The shared options
                // object is left as it was found, even when script generation throws.
                SynchronizationOptions.SetValue("UseCreateOrReplace", true);
            }
            try
            {
                // Objects with an owner take their DDL directly. Only top-level objects try the
                // comparison service's alter script first.
                if (dbObject.OwnerObject != null)
                    result = dbObject.GetDdlText(SynchronizationOptions);
                else
                {
                    var comparisonService = Container?.Resolve<IComparisonService>();
                    if (comparisonService != null)
                        try { result = comparisonService.GetAlterScript(dbObject, null, SynchronizationOptions, true, false, true); }
                        catch (NotSupportedException) { }
                    // The fallback also covers a missing comparison service and a null script
                    // returned by it.
                    if (result == null)
                        result = dbObject.GetDdlText(SynchronizationOptions);
                }
            }
            finally
            {
                // This restore must stay in finally. Without it, a failed script generation would
                // leave UseCreateOrReplace set to true for every later user of the cached options.
                if (useCreateOrReplace.HasValue)
                    SynchronizationOptions.SetValue("UseCreateOrReplace", useCreateOrReplace.Value);
            }
            // Formatting is applied only when the Autotest feature is on, and never to source
            // objects, triggers, events or views, whose text is kept as written.
            if (ServiceManager.Features.IsAvailable("Autotest") && !(dbObject is DbSourceObject) && dbObject.ObjectType != "Trigger" && dbObject.ObjectType != "Event" && dbObject.ObjectType != "View")
            {
                // This reads the field and not the Container property. It relies on
                // SynchronizationOptions or DescribeDbObject having already resolved the container
                // earlier in this call.
                ICodeFormatter formatter = m_container.ResolveDbLanguage().CreateFormatter();
                if (formatter != null)
                    result = formatter.FormatText(result);
            }
            return result;
        }

        /// <summary>
        /// Gets the properties of a specified summary object.
        /// </summary>
        /// <param name="summaryObject">The summary object.</param>
        /// <param name="forceRefresh">Indicates whether to perform the operation from data source and to avoid using cached data.</param>
        /// <param name="asyncOperation">The asynchronous operation.</param>
        /// <param name="onStartInternalOperationHandler">Occurs when a new operation of describing is started</param>
        /// <returns>The summary properties.</returns>
        protected override ISummaryProperties GetProperties(ISummaryObject summaryObject, bool forceRefresh, IAsyncOperation asyncOperation, OnStartInternalOperationHandler onStartInternalOperationHandler)
        {
            var dbObject = (IDbObject)summaryObject;
            DescribeDbObject(dbObject, forceRefresh, asyncOperation, onStartInternalOperationHandler);

            var properties = new SummaryProperties();
            foreach (SummaryPropertyColumn schemaColumn in GetPropertySchema(summaryObject))
                properties.Columns.Add(schemaColumn);

            properties.Values.Add(GetDataRow(summaryObject));
            return properties;
        }

        /// <summary>
        /// Creates a new summary object.
        /// </summary>
        /// <param name="connectionSupport">The connection support.</param>
        /// <param name="mainObjectFullName">The main object full name.</param>
        /// <param name="mainObjectType">The main object type.</param>
        /// <param name="subObjectFullName">The sub object full name.</param>
        /// <param name="subObjectType">The sub object type.</param>
        /// <returns>The summary object.</returns>
        protected override ISummaryObject CreateSummaryObject(IDataConnectionSupport connectionSupport, string mainObjectFullName, string mainObjectType, string subObjectFullName, string subObjectType)
        {
            // Only lookups by main object name are handled. An empty name throws, and an invalid
            // connection yields null without creating an object.
            if (!string.IsNullOrEmpty(mainObjectFullName))
            {
                if (!connectionSupport.DataConnection.IsValid)
                    return null;
                var mainObject = connectionSupport.CreateObjectByType(mainObjectFullName, true, true, false, null, mainObjectType);
                // A sub object is created only if its main object could be created. The main
                // object type is passed as the sub object's owner type.
                if (mainObject != null && !string.IsNullOrEmpty(subObjectFullName))
                    return (ISummaryObject)connectionSupport.CreateObjectByType(subObjectFullName, true, true, false, mainObjectType, subObjectType);
                return (ISummaryObject)mainObject;
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Performs describing of a database object.
        /// </summary>
        /// <param name="dbObject">The database object.</param>
        /// <param name="forceRefresh">Indicates whether to perform the operation from data source and to avoid using cached data.</param>
        /// <param name="asyncOperation">The asynchronous operation.</param>
        /// <param name="onStartInternalOperationHandler">Occurs when a new operation of describing is started</param>
        protected internal virtual void DescribeDbObject(IDbObject dbObject, bool forceRefresh, IAsyncOperation asyncOperation, OnStartInternalOperationHandler onStartInternalOperationHandler)
        {
            // Without a container there is nothing to describe with, and callers then work on the
            // object as it already is.
            if (Container == null)
                return;
            var objectDescriber = Container.Resolve<IDbObjectDescriber>();
            // The handler receives the describer before it starts, so the caller can track or
            // cancel it.
            if (onStartInternalOperationHandler != null)
                onStartInternalOperationHandler(objectDescriber);
            objectDescriber.ForceRefresh = forceRefresh;
            // The handler is detached in finally. The resolved describer might be shared, and a
            // handler left attached would keep applying this controller's group filter to later
            // describes.
            objectDescriber.GroupDescribing += OnGroupDescribing;
            try
            {
                objectDescriber.DescribeSingleObject(dbObject);
            }
            finally
            {
                objectDescriber.GroupDescribing -= OnGroupDescribing;
            }
        }

        /// <summary>
        /// Provides additional information to determine whether to describe a specified group of a database object or not.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">A Devart.DbForge.SummaryControllers.GroupDescribingEventArgs that contains event data.</param>
        protected virtual void OnGroupDescribing(object sender, GroupDescribingEventArgs e)
        {
        }

        /// <summary>
        /// Tunes synchronization options. Called by SynchronizationOptions getter before they are firstly returned.
        /// </summary>
        /// <param name="options">Synchronization options.</param>
        protected virtual void TuneSynchronizationOptions(IOptionGroup options)
        {
            Container.Resolve<IDbObjectScriptGenerationHelper>().TuneSynchronizationOptions(options);
        }
        #endregion
    }
    #endregion

    #region DbParameterSummaryController

    /// <summary>
    /// Represents base class for summary controllers for database parameteres.
    /// </summary>
    public abstract class DbParameterSummaryController : DbObjectSummaryController
    {
        /// <summary>
        /// Gets the index of image in an image collection for a specified summary object.
        /// </summary>
        /// <param name="summaryObject">The summary object.</param>
        /// <returns>The index of image.</returns>
        public override int GetIconIndex(ISummaryObject summaryObject)
        {
            var parameter = (DbParameter)summaryObject;
            switch (parameter.Direction)
            {
                case ParameterDirection.Input:
                    // The icon indexes are fixed image list positions: Input, ReturnValue and
                    // InputOutput each have their own, and any other direction, such as Output,
                    // uses 1027.
                    return 1026;
                case ParameterDirection.ReturnValue:
                    return 1028;
                case ParameterDirection.InputOutput:
                    return 1039;
                default:
                    return 1027;
            }
        }

        /// <summary>
        /// Gets the data row for a specified summary object.
        /// </summary>
        /// <param name="summaryObject">The summary object.</param>
        /// <returns>The data row.</returns>
        public override object[] GetDataRow(ISummaryObject summaryObject)
        {
            var dbObject = (DbParameter)summaryObject;
            // The order of values must match the columns in GetPropertySchema, starting with the
            // object itself and then its image.
            var values = new ArrayList
            {
                summaryObject, 
                GetImage(dbObject), 
                dbObject.Name, 
                dbObject.DataType, 
                dbObject.Direction
            };

            return values.ToArray();
        }

        /// <summary>
        /// Gets a collection of columns of properties schema.
        /// </summary>
        /// <param name="summaryObject">The summary object.</param>
        /// <returns>A collection of columns.</returns>
        public override IList<SummaryPropertyColumn> GetPropertySchema(ISummaryObject summaryObject)
        {
            return new[]
            {
                new SummaryPropertyColumn("SummaryObject", typeof(ISummaryObject)),
                new SummaryPropertyColumn(null, typeof(Image), 16),
                new SummaryPropertyColumn(GLO.Name, typeof(string), 200),
                new SummaryPropertyColumn(GLO.DataType, typeof(string), 200),
                new SummaryPropertyColumn(GLO.Direction, typeof(string), 200)
            };
        }
    }
    #endregion

    #region DbStoredProcedureSummaryController

    /// <summary>
    /// Represents base class for summary controllers for database stored procedures.
    /// </summary>
    public abstract class DbStoredProcedureSummaryController : DbObjectSummaryController
    {
    }
    #endregion

    #region DbSummaryControllersRegistrator
    /// <summary>
    /// Contains a method that registers default summary controllers.
    /// </summary>
    public static class DbSummaryControllersRegistrator
    {
        #region Public Static Methods

        /// <summary>
        /// Registers default summary controllers.
        /// </summary>
        /// <param name="summaryWindowService">The summary window service.</param>
        public static void RegisterSummaryControllers(ISummaryWindowService summaryWindowService)
        {
            // Registration is skipped when a collection controller already exists, so a controller
            // registered earlier is kept and repeated calls do nothing.
            if (summaryWindowService.GetController(typeof(DbObjectCollection)) == null)
            {
                summaryWindowService.RegisterController(typeof(DbObjectCollection), typeof(DbCollectionSummaryController));
                summaryWindowService.RegisterController(typeof(DbObjectExtendedCollection), typeof(DbCollectionSummaryController));
                summaryWindowService.RegisterController(typeof(DbIndexCollection), typeof(DbCollectionSummaryController));
            }
        }
        #endregion
    }
    #endregion

    #region DbTableSummaryController

    /// <summary>
    /// Represents base class for summary controllers for database tables.
    /// </summary>
    public abstract class DbTableSummaryController : DbViewSummaryController
    {
        #region Protected Methods
        /// <summary>
        /// Gets the properties of a specified summary object.
        /// </summary>
        /// <param name="summaryObject">The summary object.</param>
        /// <param name="forceRefresh">Indicates whether to perform the operation from data source and to avoid using cached data.</param>
        /// <param name="asyncOperation">The asynchronous operation.</param>
        /// <param name="onStartInternalOperationHandler">Occurs when a new operation of describing is started</param>
        /// <returns>The summary properties.</returns>
        protected override ISummaryProperties GetProperties(ISummaryObject summaryObject, bool forceRefresh, IAsyncOperation asyncOperation, OnStartInternalOperationHandler onStartInternalOperationHandler)
        {
            DbTable dbTable = ((DbTable)summaryObject);
            // Triggers are counted only where the server supports them; otherwise no trigger row
            // is added at all, not even a row with a count of zero.
            bool triggerSupported = dbTable.ServerInformation.IsPropertySupported("Trigger");
            var describer = Container.Resolve<IDbObjectDescriber>();
            describer.Options = new GenericOptions(new KeyValuePair<string, object>("IncludeTriggers", true));
            string[] groups = new string[] { "Columns", "Indexes", "Constraints", "Triggers" };
            // The handler cancels these member groups, so only the table itself is described here.
            // The counts below come from whatever the collections already hold.
            describer.GroupDescribing += (s, e) => e.Cancel = groups.Contains(e.GroupName);
            var operation = asyncOperation as AsyncOperation;
            if (operation != null)
                operation.InjectOperation(describer, () => describer.DescribeSingleObject(dbTable));
            else
                describer.DescribeSingleObject(dbTable);

            //Object with properties
            var properties = new SummaryProperties();
            properties.Columns.Add(new SummaryPropertyColumn("SummaryObject", typeof(ISummaryObject)));
            properties.Columns.Add(new SummaryPropertyColumn(null, typeof(Image), 16));
            properties.Columns.Add(new SummaryPropertyColumn(GLO.Name, typeof(string), 200));
            properties.Columns.Add(new SummaryPropertyColumn(DbStringsRes.ObjectsNumber, typeof(int), 200));

            // Each row carries the collection itself as its summary object, so selecting a row can
            // navigate into that collection.
            properties.Values.Add(new object[] { dbTable.Columns, GetImage(dbTable.Columns), GLO.Columns, dbTable.Columns.Count });
            properties.Values.Add(new object[] { dbTable.Constraints, GetImage(dbTable.Constraints), GLO.Constraints, dbTable.Constraints.Count });
            properties.Values.Add(new object[] { dbTable.Indexes, GetImage(dbTable.Indexes), GLO.Indexes, dbTable.Indexes.Count });
            if (triggerSupported)
                properties.Values.Add(new object[] { dbTable.Triggers, GetImage(dbTable.Triggers), GLO.Triggers, dbTable.Triggers.Count });
            return properties;
        }

        /// <summary>
        /// Gets a child object with the specified name for a summary object.
        /// </summary>
        /// <param name="summaryObject">The summary object.</param>
        /// <param name="childName">The child name.</param>
        /// <returns>The child object.</returns>
        public override ISummaryObject GetChild(ISummaryObject summaryObject, string childName)
        {
            var dbObject = (DbTable)summaryObject;

            switch (childName)
            {
                case "Column":
                    return dbObject.Columns;
                case "Constraint":
                    return dbObject.Constraints;
                case "Index":
                    return dbObject.Indexes;
                case "Trigger":
                    return dbObject.Triggers;
                default:
                    return base.GetChild(summaryObject, childName);
            }
        }
        #endregion
    }
    #endregion
}

namespace Devart.DbForge.SummaryControllers
{
    #region DbViewSummaryController

    /// <summary>
    /// Represents base class for summary controllers for database views.
    /// </summary>
    public abstract class DbViewSummaryController : DbObjectSummaryController, IErrorProvider
    {
        #region Public Static Methods
        /// <summary>
        /// Gets the columns of a table for a summary object.
        /// </summary>
        /// <param name="summaryController">The summary controller.</param>
        /// <param name="dbTable">The table.</param>
        /// <param name="forceRefresh">Indicates whether to perform the operation from data source and to avoid using cached data.</param>
        /// <param name="asyncOperation">The asynchronous operation.</param>
        /// <param name="onStartInternalOperationHandler">Occurs when a new operation of describing is started</param>
        /// <returns>The summary properties.</returns>
        public static ISummaryProperties GetTableColumns(DbObjectSummaryController summaryController, IDbTable dbTable, bool forceRefresh, IAsyncOperation asyncOperation, OnStartInternalOperationHandler onStartInternalOperationHandler)
        {
            // Cancellation is checked both before and after the describe, because describing can
            // take a long time.
            if (asyncOperation != null && asyncOperation.CancelRequested)
                throw new OperationCanceledException();
            summaryController.DescribeDbObject(dbTable, forceRefresh, asyncOperation, onStartInternalOperationHandler);
            if (asyncOperation != null && asyncOperation.CancelRequested)
                throw new OperationCanceledException();

            var properties = new SummaryProperties();
            // A table with no columns gives properties with no columns and no rows. The controller
            // is looked up from the first column's type and then used for every column.
            if (dbTable.Columns.Count != 0)
            {
                var controller = (SummaryController)ServiceManager.Container.Resolve<ISummaryWindowService>().GetController(dbTable.Columns[0].GetType());

                foreach (SummaryPropertyColumn schemaColumn in controller.GetPropertySchema(null))
                    properties.Columns.Add(schemaColumn);

                foreach (DbColumn dbColumn in dbTable.Columns)
                    properties.Values.Add(controller.GetDataRow(dbColumn));
            }
            return properties;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Gets the query that selects the data of a database object.
        /// </summary>
        /// <param name="table">The database object.</param>
        /// <returns>The query text.</returns>
        protected virtual string GetQuery(IDbObject table)
        {
            // The invariant culture keeps the query text independent of the user's locale.
            // Overrides of GetTableNameForSelect control how the name is quoted.
            return string.Format(CultureInfo.InvariantCulture, "SELECT * FROM {0}", GetTableNameForSelect(table));
        }

        /// <summary>
        /// Gets the data of a specified summary object.
        /// </summary>
        /// <param name="summaryObject">The summary object.</param>
        /// <param name="asyncOperation">The asynchronous operation.</param>
        /// <param name="onStartInternalOperationHandler">Occurs when a new operation is started</param>
        /// <exception cref="System.OperationCanceledException">If an operation of selection is canceled.</exception>
        protected override DataTable GetData(ISummaryObject summaryObject, IAsyncOperation asyncOperation, OnStartInternalOperationHandler onStartInternalOperationHandler)
        {
            var dbObject = (IDbObject)summaryObject;
            if (asyncOperation != null && asyncOperation.CancelRequested)
                throw new OperationCanceledException();

            IList<DataTable> dataTables = null;
            var window = ServiceManager.Windows.FindToolWindow(ToolWindows.Summary);
            var executor = ServiceManager.GetContainer(dbObject.ConnectionSupport.Provider).Resolve<ISqlExecutor>();
            if (onStartInternalOperationHandler != null)
                onStartInternalOperationHandler(executor);

            executor.Sql = GetQuery(dbObject);
            executor.Moniker = (window != null) ? window.Caption : "SummaryWindow";
            executor.ErrorProvider = this;
            // Output is set to manual so that this background preview query does not write to the
            // output log.
            executor.SetProperty("OutputLevel", OutputLevel.Manual);
            executor.ConnectionSupport = dbObject.ConnectionSupport;
            executor.Database = dbObject.Owner;

            // Paging applies only when PaginalMode is enabled; otherwise the executor keeps its
            // default page length.
            if ((bool)ServiceManager.Options.GetValue("ObjectViewer", "PaginalMode"))
                executor.PageLength = (int)ServiceManager.Options.GetValue("ObjectViewer", "PageLength");
            var wait = new AutoResetEvent(false);
            // The handlers are attached before Start, so that a fast completion cannot signal
            // before anyone listens. Either ShowData or Done releases the wait.
            executor.ShowData += (sender, e) =>
            {
                dataTables = e.Tables;
                wait.Set();
            };
            executor.Done += (sender, e) => wait.Set();

            try
            {
                ((AsyncOperation)executor).Start(true);
            }
            catch { }
            // A cancelled executor may never raise either event, so waiting then could block
            // forever.
            if (!executor.CancelRequested)
                wait.WaitOne();

            if (dataTables != null && dataTables.Count > 0)
            {
                // Only the first result set is returned. It is tagged with the viewer's initial
                // editor mode for the grid that displays it.
                dataTables[0].ExtendedProperties["InitialEditorMode"] = ServiceManager.Options.GetValue("ObjectViewer", "InitialEditorMode");
                return dataTables[0];
            }

            // Null means no result set arrived: the query failed, was cancelled or returned
            // nothing.
            return null;
        }

        protected virtual string GetTableNameForSelect(IDbObject dbObject)
        {
            return dbObject.FullName;
        }

        /// <summary>
        /// Gets the properties of a specified summary object.
        /// </summary>
        /// <param name="summaryObject">The summary object.</param>
        /// <param name="forceRefresh">Indicates whether to perform the operation from data source and to avoid using cached data.</param>
        /// <param name="asyncOperation">The asynchronous operation.</param>
        /// <param name="onStartInternalOperationHandler">Occurs when a new operation of describing is started</param>
        /// <returns>The summary properties.</returns>
        protected override ISummaryProperties GetProperties(ISummaryObject summaryObject, bool forceRefresh, IAsyncOperation asyncOperation, OnStartInternalOperationHandler onStartInternalOperationHandler)
        {
            var dbTable = summaryObject as IDbTable;
            // Views and other non-table objects fall back to the base properties. Tables show
            // their column list instead.
            if (dbTable == null)
                return base.GetProperties(summaryObject, forceRefresh, asyncOperation, onStartInternalOperationHandler);
            return GetTableColumns(this, dbTable, forceRefresh, asyncOperation, onStartInternalOperationHandler);
        }

        /// <summary>
        /// Provides additional information to determine whether to describe a specified group of a database object or not.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">A Devart.DbForge.SummaryControllers.GroupDescribingEventArgs that contains event data.</param>
        protected override void OnGroupDescribing(object sender, GroupDescribingEventArgs e)
        {
            base.OnGroupDescribing(sender, e);
            switch (e.GroupName)
            {
                // Trigger groups are never described for views or tables here, which avoids
                // loading trigger details just to show the summary.
                case "Trigger":
                case "ExtendedTriggerProperty":
                case "TriggerSource":
                case "TriggerOrder":
                case "TriggerSignature":
                    e.Cancel = true;
                    return;
            }
        }

        /// <summary>
        /// Represents that error is added by provider. 
        /// </summary>
        /// <param name="category">Category of error.</param>
        /// <param name="description">Description of error.</param>
        /// <param name="moniker">Moniker of file wher error was occurred.</param>
        /// <param name="value">Text span which specify location of error.</param>
        /// <returns>Error object.</returns>
        public IError AddError(ErrorCategory category, string description, string moniker, object value)
        {
            // The value must be a TextSpan, or the cast throws. Errors go to the General output
            // pane, prefixed with the moniker.
            var err = new Error(this, category, description, moniker, (TextSpan)value);
            ServiceManager.Output.OutputErrorString("General", string.Format("{0}: {1}", moniker, description), err);
            return err;
        }

        /// <summary>
        /// Specifies whether it is possible to navigate to the error.
        /// </summary>
        /// <param name="error">Error to navigate.</param>
        /// <returns>True if we can navigate on error, otherwise false.</returns>
        public bool CanNavigate(IError error)
        {
            // Errors from the summary query have no editor to navigate to, so navigation is always
            // refused.
            return false;
        }

        /// <summary>
        /// Navigates to the error place.
        /// </summary>
        /// <param name="error">Error to navigate.</param>
        public void NavigateToError(IError error)
        {
        }

        /// <summary>
        /// Notifies provider that error was removed. 
        /// </summary>
        /// <param name="error">Removed error.</param>
        public void OnRemoveError(IError error)
        {
        }
        #endregion
    }
    #endregion
}
