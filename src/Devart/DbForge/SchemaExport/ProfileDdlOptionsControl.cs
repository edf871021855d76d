/*
 * Lets the user edit several DDL option groups as profiles, committing or discarding all of them
 * together. LoadToControls opens an edit session for each name in optionGroupNames, fills the
 * picker with the groups that opened, and shows the selected one in the options editor. Picking
 * another profile reloads the editor. ApplyChanges and DiscardChanges close every opened session,
 * so LoadToControls must run before either of them.
 */
using System;
using System.Collections.Generic;
using DevExpress.XtraEditors;
using Devart.Shell;
using System.Windows.Forms;

namespace Devart.DbForge.SchemaExport
{
	public class ProfileDdlOptionsControl : Shell.Controls.BaseOptionsControl
	{
		private System.ComponentModel.IContainer components;
		private DevExpress.XtraEditors.ComboBoxEdit cbOptionsProfile;
		private Devart.Shell.Controls.OptionsEditControl ddlOptionsControl;
		/// <summary>
		/// The parameterless constructor leaves this null, so it must be set before LoadToControls
		/// runs.
		/// </summary>
		protected string[] optionGroupNames;
		/// <summary>
		/// Holds the names of the groups whose edit session started, in picker order. ApplyChanges
		/// and DiscardChanges close exactly these sessions.
		/// </summary>
		private List<string> optionGroups;

		#region constructors

		public ProfileDdlOptionsControl(string[] optionGroupNames)
			: this()
		{
			this.optionGroupNames = optionGroupNames;
		}

		public ProfileDdlOptionsControl()
		{
			InitializeComponent();
		}

		#endregion

		public override string HelpKeyword { get { return Utils.DbHelpKeywords.OptionsGenerateDdlObjects; } }

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region BaseOptionsControl methods

		/// <summary>
		/// Starts an edit session for each named group and lists only the groups that could be
		/// opened. The same list is later used to commit or cancel those sessions.
		/// </summary>
		public override void LoadToControls()
		{
			base.LoadToControls();

			IOptionService optionService = ServiceManager.Options;
			optionGroups = new List<string>();

			for (int i = 0; i < optionGroupNames.Length; i++)
			{
				IOptionGroup group = optionService.StartEditGroup(optionGroupNames[i]);
				if (group != null)
				{
					optionGroups.Add(optionGroupNames[i]);
					cbOptionsProfile.Properties.Items.Add(group);
				}
			}

			// Selects the second profile when at least two groups could be opened.
			cbOptionsProfile.SelectedIndex = Math.Min(1, cbOptionsProfile.Properties.Items.Count - 1);
			// The profile picker is shown only when there is more than one profile to choose from.
			cbOptionsProfile.Visible = cbOptionsProfile.Properties.Items.Count > 1;

			// When no group opened, the index is Math.Min(1, -1) = -1, so SelectedItem is null and
			// null is passed to the editor.
			IOptionGroup selectedGroup = (IOptionGroup)cbOptionsProfile.SelectedItem;
			ddlOptionsControl.LoadOptionsGroup(selectedGroup, null);
		}

		public override void ApplyChanges()
		{
			IOptionService optionService = ServiceManager.Options;

			// Commits every group that was opened for editing, not only the one currently shown.
			for (int i = 0; i < optionGroups.Count; i++)
			{
				optionService.FinishEditGroup(optionGroups[i], true);
			}

			ClearDdlOptionsData();
		}

		public override void DiscardChanges()
		{
			base.DiscardChanges();

			IOptionService optionService = ServiceManager.Options;

			for (int i = 0; i < optionGroups.Count; i++)
			{
				// Passing false closes each session without keeping its edits.
				optionService.FinishEditGroup(optionGroups[i], false);
			}

			ClearDdlOptionsData();
		}

		#endregion

		/// <summary>
		/// Clears the list and the picker so the next load does not add duplicate profiles.
		/// </summary>
		private void ClearDdlOptionsData()
		{
			optionGroups.Clear();
			cbOptionsProfile.Properties.Items.Clear();
		}

		private void InitializeComponent() {
			this.cbOptionsProfile = new DevExpress.XtraEditors.ComboBoxEdit();
			this.ddlOptionsControl = new Devart.Shell.Controls.OptionsEditControl();
			((System.ComponentModel.ISupportInitialize)(this.cbOptionsProfile)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbOptionsProfile.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// cbOptionsProfile
			// 
			this.cbOptionsProfile.Location = new System.Drawing.Point(0, 0);
			this.cbOptionsProfile.Margin = new System.Windows.Forms.Padding(0);
			this.cbOptionsProfile.Name = "cbOptionsProfile";
			this.cbOptionsProfile.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.cbOptionsProfile.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this.cbOptionsProfile.Size = new System.Drawing.Size(175, 20);
			this.cbOptionsProfile.TabIndex = 1;
			this.cbOptionsProfile.SelectedIndexChanged += new System.EventHandler(this.cbOptionsProfile_SelectedIndexChanged);
			// 
			// ddlOptionsControl
			// 
			this.ddlOptionsControl.DescriptionHeight = 78;
			this.ddlOptionsControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ddlOptionsControl.EnableDefaultButtons = false;
			this.ddlOptionsControl.HideSingleCategory = false;
			this.ddlOptionsControl.Location = new System.Drawing.Point(0, 0);
			this.ddlOptionsControl.Margin = new System.Windows.Forms.Padding(0);
			this.ddlOptionsControl.Padding = new System.Windows.Forms.Padding(0);
			this.ddlOptionsControl.Name = "ddlOptionsControl";
			this.ddlOptionsControl.OptionsId = null;
			this.ddlOptionsControl.ShowDefaultButtons = false;
			this.ddlOptionsControl.ShowDescription = true;
			this.ddlOptionsControl.Size = new System.Drawing.Size(552, 405);
			this.ddlOptionsControl.TabIndex = 2;
			this.ddlOptionsControl.VisibleButtons = Devart.Shell.Controls.OptionsEditControl.DefaultButtons.None;
			// 
			// ProfileDdlOptionsControl
			// 
			this.Controls.Add(this.cbOptionsProfile);
			this.Controls.Add(this.ddlOptionsControl);
			this.Name = "ProfileDdlOptionsControl";
			this.Size = new System.Drawing.Size(560, 405);
			((System.ComponentModel.ISupportInitialize)(this.cbOptionsProfile.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbOptionsProfile)).EndInit();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Only the editor's shown group changes here; the other groups' sessions stay open with
		/// their edits until apply or discard.
		/// </summary>
		private void cbOptionsProfile_SelectedIndexChanged(object sender, EventArgs e)
		{
			IOptionGroup group = (IOptionGroup)cbOptionsProfile.SelectedItem;
			this.ddlOptionsControl.LoadOptionsGroup(group, null);
		}
	}
}
