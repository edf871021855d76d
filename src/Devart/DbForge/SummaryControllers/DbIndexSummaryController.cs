/*
 * Picks one fixed icon index for unique indexes and another for everything else, including objects
 * that are not DbIndex.
 */
using Devart.Shell;
using Devart.DbForge.DbObjects;
using Devart.DbForge.Resources;

namespace Devart.DbForge.SummaryControllers
{
    public abstract class DbIndexSummaryController : DbObjectSummaryController
    {
        public override int GetIconIndex(ISummaryObject summaryObject)
        {
            DbIndex dbIndex = summaryObject as DbIndex;
            if (dbIndex != null && dbIndex.Unique)
                return 1016;
            
            return 1018;
        }
    }
}
