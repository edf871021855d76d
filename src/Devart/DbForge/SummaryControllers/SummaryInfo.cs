using System;
using System.Data;

namespace Devart.DbForge.SummaryControllers
{
    /// <summary>
    /// Contains summary information of the specified summary type.
    /// </summary>
    public class SummaryInfo : ISummaryInfo, IDisposable
    {
        #region fields

        private SummaryTypes summaryType;
        private System.Data.DataTable data;
        private string databaseName;
        private ISummaryProperties properties;
        private string text;
        #endregion fields

        #region .ctor

        /// <summary>
        ///  Initializes a new instance of the <see cref="SummaryInfo"/> class.
        /// </summary>
        /// <param name="summaryType">Specifies the type of the returned summary information.</param>
        public SummaryInfo(SummaryTypes summaryType)
        {
            this.summaryType = summaryType;
        }
        #endregion .ctor

        #region properties

        /// <summary>
        /// Gets the name of the database.
        /// </summary>
        public string DatabaseName
        {
            get { return this.databaseName; }
            internal set { this.databaseName = value; }
        }

        /// <summary>
        /// Gets the current SummaryInfo instance&rsquo;s type.
        /// </summary>
        public SummaryTypes SummaryType
        {
            get { return this.summaryType; }
        }

        /// <summary>
        /// Gets/sets the <see cref="ISummaryProperties"/> instance containing the full property list and the values of the properties of the current SummaryInfo instance.
        /// </summary>
        public ISummaryProperties Properties
        {
            get { return this.properties; }
            set { this.properties = value; }
        }

        /// <summary>
        /// Gets/sets the System.Data.DataTable instance containing the SummaryInfo's data.
        /// </summary>
        public System.Data.DataTable Data
        {
            get { return this.data; }
            // Swapping tables releases this instance's reference on the old table and adds one to
            // the new table. Setting the same table again does nothing, so references stay
            // balanced.
            set
            {
                if (this.data != value)
                {
                    if (this.data != null)
                    {
                        DbForgeUtils.ReleaseDataTable(this.data, this);
                    }
                    this.data = value;
                    if (this.data != null)
                    {
                        DbForgeUtils.AddReferenceToDataTable(this.data, this);
                    }
                }
            }
        }

        /// <summary>
        /// Gets/sets the text of the SummaryInfo instance.
        /// </summary>
        public string Text
        {
            get { return this.text; }
            set { this.text = value; }
        }
        #endregion properties

        #region IDisposable Members

        /// <summary>
        ///  Releases the resources used by the current SummaryInfo instance.
        /// </summary>
        public void Dispose()
        {
            // Releases the data-table reference but keeps the field set, so a later Data
            // assignment or a second Dispose would release it again.
            if (this.data != null)
            {
                DbForgeUtils.ReleaseDataTable(this.data, this);
            }
        }
        #endregion IDisposable Members
    }
}
