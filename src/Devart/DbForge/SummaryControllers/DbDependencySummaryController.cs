/*
 * Shows a dependency entry as the object it references. The row's object, image, name and
 * localized type text all come from ReferencedObject, and the text summary is delegated to the
 * view controller for that object. The four columns defined here match the row arrays that
 * GetDataRow builds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

using Devart.Shell;
using Devart.DbForge.DbObjects;
using Devart.DbForge.Resources;

using Devart.DbForge.Utils;

namespace Devart.DbForge.SummaryControllers
{
    public abstract class DbDependencySummaryController : DbViewSummaryController
    {
        public override object[] GetDataRow(ISummaryObject summaryObject)
        {
            // The row stands for the referenced object rather than the dependency, so its first
            // cell holds that object.
            DbObject dbObject = ((DbDependency)summaryObject).ReferencedObject;

            return new ArrayList(new object[] {
                dbObject,
                this.GetImage(dbObject),
                dbObject.Name,
                DbForgeUtils.GetStringResourceByType(dbObject.ObjectType, false)}).ToArray();
        }

        public override IList<SummaryPropertyColumn> GetPropertySchema(ISummaryObject summaryObject)
        {
            return new SummaryPropertyColumn[]
                {
                    new SummaryPropertyColumn("SummaryObject",  typeof(ISummaryObject)),
                    new SummaryPropertyColumn(null, typeof(Image), 16),
                    new SummaryPropertyColumn(GlossaryRes.Name, typeof(string), 200),
                    new SummaryPropertyColumn(GlossaryRes.Type, typeof(string), 100)
               };
        }

        protected override string GetText(ISummaryObject summaryObject, bool forceRefresh, IAsyncOperation asyncOperation, OnStartInternalOperationHandler onStartInternalOperationHandler)
        {
            // For an IDbDependency, the text is computed for its referenced object; any other
            // object passes to the view controller unchanged.
            IDbDependency dbDependency = summaryObject as IDbDependency;
            if (dbDependency != null)
                return base.GetText(dbDependency.ReferencedObject, forceRefresh, asyncOperation, onStartInternalOperationHandler);
            else
                return base.GetText(summaryObject, forceRefresh, asyncOperation, onStartInternalOperationHandler);
        }
    }
}
