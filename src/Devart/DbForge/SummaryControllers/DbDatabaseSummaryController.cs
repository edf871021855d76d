/*
 * Summarizes a database as a list of its object folders, one row per child collection. The rows
 * use DbCollectionSummaryController's schema and row format. Collections that are not yet filled
 * are loaded through a single command on a locked connection, and that connection is released when
 * the loop ends. GetChild maps item-type names to the database's collection properties, and
 * GetConnectionProperties lets the connection controller reach the protected GetProperties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Devart.Shell;
using Devart.DbForge.Data;
using Devart.DbForge.DbObjects;
using Devart.DbForge.Resources;

namespace Devart.DbForge.SummaryControllers
{
    public abstract class DbDatabaseSummaryController : DbObjectSummaryController
    {
        public override ISummaryObject GetChild(ISummaryObject summaryObject, string childName)
        {
            DbDatabase dbDatabase = (DbDatabase)summaryObject;

            // Five item-type names map straight to the database's collections, and any other name
            // falls back to the base lookup.
            switch (childName)
            {
                case "Table":
                    return dbDatabase.Tables;
                case "View":
                    return dbDatabase.Views;
                case "Procedure":
                    return dbDatabase.Procedures;
                case "Function":
                    return dbDatabase.Functions;
                case "Trigger":
                    return dbDatabase.Triggers;
            }
            return base.GetChild(summaryObject, childName);
        }

        public ISummaryProperties GetConnectionProperties(ISummaryObject summaryObject, bool forceRefresh, IAsyncOperation asyncOperation, OnStartInternalOperationHandler onStartInternalOperationHandler)
        {
            return this.GetProperties(summaryObject, forceRefresh, asyncOperation, onStartInternalOperationHandler);
        }

        protected override ISummaryProperties GetProperties(ISummaryObject summaryObject, bool forceRefresh, IAsyncOperation asyncOperation, OnStartInternalOperationHandler onStartInternalOperationHandler)
        {
            DbDatabase dbDatabase = summaryObject as DbDatabase;

            ArrayList childrenList = new ArrayList();
            // forceRefresh applies only to creating this child-collection list; the collections
            // themselves are later loaded without refresh.
            dbDatabase.CreateChildren(childrenList, null, forceRefresh, dbDatabase.ConnectionSupport.SchemaType, asyncOperation);

            return this.GetCollectionProperties(dbDatabase.Name, childrenList, dbDatabase.ConnectionSupport, asyncOperation);
        }

        private ISummaryProperties GetCollectionProperties(string databaseName, IList objectCollections, IDataConnectionSupport connectionSupport, IAsyncOperation asyncOperation)
        {
            ISummaryProperties summaryProperties = new SummaryProperties();

            // A new collection controller supplies only the four-column schema and the row format;
            // its GetProperties is not used here.
            DbCollectionSummaryController collectionController = new DbCollectionSummaryController();
            foreach (SummaryPropertyColumn property in collectionController.GetPropertySchema(null))
            {
                summaryProperties.Columns.Add(property);
            }

            this.FillProperties(summaryProperties, databaseName, objectCollections, collectionController, connectionSupport, asyncOperation);

            return summaryProperties;
        }

        protected virtual void FillProperties(ISummaryProperties properties, string databaseName, IList objectCollections, DbCollectionSummaryController collectionController, IDataConnectionSupport connectionSupport, IAsyncOperation asyncOperation)
        {
            IDbCommandExtension comm = null;
            try
            {
                foreach (DbObjectCollection collection in objectCollections)
                {
                    // Cancellation is checked before each collection, so the rows already added
                    // stay and the remaining collections are skipped.
                    if (asyncOperation != null && asyncOperation.CancelRequested)
                        throw new OperationCanceledException();

                    // Collections that are already filled reuse their items. The first unfilled
                    // one creates the command and locks the connection, so three unfilled
                    // collections share one command and one lock.
                    if (!collection.Filled)
                    {
                        if (comm == null)
                        {
                            comm = connectionSupport.CreateCommand("");
                            comm.Connection = connectionSupport.LockIDbConnection(null);
                        }
                        collection.CreateChildren(null, comm, false, connectionSupport.SchemaType, asyncOperation);
                    }
                    properties.Values.Add(collectionController.GetDataRow(collection));
                }
            }
            finally
            {
                // Releases the lock in finally even after cancellation or failure, and only when a
                // command was created.
                if (comm != null)
                    connectionSupport.UnlockIDbConnection(comm.Connection, false);
            }
        }
    }
}
