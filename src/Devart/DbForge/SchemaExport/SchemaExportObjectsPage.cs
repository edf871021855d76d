/*
 * Lets the user choose whether to export structure and data, and which schema objects to include,
 * from a tree built from the wizard's StructureHierarchy. LoadStateInternal swaps in a fresh
 * hierarchy, gives it to the tree and subscribes to its refresh events. runningRefreshCount tracks
 * refreshes in flight: it rises in LoadStateInternal and on RefreshStarted, and falls on Refreshed
 * or AsyncError. When the first refresh completes, OnHierarchyRefreshed restores the saved
 * selection or checks every node. SaveState copies the checkboxes and the selection back into the
 * wizard and stops any refresh still running.
 */
#region Using directives

using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Devart.Shell.Wizards;
using DevExpress.XtraEditors;
using Devart.Shell;
using Devart.Shell.Controls;

#endregion

namespace Devart.DbForge.SchemaExport
{
    public class SchemaExportObjectsPage : WizardPage
    {
        #region Fields
        private LabelControl lbChoose;
        private CheckEdit chkStructure;
        private CheckEdit chkData;
        private CheckEdit chkAllObjects;
        protected ObjectSelectHierarchyControl objectSelectControl;
        private Panel pnWarning;
        private PictureBox pbWarning;
        protected LabelControl lbWarning;

        private SchemaExportWizard schemaExportWizard;
        private IDataConnectionHierarchy schemaObjectsHierarchy;
        /// <summary>
        /// True between the tree's Lock and Unlock events. It keeps the all-objects checkbox from
        /// acting on its own programmatic updates and keeps the buttons disabled.
        /// </summary>
        private bool pendingCheckUnCheckAll;
        /// <summary>
        /// Re-entrancy guard for OnHierarchyRefreshed, which can start a new refresh while handling
        /// a Refreshed callback.
        /// </summary>
        private bool hierarchyRefreshing;
        private bool hierarchyRefreshed;
        private bool valueRestored;
        /// <summary>
        /// Limits the non-multi-schema restart in OnHierarchyRefreshed to once per load, so a
        /// completed refresh cannot trigger another restart without end.
        /// </summary>
        private bool maxDepthChanged;
        private EventHandler hierarchyRefreshedEventHandler;
        private EventHandler<NodeEventArgs> refreshStartedEventHandler;
        private EventHandler<HierarchyAsyncErrorEventArgs> asyncErrorEventHandler;
        /// <summary>
        /// Number of refreshes counted as running. CountRefreshEnd decrements it only while
        /// valueRestored is true.
        /// </summary>
        private int runningRefreshCount;

        #endregion Fields

        //-----------------------------------------------------------------------
        #region Constructors
        
        public SchemaExportObjectsPage(IWizard wizard) : base(wizard)
        {
            InitializeComponent();
            InitializeStrings();

            this.schemaExportWizard = (SchemaExportWizard)wizard;
            this.refreshStartedEventHandler = new EventHandler<NodeEventArgs>(OnRefreshStarted);
            this.hierarchyRefreshedEventHandler = new EventHandler(OnHierarchyRefreshed);
            this.asyncErrorEventHandler = new EventHandler<HierarchyAsyncErrorEventArgs>(OnHierarchyAsyncError);

            pbWarning.Image = ServiceManager.Images.GetImage(22);
        }

        #endregion Constructors

        //-----------------------------------------------------------------------
        #region Methods

        #region Public

        protected override void Dispose(bool disposing)
        {
            // Stops any counted refresh first, then detaches the handlers and releases the
            // hierarchy.
            StopRefreshObjects();
            if (this.schemaObjectsHierarchy != null)
            {
                this.schemaObjectsHierarchy.RefreshStarted -= this.refreshStartedEventHandler;
                this.schemaObjectsHierarchy.Refreshed -= this.hierarchyRefreshedEventHandler;
                this.schemaObjectsHierarchy.AsyncError -= this.asyncErrorEventHandler;
                this.schemaObjectsHierarchy.TryDispose();
                this.schemaObjectsHierarchy = null;
            }
            base.Dispose(disposing);
        }

        public override void SaveState()
        {
            base.SaveState();

            this.schemaExportWizard.ExportStructure = this.chkStructure.Checked;
            this.schemaExportWizard.ExportData = this.chkData.Checked;
            // Indeterminate (only some objects selected) counts as not exporting all, so ExportAll
            // is true only for a full selection.
            this.schemaExportWizard.ExportAll = (this.chkAllObjects.CheckState == CheckState.Checked);

            if (this.schemaObjectsHierarchy.IsRefreshing)
            {
                // Clearing valueRestored forces the next LoadStateInternal to rebuild the tree.
                this.valueRestored = false;
                StopRefreshObjects();
                // Late callbacks of the stopped refresh no longer decrement, so the count starts
                // again from zero.
                this.runningRefreshCount = 0;
            }

            if (Wizard.IsPropertySupported("SelectedObjects"))
            {
                Dictionary<string, IList<string>> selectedObjects = new Dictionary<string, IList<string>>();
                foreach (string itemType in this.objectSelectControl.SelectedObjects.Keys)
                {
                    // Each list is copied, so the wizard property does not share list instances
                    // with the tree control.
                    selectedObjects[itemType] =
                        new List<string>(this.objectSelectControl.SelectedObjects[itemType]);
                }

                Wizard.SetProperty("SelectedObjects", selectedObjects);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            lbChoose.Text = (string)Wizard.GetProperty("WizardPropertyChooseContentText");
        }

        protected override void LoadStateInternal(bool reload)
        {
            base.LoadStateInternal(reload);

            // Returning to the page without a reload keeps the existing tree and selection, and
            // only the button state is recomputed.
            if (!reload && this.valueRestored)
            {
                UpdateButtons();
                return;
            }
            this.valueRestored = true;

            this.chkStructure.Checked = this.schemaExportWizard.ExportStructure;
            this.chkData.Checked = this.schemaExportWizard.ExportData;

            this.hierarchyRefreshed = false;
            this.maxDepthChanged = false;
            bool refreshCounted = false;

            try
            {
                if (this.schemaObjectsHierarchy != null)
                {
                    // The previous hierarchy is detached and disposed before the new one is
                    // fetched, so its handlers cannot fire into this load.
                    this.schemaObjectsHierarchy.RefreshStarted -= this.refreshStartedEventHandler;
                    this.schemaObjectsHierarchy.Refreshed -= this.hierarchyRefreshedEventHandler;
                    this.schemaObjectsHierarchy.AsyncError -= this.asyncErrorEventHandler;
                    this.schemaObjectsHierarchy.TryDispose();
                    this.schemaObjectsHierarchy = null;
                }
                this.schemaObjectsHierarchy = (IDataConnectionHierarchy)Wizard.GetProperty("StructureHierarchy");

                // Handlers are attached only after InitializeTree, so the refresh it starts is
                // counted here by hand. refreshCounted lets the catch undo exactly this increment.
                // Example: the count goes from 0 to 1 here, and the later Refreshed brings it back
                // to 0 and re-enables the buttons.
                CountRefreshStart();
                refreshCounted = true;
                this.objectSelectControl.InitializeTree(this.schemaObjectsHierarchy);

                this.schemaObjectsHierarchy.RefreshStarted += this.refreshStartedEventHandler;
                this.schemaObjectsHierarchy.Refreshed += this.hierarchyRefreshedEventHandler;
                this.schemaObjectsHierarchy.AsyncError += this.asyncErrorEventHandler;
            }
            catch (Exception exception)
            {
                // On failure the page is marked for reload next time, the error is reported and
                // its own count increment is undone.
                NextTimeReload();
                ServiceManager.HandleException(this, exception);
                if (refreshCounted)
                    CountRefreshEnd();
            }
        }

        protected virtual void OnHierarchyRefreshed()
        {
            if (this.hierarchyRefreshing)
                return;
            this.hierarchyRefreshing = true;

            try
            {
                if (!this.hierarchyRefreshed)
                {
                    // For non-multi-schema connections, the first completed refresh clears the
                    // tree and the hierarchy and starts a new refresh with a null argument. The
                    // return postpones restoring the selection until that second refresh
                    // completes.
                    if (!this.maxDepthChanged && this.schemaExportWizard.ConnectionSupport.SchemaType == SchemaType.NonMultiSchema)
                    {
                        this.maxDepthChanged = true;

                        this.objectSelectControl.ClearObjects();
                        this.objectSelectControl.SelectFirstNode();
                        this.schemaObjectsHierarchy.ClearHierarchy();
                        this.schemaObjectsHierarchy.StartRefresh(null);
                        return;
                    }

                    // Direct cast, so the wizard must supply this property as IDictionary<string,
                    // IList<string>>. A saved selection takes precedence, and ExportAll is used
                    // only when nothing was saved.
                    IDictionary<string, IList<string>> selectedObjects = (IDictionary<string, IList<string>>)Wizard.GetProperty("SelectedObjects");
                    if (selectedObjects.Count > 0)
                    {
                        this.objectSelectControl.CheckNodes(selectedObjects);
                    }
                    else
                    {
                        if (this.schemaExportWizard.ExportAll)
                            this.objectSelectControl.CheckAllNodes();
                    }
                    this.hierarchyRefreshed = true;
                }
            }
            finally
            {
                this.hierarchyRefreshing = false;
            }

            // Placed after the finally so that the button state is recomputed only after the guard
            // is cleared, because updateButtonsDisabled reads hierarchyRefreshing.
            UpdateButtons();
        }

        #endregion

        #region Protected

        protected override void UpdateButtons()
        {
            this.schemaExportWizard.SetButtonsState(WizardButtons.All, !this.updateButtonsDisabled());
        }

        protected void ShowWarning(bool show)
        {
            // Returning early keeps the size shifts from being applied twice for the same state.
            if (pnWarning.Visible == show)
                return;

            // Example: showing the warning in a non-Russian locale (height 22, margin 8) shrinks
            // the tree by 30, moves the checkbox up by 30 and places the panel 8 below it. In
            // Russian the height is 30, so the shift is 38. Hiding negates both values, which
            // reverses the shift.
            int margin = 8;
            int height = 22;
            if (string.Compare(ServiceManager.Shell.LocaleInfo.TwoLetterISOLanguageName, "ru",
                StringComparison.InvariantCultureIgnoreCase) == 0)
                height = 30;

            if (!show)
            {
                height *= -1;
                margin *= -1;
            }

            objectSelectControl.Height = objectSelectControl.Height - height - margin;
            chkAllObjects.Top = chkAllObjects.Top - height - margin;
            pnWarning.Top = chkAllObjects.Bottom + margin;
            pnWarning.Height = height;
            pnWarning.Visible = show;
        }

        #endregion

        #region Private

        private void CountRefreshStart()
        {
            // Button state is recomputed only on the change from idle to busy.
            if (this.runningRefreshCount == 0)
            {
                UpdateButtons();
            }
            ++this.runningRefreshCount;
        }

        private void StopRefreshObjects()
        {
            // The tree is asked to stop only when a refresh is counted as running.
            if (this.runningRefreshCount != 0)
                objectSelectControl.StopRefresh(false);
        }

        private void CountRefreshEnd()
        {
            // Decrements are ignored from SaveState until LoadStateInternal sets valueRestored
            // again.
            if (this.valueRestored)
            {
                --this.runningRefreshCount;
                if (this.runningRefreshCount == 0)
                {
                    UpdateButtons();
                }
            }
        }

        private bool updateButtonsDisabled()
        {
            // Reads the hierarchy's own IsRefreshing rather than runningRefreshCount.
            return this.pendingCheckUnCheckAll || this.hierarchyRefreshing || this.schemaObjectsHierarchy.IsRefreshing;
        }

        #region Member Initialization
        
        private void InitializeComponent()
        {
            this.chkAllObjects = new DevExpress.XtraEditors.CheckEdit();
            this.lbChoose = new DevExpress.XtraEditors.LabelControl();
            this.chkStructure = new DevExpress.XtraEditors.CheckEdit();
            this.chkData = new DevExpress.XtraEditors.CheckEdit();
            this.objectSelectControl = new ObjectSelectHierarchyControl();
            this.pnWarning = new System.Windows.Forms.Panel();
            this.pbWarning = new System.Windows.Forms.PictureBox();
            this.lbWarning = new DevExpress.XtraEditors.LabelControl();
            this.pnWarning.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbWarning)).BeginInit();
            this.SuspendLayout();
            // 
            // chkAllObjects
            // 
            this.chkAllObjects.Anchor = (((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left))));
            this.chkAllObjects.Location = new System.Drawing.Point(20, 238);
            this.chkAllObjects.Name = "chkAllObjects";
            this.chkAllObjects.Properties.AutoWidth = true;
            this.chkAllObjects.TabIndex = 4;
            this.chkAllObjects.Text = "&Include all objects";
            this.chkAllObjects.CheckedChanged += new System.EventHandler(this.chkAllObjects_CheckedChanged);
            // 
            // lbChoose
            // 
            this.lbChoose.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.lbChoose.Location = new System.Drawing.Point(20, 16);
            this.lbChoose.Name = "lbChoose";
            this.lbChoose.TabIndex = 0;
            // 
            // chkStructure
            // 
            this.chkStructure.Location = new System.Drawing.Point(50, 40);
            this.chkStructure.Name = "chkStructure";
            this.chkStructure.Properties.AutoWidth = true;
            this.chkStructure.TabIndex = 1;
            this.chkStructure.Text = "S&tructure";
            // 
            // chkData
            // 
            this.chkData.Location = new System.Drawing.Point(50, 65);
            this.chkData.Name = "chkData";
            this.chkData.Properties.AutoWidth = true;
            this.chkData.TabIndex = 2;
            this.chkData.Text = "&Data";
            // 
            // objectSelectControl
            // 
            this.objectSelectControl.Anchor = (((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right))));
            this.objectSelectControl.Location = new System.Drawing.Point(20, 100);
            this.objectSelectControl.Name = "objectSelectControl";
            this.objectSelectControl.Size = new System.Drawing.Size(450, 130);
            this.objectSelectControl.TabIndex = 3;
            this.objectSelectControl.Lock += new System.EventHandler(this.objectSelectControl_Lock);
            this.objectSelectControl.Unlock += new System.EventHandler(this.objectSelectControl_Unlock);
            this.objectSelectControl.SelectedObjectsChanged += new System.EventHandler(this.objectSelectControl_SelectedObjectsChanged);
            // 
            // pnWarning
            // 
            this.pnWarning.Anchor = (((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnWarning.Controls.Add(this.lbWarning);
            this.pnWarning.Controls.Add(this.pbWarning);
            this.pnWarning.Location = new System.Drawing.Point(20, 238);
            this.pnWarning.Margin = new System.Windows.Forms.Padding(3, 3, 12, 3);
            this.pnWarning.Name = "pnWarning";
            this.pnWarning.Size = new System.Drawing.Size(450, 22);
            this.pnWarning.BackColor = System.Drawing.SystemColors.Info;
            this.pnWarning.TabIndex = 5;
            this.pnWarning.Visible = false;
            // 
            // pbWarning
            // 
            this.pbWarning.Location = new System.Drawing.Point(3, 3);
            this.pbWarning.Name = "pbWarning";
            this.pbWarning.Size = new System.Drawing.Size(16, 16);
            this.pbWarning.TabIndex = 0;
            this.pbWarning.TabStop = false;
            // 
            // lbWarning
            // 
            this.lbWarning.Anchor = (((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbWarning.Appearance.Options.UseTextOptions = true;
            this.lbWarning.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.lbWarning.AutoSize = true;
            this.lbWarning.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Default;
            this.lbWarning.Location = new System.Drawing.Point(25, 2);
            this.lbWarning.Name = "lbWarning";
            this.lbWarning.Size = new System.Drawing.Size(391, 17);
            this.lbWarning.TabIndex = 1;
            // 
            // SchemaExportObjectsPage
            // 
            this.Name = "SchemaExportObjectsPage";
            this.Controls.Add(this.pnWarning);
            this.Controls.Add(this.chkAllObjects);
            this.Controls.Add(this.chkStructure);
            this.Controls.Add(this.chkData);
            this.Controls.Add(this.lbChoose);
            this.Controls.Add(this.objectSelectControl);
            this.Size = new System.Drawing.Size(488, 344);
            this.pnWarning.ResumeLayout(false);
            this.pnWarning.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbWarning)).EndInit();
            this.ResumeLayout();
        }

        private void InitializeStrings()
        {
            // Resource strings replace the texts set in InitializeComponent.
            this.chkStructure.Text = ProviderRes.SchemaExportObjectsPage_chkStructure_Text;
            this.chkData.Text = ProviderRes.SchemaExportObjectsPage_chkData_Text;
            this.chkAllObjects.Text = ProviderRes.SchemaExportObjectsPage_chkAllObjects_Text;
        }

        #endregion

        #region Event Handling

        private void objectSelectControl_Lock(object sender, EventArgs e)
        {
            this.pendingCheckUnCheckAll = true;
        }

        private void objectSelectControl_Unlock(object sender, EventArgs e)
        {
            try
            {
                // Maps the tree's selection onto the checkbox's three states: all selected gives
                // Checked, some gives Indeterminate and none gives Unchecked.
                // pendingCheckUnCheckAll is still true here, so chkAllObjects_CheckedChanged
                // ignores these assignments.
                if (this.objectSelectControl.AllObjectsSelected)
                    this.chkAllObjects.CheckState = CheckState.Checked;
                else
                    if (this.objectSelectControl.HasSelectedObjects)
                        this.chkAllObjects.CheckState = CheckState.Indeterminate;
                    else
                        this.chkAllObjects.CheckState = CheckState.Unchecked;
            }
            finally
            {
                this.pendingCheckUnCheckAll = false;
            }
            UpdateButtons();
        }

        private void OnRefreshStarted(object sender, NodeEventArgs e)
        {
            CountRefreshStart();
        }

        private void OnHierarchyRefreshed(object sender, EventArgs e)
        {
            this.OnHierarchyRefreshed();
            // The selection is restored before the count drops, so the buttons re-enabled at zero
            // reflect the restored selection.
            CountRefreshEnd();
        }

        private void OnHierarchyAsyncError(object sender, AsyncExceptionEventArgs e)
        {
            // A failed refresh ends its count just as a completed one does, so the buttons do not
            // stay disabled.
            CountRefreshEnd();
        }

        private void objectSelectControl_SelectedObjectsChanged(object sender, EventArgs e)
        {
            // While refreshes are running, button updates are left to CountRefreshEnd.
            if (this.runningRefreshCount == 0)
                UpdateButtons();
        }

        private void chkAllObjects_CheckedChanged(object sender, EventArgs e)
        {
            // Ignores changes made while loading or made by objectSelectControl_Unlock.
            if (IsLoading || this.pendingCheckUnCheckAll)
                return;

            if (this.chkAllObjects.Checked)
                this.objectSelectControl.CheckAllNodes();
            else
                this.objectSelectControl.UncheckAllNodes();
            UpdateButtons();
        }

        #endregion

        #endregion

        #endregion Methods
    }
}
