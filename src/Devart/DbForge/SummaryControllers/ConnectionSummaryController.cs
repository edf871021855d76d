/*
 * Builds the summary-window content for a database connection node. When the schema type is
 * Virtual, it gathers the connection's children into one extended collection and lets the
 * collection controller turn them into folder and object rows. Otherwise it finds the connection's
 * current database and hands off to that database's controller through GetConnectionProperties.
 * The connection sits at the root of summary navigation and uses a fixed icon index.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.Windows.Forms;

using Devart.Shell;
using Devart.DbForge.DbObjects;
using Devart.DbForge.Utils;
using Devart.DbForge.Resources;

namespace Devart.DbForge.SummaryControllers
{
    public class ConnectionSummaryController : DbCollectionSummaryController
    {
        public override ISummaryObject GetParent(ISummaryObject summaryObject)
        {
            // A connection has no parent, so navigating upward stops here.
            return null;
        }

        public override int GetIconIndex(ISummaryObject summaryObject)
        {
            if (summaryObject is IDataConnectionSupport)
                return 1003;
            return base.GetIconIndex(summaryObject);
        }

        protected override ISummaryProperties GetProperties(ISummaryObject summaryObject, bool forceRefresh, IAsyncOperation asyncOperation, OnStartInternalOperationHandler onStartInternalOperationHandler)
        {
            IDataConnectionSupport connectionSupport = summaryObject as IDataConnectionSupport;
            // Waits until the hierarchy finishes refreshing, checking for cancellation on each
            // pass so a cancel request ends the wait with OperationCanceledException.
            do
            {
                if (asyncOperation != null && asyncOperation.CancelRequested)
                    throw new OperationCanceledException();
            }
            while (connectionSupport.Hierarchy.IsRefreshing);

            if (connectionSupport.SchemaType == SchemaType.Virtual)
            {
                ArrayList childrenList = new ArrayList();
                // With a virtual schema, the children can mix plain objects and object
                // collections, so they are sorted into the wrapper collection below.
                connectionSupport.CreateChildren(childrenList, null, forceRefresh, connectionSupport.SchemaType, asyncOperation);

                DbObjectExtendedCollection connectionCollection = new DbObjectExtendedCollection(connectionSupport, GlossaryRes.Databases, null);

                // Items that are IDbObject become entries of the wrapper, and anything else is
                // added to its sub-collections.
                foreach (object item in childrenList)
                {
                    IDbObject dbObject = item as IDbObject;
                    if (dbObject != null)
                        connectionCollection.Add(dbObject);
                    else
                        connectionCollection.SubCollections.Add(item as IDbObjectCollection);
                }

                // The wrapper has no owner object, so the base controller skips its own describe
                // step and builds folder rows from the sub-collections and object rows from the
                // entries.
                return base.GetProperties(connectionCollection, forceRefresh, asyncOperation, onStartInternalOperationHandler);
            }
            else
            {
                // For non-virtual schemas, the summary shows the connection's current database.
                ISummaryObject summaryDatabaseObject =
                    connectionSupport.FindDatabase(connectionSupport.Database, null) as ISummaryObject;

                if (summaryDatabaseObject != null)
                {
                    ((IDbObject)summaryDatabaseObject).Describe(forceRefresh, null);

                    // The controller registered for the database's type is cast to
                    // DbDatabaseSummaryController.
                    DbDatabaseSummaryController dbDatabaseSummaryController = ((DbDatabaseSummaryController)ServiceManager.Container.
                        Resolve<ISummaryWindowService>().GetController(summaryDatabaseObject.GetType()));

                    if (dbDatabaseSummaryController != null)
                        return dbDatabaseSummaryController.GetConnectionProperties(summaryDatabaseObject, forceRefresh, asyncOperation, onStartInternalOperationHandler);
                }
                // Returns null when the database is not found or no controller is registered for
                // it.
                return null;
            }
        }

        protected override ISummaryObject CreateSummaryObject(IDataConnectionSupport connectionSupport, string mainObjectFullName, string mainObjectType, string subObjectFullName, string subObjectType)
        {
            // Yields the connection itself only while its data connection is valid; otherwise
            // there is nothing to show.
            if (connectionSupport.DataConnection.IsValid)
                return connectionSupport;
            return null;
        }
    }
}
