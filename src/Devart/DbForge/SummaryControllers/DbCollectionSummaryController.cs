/*
 * Produces summary-window rows for a folder-like collection of database objects. Each
 * sub-collection gets a folder row, followed by one row per object, using the column schema and
 * row format of the controller registered for the first object's type. Before the rows are built,
 * owned collections load their children, and objects with no owner object get a bulk describer
 * query limited to a few detail groups. GetChild and CreateSummaryObject navigate from a
 * connection to a named object and then down to a sub-collection by item type. Folder counts are
 * either the collection's own count or, for listed item types, a recursive count of leaf objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Drawing;

using System.Drawing.Design;
using System.Windows.Forms;

using Devart.Shell;
using Devart.DbForge.DbObjects;
using Devart.DbForge.Resources;

namespace Devart.DbForge.SummaryControllers
{
    public class DbCollectionSummaryController : SummaryController
    {
        /// <summary>
        /// Item types whose folder count is replaced by a recursive count from
        /// GetCountWithTemlpateCount, instead of the collection's own Count.
        /// </summary>
        private string[] nodeWithHiddenCount = new string[] {
            
            "Programmability",
            "ServiceBroker",
            "Storage", 
            "SecurityObject", 
            "Function",
            "UserType",
            "ExternalResources"
        };

        public override ISummaryObject GetParent(ISummaryObject summaryObject)
        {
            // The parent of a collection is its owner object; when the owner is not a summary
            // object, this yields null.
            return ((DbObjectCollection)summaryObject).OwnerObject as ISummaryObject;
        }

        public override ISummaryObject GetChild(ISummaryObject summaryObject, string childName)
        {
             DbObjectExtendedCollection collection = summaryObject as DbObjectExtendedCollection;

             // Extended collections are searched first for a nested sub-collection with a matching
             // ItemType, and the base lookup is used only when none matches.
             if (collection != null)
             {
                 ISummaryObject childObject = GetSubCollection(collection, childName);
                 if (childObject != null)
                     return childObject;
             }
             
            return base.GetChild(summaryObject, childName);
        }

        /// <summary>
        /// Depth-first search: each sub-collection's own ItemType is compared before descending
        /// into it, so the first match in declaration order wins. For example, with sub-collections
        /// [A containing B, C], the order of checks is A, B, C.
        /// </summary>
        private ISummaryObject GetSubCollection(DbObjectExtendedCollection collection, string childName)
        { 
            foreach (IDbObjectCollection subCollection in collection.SubCollections)
            {

                if (subCollection.ItemType == childName)
                    return subCollection;

                DbObjectExtendedCollection subExtendedCollection = subCollection as DbObjectExtendedCollection;
    
                if (subExtendedCollection != null)
                {
                    ISummaryObject result = GetSubCollection(subExtendedCollection, childName);
                
                    if (result != null)
                        return result;
                }
            }
            return null;
        }
        
        protected override ISummaryProperties GetProperties(ISummaryObject summaryObject, bool forceRefresh, IAsyncOperation asyncOperation, OnStartInternalOperationHandler onStartInternalOperationHandler)
        {
            DbObjectExtendedCollection collection = summaryObject as DbObjectExtendedCollection;

            DbObjectCollection dbCollection = (DbObjectCollection)summaryObject;
            bool collectionDescribed = false;

            // Only collections with an owner are described. When forcing a refresh, every item's
            // describe state is reset first, and collectionDescribed stops the bulk query below
            // from being forced a second time.
            if (dbCollection.OwnerObject != null)
            {
                if (forceRefresh)
                {
                    foreach (DbObject dbObject in dbCollection)
                    {
                        dbObject.ResetDescribe();
                    }
                    collectionDescribed = true;
                }
                this.DescribeSubCollection(forceRefresh, asyncOperation, dbCollection);
            }
            
            SummaryController summaryController = null;
            
            // The first item chooses the controller for the whole list. An empty collection with
            // no sub-collections has nothing to show and yields null.
            IDbObject firstObject = dbCollection.Count > 0 ? dbCollection[0] : null;
            if (firstObject != null)
            {
                summaryController = (SummaryController)ServiceManager.Container.
                    Resolve<ISummaryWindowService>().GetController(firstObject.GetType());
            }
            else if (collection == null || collection.SubCollections.Count == 0)
                return null;

            // Bulk-describes objects that have no owner object and are not databases. The database
            // name is the connection's current database for the Self schema, or else the object's
            // Owner. Forcing is passed on only when it was not already handled: owned collection
            // with refresh passes false, ownerless collection with refresh passes true.
            if (firstObject != null && firstObject.OwnerObject == null && !(firstObject is IDatabase))
                PerformQuery(firstObject.ConnectionSupport, dbCollection,
                    firstObject.ConnectionSupport.SchemaType == SchemaType.Self ? firstObject.ConnectionSupport.Database : firstObject.Owner, onStartInternalOperationHandler, collectionDescribed ? false : forceRefresh);

            SummaryProperties summaryProperties = new SummaryProperties();

            // Uses the item controller's columns when the collection has objects, and otherwise
            // this controller's four-column folder schema.
            foreach (SummaryPropertyColumn property in (summaryController != null) ?
                summaryController.GetPropertySchema(summaryObject) : this.GetPropertySchema(summaryObject))
            {
                summaryProperties.Columns.Add(property);
            }

            bool collectionHasObject = dbCollection.Count > 0;
            
            if (collection != null)
            {
                foreach (DbObjectCollection subCollection in collection.SubCollections)
                {
                    // When objects follow, folder rows get only object, image and name, so no
                    // count is computed. When the collection is empty, each owned sub-collection
                    // is loaded first and then gets a full row with its count.
                    if (collectionHasObject)
                        summaryProperties.Values.Add(this.GetFolderValues(subCollection, false));
                    else
                    {
                        if (dbCollection.OwnerObject != null)
                            subCollection.CreateChildren(null, null, forceRefresh, subCollection.ConnectionSupport.SchemaType, asyncOperation);

                        summaryProperties.Values.Add(this.GetFolderValues(subCollection, true));
                    }
                }
            }
            
            if (collectionHasObject)
            {

                // Every object row uses the first object's controller, which is non-null here
                // because the collection has at least one item.
                foreach (ISummaryObject dbObject in dbCollection)
                {
                    summaryProperties.Values.Add(summaryController.GetDataRow(dbObject));
                }
            }

            return summaryProperties;
        }

        /// <summary>
        /// With onlyCollection set, returns the full four-value row with a count. Otherwise it
        /// returns three values and skips counting, which for hidden-count types would load
        /// children.
        /// </summary>
        object[] GetFolderValues(ISummaryObject summaryObject, bool onlyCollection)
        {
            if (onlyCollection)
                return this.GetDataRow(summaryObject);

            DbObjectCollection dbCollection = (DbObjectCollection)summaryObject;

            Image img = this.GetImage(dbCollection);
            return new object[] { dbCollection, img, dbCollection.Name };
        }
        
        public override object[] GetDataRow(ISummaryObject summaryObject)
        {
            DbObjectCollection dbCollection = (DbObjectCollection)summaryObject;

            return this.GetDataRow(dbCollection, dbCollection.Count);
        }

        /// <summary>
        /// The count argument is kept unless the item type is listed in nodeWithHiddenCount, in
        /// which case it is recomputed recursively.
        /// </summary>
        public object[] GetDataRow(DbObjectCollection collection, int count)
        {
            Image img = this.GetImage(collection);

            if (Array.IndexOf(nodeWithHiddenCount, collection.ItemType) != -1)
                count = GetCountWithTemlpateCount(collection, null);

            return new object[] { collection, img, collection.Name, count };
        }

        public override int GetIconIndex(ISummaryObject summaryObject)
        {
            DbObjectCollection dbCollection = (DbObjectCollection)summaryObject;

            // The icon key is the item type plus "Folder", e.g. "Table" becomes "TableFolder".
            return dbCollection.ConnectionSupport.DbObjectNodeFactory.GetNodeImageIndex(dbCollection.ItemType + "Folder");
        }

        public override IList<SummaryPropertyColumn> GetPropertySchema(ISummaryObject summaryObject)
        {
            // Column order matches the arrays built by GetDataRow: object, image, name and count.
            return new List<SummaryPropertyColumn>
                {
                    new SummaryPropertyColumn("SummaryObject", typeof(ISummaryObject)),
                    new SummaryPropertyColumn(null, typeof(Image)),
                    new SummaryPropertyColumn(GlossaryRes.Name, typeof(string)),
                    new SummaryPropertyColumn(DbStringsRes.ObjectsNumber, typeof(int))
                };
        }

        private static void PerformQuery(IDataConnectionSupport connectionSupport, IDbObjectCollection collection, string database, OnStartInternalOperationHandler onStartInternalOperationHandler, bool forceRefresh)
        {
            // The describer comes from the container of the connection's provider. The handler
            // gets it before configuration and invocation, so the caller can track the operation.
            IDbObjectDescriber describer = ServiceManager.GetContainer(connectionSupport.Provider).Resolve<IDbObjectDescriber>();

            if (onStartInternalOperationHandler != null)
                onStartInternalOperationHandler(describer);

            describer.ForceRefresh = forceRefresh;
            describer.CriteraContainsAllDatabaseObjects = true;
            describer.CacheObjects = true;
            describer.GroupName = collection.ItemType;
            // Cancels every detail group except ViewOptions, Comment and TriggerEvents, so the
            // bulk query loads only those.
            describer.GroupDescribing += delegate(object sender, GroupDescribingEventArgs e)
            {
                if (e.GroupName != "ViewOptions" && e.GroupName != "Comment" && e.GroupName != "TriggerEvents")
                {
                    e.Cancel = true;
                }
            };

            describer.DatabaseName = database;
            describer.ConnectionSupport = connectionSupport;

            // On refresh no criteria list is given. Otherwise the criteria are limited to the
            // collection's items whose Owner equals the database name.
            if (forceRefresh)
                describer.Criteria = null;
            else
            {
                List<IDbObject> criteria = new List<IDbObject>();

                foreach (IDbObject dbo in collection)
                {
                    if (dbo.Owner == database)
                    {
                        criteria.Add(dbo);
                    }
                }

                IDbObject[] criteriaObjects = new IDbObject[criteria.Count];
                criteria.CopyTo(criteriaObjects, 0);

                describer.Criteria = criteriaObjects;
            }
            describer.Invoke();
        }

        /// <summary>
        /// Counts objects recursively: dependencies are skipped, each IDbObject adds one, and any
        /// other child is treated as a container and descended into. For example, two objects plus
        /// a container holding three objects gives 5. Children are created with the Virtual schema
        /// and without refresh.
        /// </summary>
        private int GetCountWithTemlpateCount(IContainerObject container, IAsyncOperation asyncOperation)
        {
            int count = 0;

            List<object> children = new List<object>();
            container.CreateChildren(children, null, false, SchemaType.Virtual, asyncOperation);

            foreach (object item in children)
            {
                if (item is IDbDependency)
                    continue;

                IDbObject dbObj = item as IDbObject;
                if (dbObj != null)
                {
                    count++;
                    continue;
                }
                count += GetCountWithTemlpateCount(item as IContainerObject, asyncOperation);
            }

            return count;
        }

        /// <summary>
        /// Default loading of a collection's children using the connection's schema type;
        /// subclasses can override how a sub-collection is described.
        /// </summary>
        protected virtual void DescribeSubCollection(bool forceRefresh, IAsyncOperation asyncOperation, DbObjectCollection collection)
        {
            collection.CreateChildren(null, null, forceRefresh, collection.ConnectionSupport.SchemaType, asyncOperation);
        }

        protected override ISummaryObject CreateSummaryObject(IDataConnectionSupport connectionSupport, string mainObjectFullName, string mainObjectType, string subObjectFullName, string subObjectType)
        {
            // An invalid data connection yields no summary object.
            if (!connectionSupport.DataConnection.IsValid)
            {
                return null;
            }
            
            if (!string.IsNullOrEmpty(mainObjectFullName))
            {
                ArrayList childrenList = new ArrayList();
                try
                {
                    // Loads the connection's top-level children before the lookup below. The list
                    // is emptied in finally whether or not loading throws, so only what
                    // CreateChildren loads into the connection remains.
                    connectionSupport.CreateChildren(childrenList, null, false, connectionSupport.SchemaType, null);
                }
                finally
                {
                    childrenList.Clear();
                }

                // Returns null when no object of the requested name and type can be created.
                IDbObject mainObject = connectionSupport.CreateObjectByType(mainObjectFullName, true, true, false, null, new string[] { mainObjectType });

                if (mainObject == null)
                    return null;

                SummaryController dbObjectController =  ((SummaryController)ServiceManager.Container.
                    Resolve<ISummaryWindowService>().GetController(mainObject.GetType()));
                // Without a subObjectType, the main object's controller resolves subObjectFullName
                // directly. With one, that child is found first and then searched here by
                // subObjectType as a collection item type.
                if (subObjectType == null)
                    return dbObjectController.GetChild(mainObject, subObjectFullName);
                else {
                    ISummaryObject child= dbObjectController.GetChild(mainObject, subObjectFullName);
                    return  this.GetChild(child, subObjectType);

                }
            }
            else {
                // With no main object name, navigation starts at the connection's own controller.
                return ((SummaryController)ServiceManager.Container.
                     Resolve<ISummaryWindowService>().GetController(connectionSupport.GetType())).GetChild(connectionSupport, subObjectFullName);

            }
        }
    }
}
