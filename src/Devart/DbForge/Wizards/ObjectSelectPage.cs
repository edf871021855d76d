/*
 * Lets the user pick database objects in a wizard from a tree bound to a connection hierarchy that
 * the wizard supplies, and hands the picks back as a list of IDbObject. Each reload swaps in a new
 * hierarchy and locks the page until its asynchronous refresh ends. A nesting counter keeps Back
 * and the show-all check box disabled while any refresh or tree lock is active. Toggling show-all
 * changes the hierarchy's schema type, clears the tree and restarts the refresh, and the refreshed
 * handler then restores the earlier node selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Devart.DbForge;
using Devart.Shell;
using System.ComponentModel;
using Devart.DbForge.Data.Interfaces;
using Devart.Shell.Wizards;
namespace Devart.DbForge.Wizards
{
	public partial class ObjectSelectPage : WizardPage
	{
		#region Declarations
		protected ObjectSelectControl ocSelect;
		IDataConnectionHierarchy oHierarchy;
		/// <summary>
		/// Set between the tree control's Lock and Unlock events, and counts toward IsLoading.
		/// </summary>
		bool bLock;
		object oInitialTreeNode;
		/// <summary>
		/// Set when a show-all toggle restarts the refresh, so that the next OnHierarchyRefreshed
		/// restores the stored selection.
		/// </summary>
		bool bReRefreshHierarchy;
		/// <summary>
		/// Guards OnHierarchyRefreshed against re-entry, and counts toward IsLoading.
		/// </summary>
		bool bRefreshingHierarchy;
		bool bShowAllAllowed;
		/// <summary>
		/// True from LoadStateInternal until SaveState; while it is false, UnlockControl leaves
		/// lockCounter unchanged.
		/// </summary>
		bool bCheckControl;
		protected bool hierarchyRefreshed;
		protected bool modified;
		bool readOnly;
		/// <summary>
		/// True until the first show-all toggle after a reload, which builds the tree instead of
		/// clearing and refreshing it.
		/// </summary>
		bool isInitialHierarchy;
		DevExpress.XtraEditors.CheckEdit chkShowAll;
		EventHandler Refreshed_Delegate;
		EventHandler<NodeEventArgs> RefreshStarted_Delegate;
		EventHandler<HierarchyAsyncErrorEventArgs> AsyncError_Delegate;
		EventHandler CheckedChanged_Delegate;
		/// <summary>
		/// Nesting depth of LockControl calls: controls are disabled on the step from 0 to 1 and
		/// re-enabled when UnlockControl brings it back to 0.
		/// </summary>
		int lockCounter;
		/// <summary>
		/// Holds StoreTree's result from a user toggle, or the connection's database after the
		/// first refresh; RestoreNodeSelection receives it when show-all is checked.
		/// </summary>
		string lastShowAllDatabaseName = string.Empty;
		System.ComponentModel.Container components = null;
		#endregion Declarations

		#region Ctor
		public ObjectSelectPage(IWizard wizard)
			: base(wizard)
		{
			InitializeComponent();
			InitializeControl();
			if (wizard != null)
			{
				// The handlers are created once here and attached to each hierarchy that
				// LoadStateInternal obtains.
				RefreshStarted_Delegate = new EventHandler<NodeEventArgs>(OnHierarchyRefreshStarted);
				Refreshed_Delegate = new EventHandler(OnHierarchyRefreshed);
				AsyncError_Delegate = new EventHandler<HierarchyAsyncErrorEventArgs>(OnHierarchyRefreshError);
				if (Wizard.IsPropertySupported("AllowShowAll") && (bool)Wizard.GetProperty("AllowShowAll"))
				{
					bShowAllAllowed = true;
					// The handler is kept in a field so that chkShowAll_CheckedChanged can detach
					// and reattach it while undoing a toggle.
					CheckedChanged_Delegate = new EventHandler(chkShowAll_CheckedChanged);
					this.chkShowAll.CheckedChanged += CheckedChanged_Delegate;
					if (Wizard.IsPropertySupported("WizardPropertyShowAllText"))
						this.chkShowAll.Text = (string)Wizard.GetProperty("WizardPropertyShowAllText");
				}
				else
				{
					// Without show-all the box is hidden and the tree grows to 252, so its bottom
					// (8 + 252 = 260) meets the hidden box's bottom (244 + 16).
					ocSelect.UseFullName = false;
					this.chkShowAll.Visible = this.chkShowAll.Enabled = false;
					this.SuspendLayout();
					this.ocSelect.Height = 252;
					this.ResumeLayout(false);
				}

			}
		}

		void OnHierarchyRefreshStarted(object sender, NodeEventArgs e)
		{
			LockControl();
		}
		#endregion

		#region Methods
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.ocSelect.Lock -= ocSelect_Lock;
				this.ocSelect.Unlock -= ocSelect_Unlock;
			}

			// A tree refresh still running under a lock is stopped before the hierarchy is
			// detached and disposed.
			StopLockControlRefresh();
			
			if (oHierarchy != null)
				UnregisterHierarchy();

			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		void OnHierarchyRefreshed(object sender, EventArgs e)
		{
			OnHierarchyRefreshed();
			UnlockControl();
		}

		void OnHierarchyRefreshError(object sender, HierarchyAsyncErrorEventArgs e)
		{
			UnlockControl();
		}

		void ocSelect_Lock(object sender, EventArgs e)
		{
			bLock = true;
			LockControl();
			UpdateButtons();
		}

		void ocSelect_Unlock(object sender, EventArgs e)
		{
			bLock = false;
			UnlockControl();
			UpdateButtons();
		}

		void ocSelect_SelectedObjectsChanged(object sender, EventArgs e)
		{
			// A selection change counts as a modification when it empties the selection or leaves
			// the page able to continue.
			if (ocSelect.SelectedObjectsCount == 0 || CanContinue)
				modified = true;

			// The wizard is told only outside base loading and after the first refresh has
			// finished.
			if (!base.IsLoading && hierarchyRefreshed)
				((Wizard)Wizard).SetModified();

			// While locked, button updates are left to UnlockControl.
			if (lockCounter == 0)
				UpdateButtons();
		}
		#endregion

		internal IDataConnectionHierarchy GetHierarchy() { return oHierarchy; }

		#region Properties

		public Hashtable SelectedObjects
		{
			get
			{
				return ocSelect.SelectedObjects;
			}
		}

		public bool HasSelectedObjects
		{
			get
			{
				return ocSelect.SelectedObjectsCount > 0;
			}
		}

		new bool IsLoading
		{
			get
			{
				// Reads oHierarchy without a null check, so a hierarchy must be loaded before this
				// is used.
				return bLock || bRefreshingHierarchy || oHierarchy.IsRefreshing;
			}
		}

		SchemaType SchemaType
		{
			get
			{
				// With show-all unchecked the result is always Database; when checked it is Server
				// if the wizard's type is Server, otherwise Complete (e.g. Database gives
				// Complete).
				SchemaType schemaType = (SchemaType)Wizard.GetProperty("SchemaType");
				if (!chkShowAll.Checked)
					return SchemaType.Database;
				if (schemaType == SchemaType.Server)
					return SchemaType.Server;
				return SchemaType.Complete;
			}
		}


		public bool Modified
		{
			get
			{
				return modified;
			}
		}
		#endregion Properties

		public override void SaveState()
		{
			base.SaveState();
			// Cleared before the refresh is stopped, so unlock callbacks from now on leave
			// lockCounter untouched.
			bCheckControl = false;

			StopLockControlRefresh();
			
			if (Wizard.IsPropertySupported("SchemaType"))
				Wizard.SetProperty("SchemaType", SchemaType);

			if (Wizard.IsPropertySupported("SelectedObjects"))
			{
				List<IDbObject>	objectsList = new List<IDbObject>();
				// SelectedObjects maps each category to a SortedList of INode, and the node
				// objects of every category are flattened into one list.
				foreach (DictionaryEntry category in this.SelectedObjects)
				{
					SortedList nodes = (SortedList)category.Value;
					foreach(DictionaryEntry entry in nodes)
					{
						objectsList.Add((IDbObject)((INode)entry.Value).NodeObject);
					}
				}
				Wizard.SetProperty ("SelectedObjects", objectsList );
			}
		}

		protected override void LoadStateInternal(bool reload)
		{
			base.LoadStateInternal(reload);

			modified = false;
			bCheckControl = true;
			if (reload)
			{
				// A wizard initial object is taken only when none is pending; OnHierarchyRefreshed
				// checks it and then clears it.
				if (oInitialTreeNode == null && Wizard.IsPropertySupported("InitialObject"))
					oInitialTreeNode = Wizard.GetProperty("InitialObject");
				hierarchyRefreshed = false;
				bool locked = false;
				try
				{
					if (oHierarchy != null)
						UnregisterHierarchy();

					oHierarchy = (IDataConnectionHierarchy)GetNewHierarchy();
					isInitialHierarchy = true;
					LockControl();
					// The Refreshed or AsyncError handler releases this lock; locked tells the
					// catch whether it must release the lock itself.
					locked = true;
					CheckShowAll();

					oHierarchy.RefreshStarted += RefreshStarted_Delegate;
					oHierarchy.Refreshed += Refreshed_Delegate;
					oHierarchy.AsyncError += AsyncError_Delegate;
				}
				catch (Exception e)
				{
					// On failure the page is flagged to reload next time and the lock, if taken above,
					// is released.
					NextTimeReload();
					ServiceManager.HandleException(this, e);
					if (locked)
						UnlockControl();
				}
			}
			else
				UpdateButtons();
		}

		protected virtual object GetNewHierarchy()
		{
			return Wizard.GetProperty("StructureHierarchy");
		}

		protected override void UpdateButtons()
		{
			base.UpdateButtons();
			Wizard.SetButtonsState(WizardButtons.Cancel, !IsLoading);
			Wizard.SetButtonsState(WizardButtons.Continue, CanContinue);
		}

		protected override bool CanContinue
		{
			get
			{
				return !IsLoading && HasSelectedObjects;
			}
		}

		protected virtual void OnHierarchyRefreshed()
		{
			// Calls arriving while the restore below runs are ignored.
			if (bRefreshingHierarchy)
				return;
			bRefreshingHierarchy = true;
			try
			{
				if (!hierarchyRefreshed)
				{
					// On the first refresh after a reload, a pending initial object is checked;
					// otherwise, after a show-all toggle, the selection for the connection's
					// database is restored.
					if (oInitialTreeNode != null)
					{
						this.ocSelect.BeginUpdate();
						try
						{
							this.ocSelect.CheckNode(oInitialTreeNode);
						}
						finally
						{
							// If the page was disposed while the node was being checked, the
							// refresh is abandoned and the update isn't ended on the disposed
							// control.
							if (this.IsDisposed)
								throw new OperationCanceledException();
							this.ocSelect.EndUpdate();
						}
						oInitialTreeNode = null;
						if (Wizard.IsPropertySupported("InitialObject"))
							Wizard.SetProperty("InitialObject", null);
					}
					else if (bShowAllAllowed && bReRefreshHierarchy)
					{
						bReRefreshHierarchy = false;
						this.ocSelect.RestoreNodeSelection(oHierarchy.ConnectionSupport.Database, false);
					}
					lastShowAllDatabaseName = oHierarchy.ConnectionSupport.Database;
					hierarchyRefreshed = true;
				}
				else
				{
					// Later refreshes restore the stored selection, keyed by
					// lastShowAllDatabaseName only when show-all is checked.
					if (bReRefreshHierarchy)
					{
						bReRefreshHierarchy = false;
						this.ocSelect.RestoreNodeSelection(chkShowAll.Checked ? lastShowAllDatabaseName : string.Empty, false);
					}
					lastShowAllDatabaseName = string.Empty;
				}
			}
			finally
			{
				bRefreshingHierarchy = false;
			}
			UpdateButtons();
		}

		void LockControl()
		{
			// Only the outermost lock disables Back and the show-all box.
			if (lockCounter == 0)
			{
				if (bShowAllAllowed)
					this.chkShowAll.Enabled = false;
				base.Wizard.SetButtonsState(WizardButtons.Back, false);
			}
			lockCounter++;
		}

		void StopLockControlRefresh()
		{
			// The tree refresh is stopped only while the page holds a lock.
			if (lockCounter != 0)
				ocSelect.StopRefresh(false);
		}

		void UnlockControl()
		{
			if (bCheckControl)
			{
				// Assumes a matching LockControl call; at zero, the show-all box is re-enabled
				// unless the page is read-only.
				lockCounter--;
				if (lockCounter == 0)
				{
					if (bShowAllAllowed)
						this.chkShowAll.Enabled = !readOnly;
					UpdateButtons();
				}
			}
		}

		void UnregisterHierarchy()
		{
			oHierarchy.RefreshStarted -= RefreshStarted_Delegate;
			oHierarchy.Refreshed -= Refreshed_Delegate;
			oHierarchy.AsyncError -= AsyncError_Delegate;
			
			// After this, a reload asks GetNewHierarchy for a new hierarchy.
			oHierarchy.TryDispose();
			oHierarchy = null;
		}
						
		private void InitializeComponent()
		{
			ocSelect = new Devart.DbForge.ObjectSelectControl();
			this.chkShowAll = new DevExpress.XtraEditors.CheckEdit();
			this.SuspendLayout();
			// 
			// ocSelect
			// 
			this.ocSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.ocSelect.Location = new System.Drawing.Point(8, 8);
			this.ocSelect.Name = "ocSelect";
			this.ocSelect.ShowHeader = false;
			this.ocSelect.Size = new System.Drawing.Size(479, 228);
			this.ocSelect.TabIndex = 0;
			this.ocSelect.UseFullName = true;
			this.ocSelect.Lock += new System.EventHandler(this.ocSelect_Lock);
			this.ocSelect.Unlock += new System.EventHandler(this.ocSelect_Unlock);
			this.ocSelect.SelectedObjectsChanged += new System.EventHandler(this.ocSelect_SelectedObjectsChanged);
			// 
			// chkShowAll
			// 
			this.chkShowAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.chkShowAll.Location = new System.Drawing.Point(8, 244);
			this.chkShowAll.Name = "chkShowAll";
			this.chkShowAll.Size = new System.Drawing.Size(206, 16);
			this.chkShowAll.TabIndex = 1;
			this.chkShowAll.Text = "Show &all objects";
			// 
			// ObjectSelectPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.ocSelect,
            this.chkShowAll});
			this.Name = "ObjectSelectPage";
			this.Size = new System.Drawing.Size(495, 268);
			this.ResumeLayout(false);
		}
		void InitializeControl()
		{
			this.chkShowAll.Text = ProviderRes.ObjectSelectPage_chkShowAll_Text;
		}

		void chkShowAll_CheckedChanged(object sender, EventArgs e)
		{
			// A real event stores the tree and keeps the result for a later restore; a call with
			// null arguments stores it and discards the result.
			if ((e != null))
				lastShowAllDatabaseName = ocSelect.StoreTree();
			else
				ocSelect.StoreTree();
			// A toggle made during a refresh is undone, with the handler detached so that the
			// revert doesn't run this method again.
			if (oHierarchy.IsRefreshing)
			{
				chkShowAll.CheckedChanged -= CheckedChanged_Delegate;
				chkShowAll.Checked = !chkShowAll.Checked;
				chkShowAll.CheckedChanged += CheckedChanged_Delegate;
			}
			else
			{
				ServiceManager.Wait.Start();
				try
				{
					oHierarchy.SchemaType = SchemaType;
					// The first toggle after a reload builds the tree from the hierarchy; later
					// toggles clear everything and restart the refresh, with bReRefreshHierarchy
					// set so the selection is restored afterwards.
					if (isInitialHierarchy)
					{
						ocSelect.InitializeTree(oHierarchy);
						isInitialHierarchy = false;
					}
					else
					{
						ocSelect.ClearObjects();
						ocSelect.SelectFirstNode();
						oHierarchy.ClearHierarchy();
						bReRefreshHierarchy = true;
						oHierarchy.StartRefresh(null);
					}
				}
				catch (Exception)
				{
					// On failure, the page is flagged to reload next time and the error
					// propagates; the wait indicator stops either way.
					NextTimeReload();
					throw;
				}
				finally
				{
					ServiceManager.Wait.Stop();
				}
			}
		}	

	}
	}
