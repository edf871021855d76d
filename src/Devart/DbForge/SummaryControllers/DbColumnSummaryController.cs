/*
 * Gives a column a text summary built from its detailed column info, and one of two fixed icon
 * indexes depending on whether the column is primary.
 */
using Devart.Shell;
using Devart.DbForge.DbObjects;
using Devart.DbForge.Utils;
using Devart.DbForge.Resources;

namespace Devart.DbForge.SummaryControllers
{
    public abstract class DbColumnSummaryController : DbObjectSummaryController
    {
        protected override string GetText(ISummaryObject summaryObject, bool forceRefresh, IAsyncOperation asyncOperation, OnStartInternalOperationHandler onStartInternalOperationHandler)
        {
            return ((DbColumn)summaryObject).GetDetailedColumnInfo(false);
        }

        public override int GetIconIndex(ISummaryObject summaryObject)
        {
            if (!((DbColumn)summaryObject).IsPrimary)
                return 1042;
            else
                return 3902;
        }

    }
}
