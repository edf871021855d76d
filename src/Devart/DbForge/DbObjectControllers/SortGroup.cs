/*
 * Names a type group and says whether its members are dependency-sorted among themselves or kept
 * in input order.
 */
namespace Devart.DbForge.DbObjectControllers
{
    public class SortGroup
    {
        public SortGroup(string name, bool needInternalSort)
        {
            Name = name;
            NeedInternalSort = needInternalSort;
        }

        public string Name { get; private set; }
        public bool NeedInternalSort { get; set; }
    }
}
