using System.Collections.Generic;
using Devart.DbForge;
using Devart.DbForge.SummaryControllers;
using System.Collections;

namespace Devart.DbForge.SummaryControllers
{
    /// <summary>
    /// Contains the structure and values of the summary properties.
    /// </summary>
    public class SummaryProperties : ISummaryProperties
    {
        #region fields

        /// <summary>
        /// Schema of the property rows. Each entry in values is expected to hold one item per
        /// column, in the same order.
        /// </summary>
        private IList<SummaryPropertyColumn> columns;
        private IList<IList> values;
        #endregion fields
        
        #region .ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="SummaryProperties"/> class.
        /// </summary>
        public SummaryProperties()
        {
            // Both lists start empty and are exposed directly; callers fill them through Columns
            // and Values.
            this.columns = new List<SummaryPropertyColumn>();
            this.values = new List<IList>();
        }
        #endregion .ctor

        #region properties

        /// <summary>
        /// Gets a list of <see cref="SummaryPropertyColumn"/> instances representing the column types of the current SummaryProperties instance&rsquo;s value pairs.
        /// </summary>
        public IList<SummaryPropertyColumn> Columns
        {
            get { return this.columns; }
        }

        /// <summary>
        /// Gets a list of the current SummaryProperties instance&rsquo;s value pairs.
        /// </summary>
        public IList<IList> Values
        {
            get { return this.values; }
        }

        #endregion properties
    }
}
