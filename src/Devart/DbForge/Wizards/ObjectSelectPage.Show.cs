using Devart.Shell;

namespace Devart.DbForge.Wizards
{
	/// <summary>
	/// The show-all half of the page: the check box follows the wizard's SchemaType, and the tree is bound
	/// through the check box handler.
	/// </summary>
	public partial class ObjectSelectPage
	{
		/// <summary>
		/// Whether the selection is fixed: the show-all check box then stays disabled.
		/// </summary>
		public bool ReadOnly
		{
			get { return readOnly; }
			set
			{
				readOnly = value;
				chkShowAll.Enabled = bShowAllAllowed && !readOnly && lockCounter == 0;
			}
		}

		/// <summary>
		/// Checks show-all when the wizard's SchemaType is wider than one database, without raising the
		/// check box event, then binds the tree as an internal (null EventArgs) toggle.
		/// </summary>
		void CheckShowAll()
		{
			bool showAll = bShowAllAllowed && Wizard.IsPropertySupported("SchemaType") &&
				(SchemaType)Wizard.GetProperty("SchemaType") != SchemaType.Database;
			if (CheckedChanged_Delegate != null)
				chkShowAll.CheckedChanged -= CheckedChanged_Delegate;
			chkShowAll.Checked = showAll;
			if (CheckedChanged_Delegate != null)
				chkShowAll.CheckedChanged += CheckedChanged_Delegate;
			chkShowAll_CheckedChanged(chkShowAll, null);
		}
	}
}
