/*
 * Lets the user pick database objects by moving them from a checkbox tree (hcObjects) into a
 * name-sorted list (lbxDbObjects), using four buttons placed between the two. The tree's check
 * state is what drives everything. The add and remove actions only change checks, and
 * HandleNodeStateChanged passes the resulting set of checked nodes to UpdateList. UpdateList then
 * calls SelectNodeToList, which keeps both the list box and the selectedObjects map in step.
 * StoreTree takes a snapshot of the selected node path and the checked nodes, and RestoreTree or
 * RestoreNodeSelection replays that snapshot once. BeginUpdate/EndUpdate nest through a counter,
 * while BeginInternalUpdate/EndInternalUpdate lock the tree and raise Lock/Unlock.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Devart.DbForge.DbObjects;
using Devart.Shell;
using Devart.Shell.Common;
using Devart.Shell.Common.Hierarchy;
using Devart.Shell.Controls;
using Wintellect.PowerCollections;

#endregion

namespace Devart.DbForge
{
	/// <summary>
	/// Class providing a select object control.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1035")]
	public class ObjectSelectControl : ScalableControl
	{
		#region Fields

		/// <summary>
		/// Non-printing character that joins parent and child names into the path strings passed to
		/// the hierarchy's ExpandPath, as built in CheckNodeCore and ExpandPathByNode.
		/// </summary>
		private const char PathsSeparator = '\u0001';

		private System.Windows.Forms.Panel pnHeader;

		private DevExpress.XtraEditors.LabelControl lbLeftText;

		private DevExpress.XtraEditors.LabelControl lbRightText;

		private System.Windows.Forms.ToolTip toolTip;

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.ImageList imageSmallList;

		protected Devart.Shell.Controls.HierarchyControl hcObjects;

		protected Devart.Shell.Controls.ImageListBox lbxDbObjects;

		protected DevExpress.XtraEditors.SimpleButton btRemove;

		protected DevExpress.XtraEditors.SimpleButton btAdd;

		protected DevExpress.XtraEditors.SimpleButton btRemoveAll;

		protected DevExpress.XtraEditors.SimpleButton btAddAll;

		private System.Windows.Forms.ImageList imageList;

		private System.Windows.Forms.Panel pnSelect;

		/// <summary>
		/// Snapshot of checked INode values, filled by StoreTree and then consumed and cleared by
		/// RestoreNodeSelection.
		/// </summary>
		private IList objectSelectionList = new ArrayList();

		/// <summary>
		/// Maps a category string (a collection's ItemType, or "Code"/"Table") to a SortedList of
		/// key to INode. Every entry here has a matching item in lbxDbObjects.
		/// </summary>
		private Hashtable selectedObjects = new Hashtable();
		
		/// <summary>
		/// Path of the selected node captured by StoreTree. RestoreNodeSelection resets it to null,
		/// which skips the expand step on a later restore unless a new path is passed in.
		/// </summary>
		private string expandPath;
		
		private IHierarchy hierarchy;
		
		private bool showHeader;
		
		/// <summary>
		/// True only while SelectRootObjects is checking nodes, so that SelectNodeToList records
		/// those programmatic changes as unmodified.
		/// </summary>
		private bool settingObjectsNodes;

		/// <summary>
		/// Overwritten on every SelectNodeToList call, so it reflects only the most recent change.
		/// </summary>
		private bool modified;
		
		private bool useFullName = true;
		
		/// <summary>
		/// True during RestoreObjects. While it is set, UpdateButtons disables all four buttons.
		/// </summary>
		private bool buttonsBlocked;

		/// <summary>
		/// Nesting depth of BeginUpdate/EndUpdate. UpdateButtons does nothing while this is above
		/// zero.
		/// </summary>
		private int updatingState;

		private EventHandler selectedObjectsChanged;

		private EventHandler lockEvent;

		private EventHandler unlockEvent;

		#endregion

		#region Constructors and destructor

		/// <summary>
		/// Initializes a new instance of the <see cref="ObjectSelectControl"/> class.
		/// </summary>
		[SuppressMessage("Microsoft.Reliability", "CA2000", Justification = "It seems to be a designer supported code.")]
		public ObjectSelectControl()
		{
			// Images are assigned after InitializeComponent because the buttons and the list box
			// exist only from that point.
			InitializeComponent();
			IImageRepository images = ServiceManager.Images;
			// Without an image repository, the buttons get no images and the list box gets no
			// ImageList.
			if (images != null)
			{
				btAdd.Image = ServiceManager.Images.GetImage(53);
				btRemove.Image = ServiceManager.Images.GetImage(52);
				btAddAll.Image = ServiceManager.Images.GetImage(57);
				btRemoveAll.Image = ServiceManager.Images.GetImage(56);
				lbxDbObjects.ImageList = images.ImageList;
			}
			this.toolTip.SetToolTip(this.btAdd, ProviderSR.ObjectSelectControl_AddButtonToolTip);
			this.toolTip.SetToolTip(this.btRemove, ProviderSR.ObjectSelectControl_RemoveButtonToolTip);
			this.toolTip.SetToolTip(this.btAddAll, ProviderSR.ObjectSelectControl_AddAllButtonToolTip);
			this.toolTip.SetToolTip(this.btRemoveAll, ProviderSR.ObjectSelectControl_RemoveAllButtonToolTip);
			// The designer creates the tooltip without a container, so it is registered here so
			// that components.Dispose releases it.
			this.components.Add(toolTip);
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="ObjectSelectControl"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		[SuppressMessage("Microsoft.Design", "CA1065")]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Detaches the tree handlers wired in InitializeComponent before the container is
				// disposed.
				hcObjects.SelectionChanged -= HCObjectsSelectionChanged;
				hcObjects.Lock -= HandleLock;
				hcObjects.Unlock -= HandleUnlock;
				hcObjects.HierarchyError -= HandleHierarchyError;
				hcObjects.NodeStateChanged -= HandleNodeStateChanged;

				if (this.components != null)
				{
					this.components.Dispose();
				}
			}

			base.Dispose(disposing);
		}


		#endregion

		#region Properties

		/// <summary>
		/// Gets a value indicating whether the <see cref="ObjectSelectControl"/> has the nodes.
		/// </summary>
		/// <value><c>true</c> if this instance has nodes; otherwise, <c>false</c>.</value>
		public bool HasNodes => hcObjects.Nodes.Count > 0;

		/// <summary>
		/// Gets a <see cref="System.Collections.Hashtable"/> that contains the names of the selected objects.
		/// </summary>
		/// <value>The selected objects.</value>
		public Hashtable SelectedObjects => selectedObjects;

		/// <summary>
		/// Gets or sets a value indicating whether to show the object select header.
		/// </summary>
		/// <value><c>true</c> if the object select header should be shown; otherwise, <c>false</c>.</value>
		public bool ShowHeader
		{
			get { return showHeader; }
			set
			{
				showHeader = value;
				// A height of 0 hides the header panel. InitializeComponent sets this to false
				// after the designer height of 32, so the header starts hidden.
				pnHeader.Height = showHeader ? 24 : 0;
			}
		}

		/// <summary>
		/// Gets or sets the left text.
		/// </summary>
		/// <value>The left text.</value>
		public string LeftText
		{
			get { return lbLeftText.Text; }
			set { lbLeftText.Text = value; }
		}

		/// <summary>
		/// Gets or sets the right text.
		/// </summary>
		/// <value>The right text.</value>
		public string RightText
		{
			get { return lbRightText.Text; }
			set { lbRightText.Text = value; }
		}

		/// <summary>
		/// Gets the selected objects count.
		/// </summary>
		/// <value>The selected objects count.</value>
		public int SelectedObjectsCount
		{
			get
			{
				int count = 0;
				// Each value is a per-category SortedList. For example, 3 tables plus 2 code
				// objects gives 5.
				foreach (DictionaryEntry entry in selectedObjects)
				{
					count += ((SortedList)entry.Value).Count;
				}

				return count;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to use the full object names.
		/// </summary>
		/// <value><c>true</c> if the full object names are used; otherwise, <c>false</c>.</value>
		public bool UseFullName
		{
			get { return useFullName; }
			set { useFullName = value; }
		}

		/// <summary>
		/// Gets a value indicating whether the control is modified.
		/// </summary>
		/// <value><c>true</c> if the control is modified; otherwise, <c>false</c>.</value>
		public bool Modified => modified;


		#endregion

		#region Public methods

		/// <summary>
		/// Blocks the buttons update.
		/// </summary>
		public void BeginUpdate()
		{
			// Only the outermost call shows the wait indicator and suspends both controls; nested
			// calls only raise the counter.
			if (updatingState == 0)
			{
				ServiceManager.Wait.Start();
				hcObjects.BeginUpdate();
				lbxDbObjects.BeginUpdate();
			}

			updatingState++;
		}

		/// <summary>
		/// Unblocks the buttons update.
		/// </summary>
		public void EndUpdate()
		{
			// At depth 1 the controls resume, and the counter is decremented before UpdateButtons
			// so that its depth guard lets it run. For example, after two BeginUpdate calls, the
			// first EndUpdate only drops the depth from 2 to 1.
			if (updatingState == 1)
			{
				hcObjects.EndUpdate();
				lbxDbObjects.EndUpdate();
				ServiceManager.Wait.Stop();
				updatingState--;
				UpdateButtons();
			}
			else 
				updatingState--;
		}

		/// <summary>
		/// Clears all nodes.
		/// </summary>
		public virtual void Clear()
		{
			hcObjects.ClearHierarchies();
			ClearObjects();
		}
		
		/// <summary>
		/// Clears all objects in tree and control.
		/// </summary>
		public void ClearObjects()
		{
			// Empties the list and the map and notifies subscribers, but leaves the tree's check
			// state as it is.
			lbxDbObjects.Items.Clear();
			selectedObjects.Clear();
			OnSelectedObjectsChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Initializes the Object Select control hierarchy.
		/// </summary>
		/// <param name="hierarchy">The hierarchy.</param>
		public virtual void InitializeTree(IHierarchy hierarchy)
		{
			// A non-null hierarchy first clears the previous trees and selections. A null one
			// skips the clearing but is still stored and passed on.
			if (hierarchy != null)
			{
				Clear();
			}

			this.hierarchy = hierarchy;
			hcObjects.AddHierarchy(hierarchy);
		}

		/// <summary>
		/// Selects root objects by the specified object names list.
		/// </summary>
		/// <param name="objectNames">The object names list.</param>
		public void SelectRootObjects(ICollection<string> objectNames)
		{
			// The flag keeps these programmatic checks from marking the control Modified. The
			// finally block resets it even if an expansion throws.
			settingObjectsNodes = true;
			try
			{
				// Unchecking first means the result is exactly the given names that resolve. Names
				// whose path yields no node are skipped silently.
				UncheckAll();
                foreach (string key in objectNames)
                {
                    // Expand to obj
                    INode node = this.hierarchy.ExpandPath(key, false, true, true);

                    // Check node
                    if (node != null)
                    {
                        hcObjects.SetNodeChecked(node, CheckState.Checked);
                    }
                }
			}
			finally
			{
				settingObjectsNodes = false;
			}
		}
		
		/// <summary>
		/// Stores the hierarchy state to be able to restore it later.
		/// </summary>
		/// <returns>Path of the selected node.</returns>
		public string StoreTree()
		{
			// Save selected node
			IList<INode> selectedNodes = hcObjects.SelectedNodes;
			// Only the first selected node is kept. Its path is stored only for IDbObjectNode
			// nodes; otherwise an empty string is stored, which RestoreNodeSelection treats as
			// "select the first node".
			INode selectedNode = selectedNodes.Count > 0 ? selectedNodes[0] : null;
			expandPath = selectedNode is IDbObjectNode ? ((DbObject)selectedNode.NodeObject).GetPath() : string.Empty;

			// Save selected objects
			objectSelectionList.Clear();
			foreach (DictionaryEntry category in SelectedObjects)
			{
				foreach (DictionaryEntry entry in (SortedList)category.Value)
				{
					// Stores the INode values rather than the keys, because RestoreObjects
					// enumerates them as INode.
					objectSelectionList.Add(entry.Value);
				}
			}

			return expandPath;
		}

		/// <summary>
		/// Restores the hierarchy to the specified expand path.
		/// </summary>
		/// <param name="expandPath">The expand path.</param>
		public void RestoreTree(string expandPath)
		{
			// Always collapses the tree before selecting the restored node.
			RestoreNodeSelection(expandPath, true);
		}

		/// <summary>
		/// Restores the stored selected objects and the selected node.
		/// </summary>
		/// <param name="newExpandPath">The new expand path.</param>
		/// <param name="collapse">if set to <c>true</c> then collapse.</param>
		internal void RestoreNodeSelection(string newExpandPath, bool collapse)
		{
			// A null or empty argument keeps the path saved by StoreTree.
			if (!string.IsNullOrEmpty(newExpandPath))
			{
				this.expandPath = newExpandPath;
			}
			
			try
			{
				// Restore selected objects
				RestoreObjects(objectSelectionList);

				// Restore expand path
				if (expandPath != null)
				{
					INode node = null;
					// With an empty path, the tree is collapsed and its first node's Tag is
					// selected. Otherwise the path is expanded to resolve the node, then the tree
					// is collapsed, then that node is selected.
					if (string.IsNullOrEmpty(expandPath))
					{
						if (collapse)
						{
							hcObjects.CollapseAll();
						}

						if (hcObjects.GetFirstNode() != null)
						{
							node = (INode)hcObjects.GetFirstNode().Tag;
						}
					}
					else
					{
						node = hierarchy.ExpandPath(expandPath, false, true, true);
						if (collapse)
						{
							hcObjects.CollapseAll();
						}
					}

					if (node != null)
					{
						hcObjects.SelectNode(node, true);
					}
				}
			}
			finally
			{
				// Clearing both in finally means each StoreTree snapshot is replayed at most once,
				// even after an exception.
				objectSelectionList.Clear();
				expandPath = null;
			}
		}

		/// <summary>
		/// Checks tree nodes for a DbObjectCollection, a list of items, or a single item, and
		/// returns whether any node was resolved. It works under a tree lock and the wait
		/// indicator.
		/// </summary>
		public bool CheckNode(object selectedItem)
		{
			ServiceManager.Wait.Start();
			
			BeginInternalUpdate();
			try
			{
				// Tested before IList so that a collection is handled as one item even if it is
				// also a list.
				if (selectedItem is DbObjectCollection)
				{
					return CheckNodeCore(selectedItem, true);
				}
				
				IList list = selectedItem as IList;
				if (list != null)
				{
					bool currentState = false;
					for (int i = 0; i < list.Count; i++)
					{
						// The |= does not short-circuit, so every element is processed, and only
						// the first becomes the current selection. For example, if only the second
						// of three resolves, false|true|false returns true.
						currentState |= CheckNodeCore(list[i], i == 0);
					}

					return currentState;
				}
				
				return CheckNodeCore(selectedItem, true);
			}
			finally
			{
				// Releases the lock and the wait indicator in reverse order of acquisition.
				EndInternalUpdate();
				ServiceManager.Wait.Stop();
			}
		}

		/// <summary>
		/// Expands the node by path.
		/// </summary>
		/// <param name="path">The path.</param>
		public void ExpandNodeByPath(string path)
		{
			// An empty path is a no-op, and any exception from the expansion is swallowed. A found
			// node is selected and scrolled to the top.
			if (string.IsNullOrEmpty(path))
			{
				return;
			}

			// Expand node
			INode node = null;
			try
			{
				node = hierarchy.ExpandPath(path, true, true, true);
			}
			catch 
			{
				return;
			}

			// Select and scroll to node
			if (node != null)
			{
				hcObjects.SelectNode(node, false);
				hcObjects.SetTopNode(node);
			}
		}

		/// <summary>
		/// Stops refresh.
		/// </summary>
		/// <param name="wait">if set to <c>true</c> then wait.</param>
		public void StopRefresh(bool wait)
		{
			// When wait is true, messages are pumped until the refresh finishes; when false, the
			// refresh is asked to stop only if one is running. The cursor is reset to Arrow
			// afterwards, whatever it was before.
			if (this.hierarchy == null)
			{
				return;
			}

			this.Cursor = Cursors.WaitCursor;
			try
			{
				if (wait)
				{
					while (this.hierarchy.IsRefreshing)
					{
						Application.DoEvents();
					}
				}
				else
				{
					if (this.hierarchy.IsRefreshing)
					{
						this.hierarchy.StopRefresh();
					}
				}
			}
			finally
			{
				this.Cursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// Selects the first node.
		/// </summary>
		public void SelectFirstNode()
		{
			// Uses the tree-node overload of SelectNode, not the INode one.
			Crownwood.DotNetMagic.Controls.Node rootNode = hcObjects.GetFirstNode();
			if (rootNode != null)
			{
				hcObjects.SelectNode(rootNode);
				hcObjects.SetTopNode(rootNode);
			}
		}


		#endregion

		#region Protected methods

		/// <summary>
		/// Sets the specified bounds of the component to be the specified value.
		/// </summary>
		/// <param name="x">The new <see cref="P:System.Windows.Forms.Control.Left"/> property value of the control.</param>
		/// <param name="y">The new <see cref="P:System.Windows.Forms.Control.Top"/> property value of the control.</param>
		/// <param name="width">The new <see cref="P:System.Windows.Forms.Control.Width"/> property value of the control.</param>
		/// <param name="height">The new <see cref="P:System.Windows.Forms.Control.Height"/> property value of the control.</param>
		/// <param name="specified">A bitwise combination of the <see cref="T:System.Windows.Forms.BoundsSpecified"/> values.</param>
		[SuppressMessage("Microsoft.Design", "CA1065")]
		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			// If the base rejects the bounds, the child controls are re-laid out for the current
			// size before the exception is rethrown.
			try
			{
				base.SetBoundsCore(x, y, width, height, specified);
			}
			catch (NotSupportedException)
			{
				AdjustControls();

				throw;
			}
		}

		/// <summary>
		/// A connection checks the whole tree only when it is the current selection. Other items
		/// resolve in this order: DbObject by its path, INode by its rebuilt path, then
		/// IDbObjectCollection by "owner, separator, name" or just its name. The result tells
		/// whether a node was found and checked.
		/// </summary>
		private bool CheckNodeCore(object selectedItem, bool makeItCurrentSelection)
		{
			if (selectedItem is IDataConnection && makeItCurrentSelection)
			{
				CheckDatabaseNode();
				return true;
			}

			INode node = null;
			DbObject dbObject = selectedItem as DbObject;
			if (dbObject != null)
			{
				node = ExpandPath(dbObject);
			}
			else
			{
				INode iHierarchyNode = selectedItem as INode;
				if (iHierarchyNode != null)
				{
					node = ExpandPathByNode(iHierarchyNode);
				}
				else
				{
					IDbObjectCollection dbObjectsCollection = selectedItem as IDbObjectCollection;
					if (dbObjectsCollection != null)
					{
						string nodePath = null;
						if (dbObjectsCollection.OwnerObject == null)
						{
							nodePath = dbObjectsCollection.Name;
						}
						else
						{
							// For example, owner "A" and collection "Tables" produce "A", the
							// separator, then "Tables".
							nodePath = string.Format(CultureInfo.CurrentCulture,
							                         "{0}{1}{2}",
							                         dbObjectsCollection.OwnerObject.Name,
							                         PathsSeparator,
							                         dbObjectsCollection.Name);
						}
						node = ExpandPathByString(nodePath);
					}
				}
			}

			if (node != null)
			{
				CheckNodeByPath(node, makeItCurrentSelection);
			}

			return node != null;
		}

		/// <summary>
		/// The empty check avoids raising Lock/Unlock with nothing to do.
		/// </summary>
		private void RestoreObjects(IList selectedObjects)
		{
			if (selectedObjects.Count == 0)
			{
				return;
			}

			// In finally, buttonsBlocked is cleared before EndUpdate, so that if this is the
			// outermost update, the UpdateButtons call inside EndUpdate computes real states
			// instead of all-disabled.
			BeginInternalUpdate();
			buttonsBlocked = true;
			BeginUpdate();
			try
			{
				// Each stored node is resolved again through ExpandPathByNode, so the node checked
				// is one found in the current tree.
				foreach (INode selectedObject in selectedObjects)
				{
					INode node = ExpandPathByNode(selectedObject);
					if (node != null)
					{
						hcObjects.SetNodeChecked(node, CheckState.Checked);
					}
				}
			}
			finally
			{
				buttonsBlocked = false;
				EndUpdate();
				EndInternalUpdate();
			}
		}

		/// <summary>
		/// Clears the tree's checks, the map and the list, then notifies subscribers. Button states
		/// are refreshed in finally even if clearing throws.
		/// </summary>
		private void UncheckAll()
		{
			ServiceManager.Wait.Start();
			try
			{
				hcObjects.SetTreeNodesChecked(null, CheckState.Unchecked);
				selectedObjects.Clear();
				lbxDbObjects.Items.Clear();
				OnSelectedObjectsChanged(EventArgs.Empty);
			}
			finally
			{
				UpdateButtons();
				ServiceManager.Wait.Stop();
			}
		}

		/// <summary>
		/// Linear insertion sort using case-insensitive invariant comparison against each item's
		/// node Text. For example, with [apple, cherry], "Banana" stops at cherry and is inserted
		/// at index 1. Equal names go after the existing ones.
		/// </summary>
		private void AddNodeToList(INode node, string name)
		{
			int i = 0;
			for (; i < lbxDbObjects.Items.Count; i++)
			{
				string listName = ((INode) ((ImageListBoxItem)lbxDbObjects.Items[i]).Value).Text;
				if (string.Compare(name, listName, StringComparison.InvariantCultureIgnoreCase) < 0)
				{
					break;
				}
			}

			lbxDbObjects.Items.Insert(i, new ImageListBoxItem(name, ServiceManager.Images.GetImageIndex(node.IconIndex, SkinColors.Standard),
			                                                  node));
		}

		/// <summary>
		/// Matches by reference, and returns -1 for null or for a node not in the list.
		/// </summary>
		private int IndexOfNode(INode node)
		{
			if (node == null)
			{
				return -1;
			}

			int index = 0;
			foreach (ImageListBoxItem item in lbxDbObjects.Items)
			{
				if (ReferenceEquals(item.Value, node))
				{
					return index;
				}
				index++;
			}
			return -1;
		}

		/// <summary>
		/// Adds or removes a node to the data objects list.
		/// </summary>
		/// <param name="node">Processed node.</param>
		/// <param name="check">True to check node, false to uncheck node.</param>
		protected void SelectNodeToList(INode node, bool check)
		{
			// Set before the leaf check, so even ignored nodes update Modified.
			modified = !settingObjectsNodes;

			bool isCodeNode = node.NodeObject is string;

			// Only leaf nodes without a nested hierarchy are listed.
			if (!node.IsAlwaysLeaf || node.HasNestedHierarchy)
			{
				return;
			}

			// Get key
			string category = isCodeNode ? "Code" : "Table";
			object key = null;
			string owner = string.Empty;

			if (node.ParentNode != null && node.ParentNode.NodeObject != null)
			{
				IDbObjectCollection dbParentObject = node.ParentNode.NodeObject as IDbObjectCollection;
				if (dbParentObject != null)
				{
					category = dbParentObject.ItemType;

					SchemaType schemaType = SchemaType.None;

					IDataConnectionHierarchy connectionHierarchy = this.hierarchy as IDataConnectionHierarchy;
					if (connectionHierarchy != null)
					{
						schemaType = connectionHierarchy.SchemaType;
					}

					// The key pairs the node's position among its parent's children with its
					// owner. This needs the parent to be a Devart.Shell.Common.Node and the
					// NodeObject to be an IDbObject; otherwise the casts throw.
					key = new Pair<int, string>(((Devart.Shell.Common.Node)node.ParentNode).Nodes.IndexOf(node), ((IDbObject)node.NodeObject).Owner);

					// With a schema type, the list shows an owner-qualified name built by the
					// provider's converter. The variable owner holds that display name, not the
					// owner itself.
					if (schemaType != SchemaType.None)
					{
						ISchemaObjectNameConverter converter = ServiceManager.GetContainer(connectionHierarchy.ConnectionSupport.Provider).Resolve<ISchemaObjectNameConverter>();
						owner = converter.Build(((IDbObject)node.NodeObject).Owner, node.Text);
					}
				}
			}

			// Code nodes are always keyed by their text, even under a collection.
			if (isCodeNode || key == null)
			{
				key = node.Text;
			}

			if (check)
			{
				if (!selectedObjects.ContainsKey(category))
				{
					selectedObjects.Add(category, new SortedList());
				}

				SortedList categoryList = (SortedList) selectedObjects[category];
				// An already-present key is ignored, so the list box never gets a duplicate entry.
				if (!categoryList.ContainsKey(key))
				{
					categoryList[key] = node;

					AddNodeToList(node, !string.IsNullOrEmpty(owner) ? owner : node.Text);
				}
			}
			else
			{
				// Unchecking a node that is not in the map is a no-op.
				if (!selectedObjects.ContainsKey(category))
				{
					return;
				}
				
				SortedList categoryList = (SortedList) selectedObjects[category];
				if (!categoryList.ContainsKey(key))
				{
					return;
				}
				
				// If the removed item lies above the selection, the selection moves up one so that
				// the same item stays selected. For example, removing index 1 while index 3 is
				// selected reselects index 2. Otherwise prevSelectedIndex stays -1 and the
				// selection is left to the list box.
				int prevSelectedIndex = -1;
				INode removedNode = (INode) categoryList[key];
				int nodeIndex = IndexOfNode(removedNode);
				if (nodeIndex < lbxDbObjects.SelectedIndex)
				{
					prevSelectedIndex = lbxDbObjects.SelectedIndex - 1;
					if (prevSelectedIndex < 0)
					{
						prevSelectedIndex = 0;
					}
				}
				categoryList.Remove(key);

				lbxDbObjects.Items.RemoveAt(nodeIndex);
				if (lbxDbObjects.Items.Count > 0 && prevSelectedIndex != -1)
				{
					lbxDbObjects.SelectedIndex = prevSelectedIndex;
				}
			}
		}

		/// <summary>
		/// Updates object select list.
		/// </summary>
		/// <param name="checkedNodes">The collection of checked nodes.</param>
		private void UpdateList(IList<INode> checkedNodes)
		{
			// Two passes: first add checked nodes that are missing from the list, then remove list
			// items whose node is no longer checked.
			try
			{
				// Nodes for adding
				foreach (INode node in checkedNodes)
				{
					if (IndexOfNode(node) == -1)
					{
						SelectNodeToList(node, true);
					}
				}

				// Nodes for deleting
				for (int i = 0; i < lbxDbObjects.Items.Count; i++)
				{
					INode node = (INode) ((ImageListBoxItem) lbxDbObjects.Items[i]).Value;
					if (!checkedNodes.Contains(node))
					{
						SelectNodeToList(node, false);
						// Removal shifts the later items down by one, so the index is stepped back
						// to avoid skipping the next item.
						i--;
					}
				}
			}
			finally
			{
				// Buttons are refreshed even if a step throws.
				UpdateButtons();
			}
		}

		/// <summary>
		/// Called when selected objects changed.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected void OnSelectedObjectsChanged(EventArgs e)
		{
			if (this.selectedObjectsChanged != null)
			{
				selectedObjectsChanged(this, e);
			}
		}

		/// <summary>
		/// Adjusts the controls.
		/// </summary>
		protected override void AdjustControls()
		{
			// Enforces a minimum of 250 by 150 plus the header. The width is split evenly: for
			// example, a width of 488 and buttons of 24 give (488-24)/2-6 = 226 for both the tree
			// and the list.
			if (Width < 250)
			{
				Width = 250;
			}

			if (pnSelect.Height < 150)
			{
				Height = 150 + this.pnHeader.Height;
			}

			int buttonOffset = 6;
			int subCtrlsWidth = (Width - this.btAdd.Width) / 2 - buttonOffset;
			this.hcObjects.Width = this.lbxDbObjects.Width = subCtrlsWidth;
			lbRightText.Left = lbxDbObjects.Left;

			btRemove.Left = btRemoveAll.Left = btAdd.Left = btAddAll.Left = hcObjects.Right + buttonOffset;
			int halfOfSelectHeight = pnSelect.Height/2;
			// Tries a spacing of 14 first, and falls back to 7 if the bottom button would extend
			// below the list.
			AdjustButtons(halfOfSelectHeight, 14);
			if (btRemoveAll.Bottom > lbxDbObjects.Bottom)
			{
				AdjustButtons(halfOfSelectHeight, 7);
			}
		}

		private void AdjustButtons(int middlePoint, byte distance)
		{
			// Add and AddAll stack above the middle, and Remove and RemoveAll stack below it. For
			// example, with a middle of 172, a height of 24 and a spacing of 14, the tops are
			// AddAll 96, Add 134, Remove 186 and RemoveAll 224.
			btAdd.Top = middlePoint - btAdd.Height - distance;
			btAddAll.Top = btAdd.Top - (btAdd.Height + distance);
			btRemove.Top = middlePoint + distance;
			btRemoveAll.Top = btRemove.Top + btAdd.Height + distance;
		}

		/// <summary>
		/// Updates buttons state.
		/// </summary>
		protected virtual void UpdateButtons()
		{
			// Skipped while BeginUpdate is active. It dereferences hierarchy, so InitializeTree
			// must come first.
			if(updatingState > 0)
				return;
			// Add needs no refresh running, a selected node, and that node not already checked.
			btAdd.Enabled = !this.hierarchy.IsRefreshing && hcObjects.GetSelectedNode() != null
				&& !hcObjects.IsNodeChecked(hcObjects.GetSelectedNode()) && !buttonsBlocked;
			bool hasUncheckedNodes = false;
			// Only root-level tree nodes are inspected for the AddAll state.
			foreach (Crownwood.DotNetMagic.Controls.Node node in hcObjects.Nodes)
			{
				if (!node.Checked)
				{
					hasUncheckedNodes = true;
					break;
				}
			}

			btAddAll.Enabled = !this.hierarchy.IsRefreshing && hcObjects.Nodes.Count > 0 && !buttonsBlocked && hasUncheckedNodes;
			btRemove.Enabled = lbxDbObjects.SelectedIndex > -1 && !buttonsBlocked;
			btRemoveAll.Enabled = lbxDbObjects.Items.Count > 0 && !buttonsBlocked;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Add All and connection items both reach this; it checks under a tree lock.
		/// </summary>
		private void CheckDatabaseNode()
		{
			BeginInternalUpdate();
			try
			{
				hcObjects.SetNodeChecked(null, CheckState.Checked);
			}
			finally
			{
				EndInternalUpdate();
			}
		}

		/// <summary>
		/// Checks the node, and when it is the current selection, also selects it and scrolls it to
		/// the top.
		/// </summary>
		private void CheckNodeByPath(INode node, bool makeItCurrentSelection)
		{
			hcObjects.SetNodeChecked(node, CheckState.Checked);
			if (makeItCurrentSelection)
			{
				hcObjects.SelectNode(node, false);
				hcObjects.SetTopNode(node);
			}
		}

		/// <summary>
		/// DbObject nodes use GetDbObjectPath. Other nodes join their ancestors' texts, so "T"
		/// under "S" under "DB" becomes DB, S, T joined by the separator.
		/// </summary>
		private INode ExpandPathByNode(INode node)
		{
			string expandPathStr = string.Empty;

			DbObject nodeDbObject = node.NodeObject as DbObject;
			if (nodeDbObject != null)
			{
				expandPathStr = GetDbObjectPath(nodeDbObject);
			}
			else
			{
				expandPathStr = node.Text;
				for (INode parentNode = node.ParentNode; parentNode != null; parentNode = parentNode.ParentNode)
				{
					expandPathStr = !string.IsNullOrEmpty(expandPathStr)
						? string.Format(CultureInfo.CurrentCulture, "{0}{1}{2}", parentNode.Text, PathsSeparator, expandPathStr)
						: parentNode.Text;
				}
			}

			node = ExpandPathByString(expandPathStr);

			// A node found by path but with a different owner is rejected, giving null.
			if (node != null && nodeDbObject != null)
			{
				DbObject newNodeDbObject = node.NodeObject as DbObject;
				if (newNodeDbObject != null && newNodeDbObject.Owner != nodeDbObject.Owner)
				{
					node = null;
				}
			}

			return node;
		}
		
		private INode ExpandPath(DbObject dbObject)
		{
			return ExpandPathByString(GetDbObjectPath(dbObject));
		}

		/// <summary>
		/// Exceptions are reported through HandleException and null is returned. Hierarchies that
		/// are not HierarchyBase always give null.
		/// </summary>
		private INode ExpandPathByString(string expandPath)
		{
			Application.DoEvents(); // in order to let dot repaint itself
			try
			{
				return hierarchy is HierarchyBase ? ((HierarchyBase)hierarchy).ExpandPath(expandPath, false, true, true) : null;
			}
			catch (System.Exception ex)
			{
				ServiceManager.HandleException(this, ex);

				return null;
			}
		}

		/// <summary>
		/// With the Dependencies feature, a dependency resolves to its referenced object. Triggers
		/// use their alternative path. Without a connection hierarchy, the path is an empty string.
		/// </summary>
		private string GetDbObjectPath(DbObject dbObject)
		{
			if (ServiceManager.Features.IsAvailable("Dependencies"))
			{
				DbDependency dependency = dbObject as DbDependency;
				if (dependency != null)
				{
					dbObject = dependency.ReferencedObject;
				}
			}

			IDataConnectionHierarchy connectionHierarchy = hierarchy as IDataConnectionHierarchy;
			if (connectionHierarchy != null)
			{
				SchemaType schemaType = connectionHierarchy.SchemaType;

				DbTrigger trigger = dbObject as DbTrigger;
				if (trigger != null)
				{
					return trigger.GetAlternativePath(schemaType);
				}
				
				return dbObject.GetPath(schemaType);
			}
			
			return string.Empty;
		}

		/// <summary>
		/// Must be paired with EndInternalUpdate; every caller here does so in a finally block.
		/// </summary>
		private void BeginInternalUpdate()
		{
			hcObjects.BeginLock();
			if(lockEvent != null)
				lockEvent(this, EventArgs.Empty);
		}

		private void EndInternalUpdate()
		{
			hcObjects.EndLock();
			if(unlockEvent != null)
				unlockEvent(this, EventArgs.Empty);
		}

		/// <summary>
		/// Works by unchecking the node in the tree, so the list and the map are updated through
		/// the tree's change notification rather than edited here.
		/// </summary>
		private void RemoveSelectedNode()
		{
			if (lbxDbObjects.SelectedIndex != -1)
			{
				INode node = (INode)((ImageListBoxItem)lbxDbObjects.Items[lbxDbObjects.SelectedIndex]).Value;
				// SelectNodeToList is called by SetNodeChecked
				hcObjects.SetNodeChecked(node, CheckState.Unchecked);
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Fires when selected objects have been changed.
		/// </summary>
		public event EventHandler SelectedObjectsChanged
		{
			// Lock-free add: if another thread changed the field between the read and the
			// exchange, the loop retries with the new value.
			add
			{
				EventHandler eventHandler = this.selectedObjectsChanged;
				EventHandler comparand;
				do
				{
					comparand = eventHandler;
					EventHandler obj = (EventHandler)Delegate.Combine(eventHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.selectedObjectsChanged, obj, comparand);
				} while (eventHandler != comparand);
			}
			// Lock-free remove, with the same retry loop as add.
			remove
			{
				EventHandler eventHandler = this.selectedObjectsChanged;
				EventHandler comparand;
				do
				{
					comparand = eventHandler;
					EventHandler obj = (EventHandler)Delegate.Remove(eventHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.selectedObjectsChanged, obj, comparand);
				} while (eventHandler != comparand);
			}
		}

		/// <summary>
		/// Fires when select object is locked.
		/// </summary>
		public event EventHandler Lock
		{
			// Same compare-and-swap pattern, applied to lockEvent, which BeginInternalUpdate
			// raises.
			add
			{
				EventHandler eventHandler = this.lockEvent;
				EventHandler comparand;
				do
				{
					comparand = eventHandler;
					EventHandler obj = (EventHandler)Delegate.Combine(eventHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.lockEvent, obj, comparand);
				} while (eventHandler != comparand);
			}
			remove
			{
				EventHandler eventHandler = this.lockEvent;
				EventHandler comparand;
				do
				{
					comparand = eventHandler;
					EventHandler obj = (EventHandler)Delegate.Remove(eventHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.lockEvent, obj, comparand);
				} while (eventHandler != comparand);
			}
		}

		/// <summary>
		/// Fires when select object is unlocked.
		/// </summary>
		public event EventHandler Unlock
		{
			// Same pattern, applied to unlockEvent, which EndInternalUpdate raises.
			add
			{
				EventHandler eventHandler = this.unlockEvent;
				EventHandler comparand;
				do
				{
					comparand = eventHandler;
					EventHandler obj = (EventHandler)Delegate.Combine(eventHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.unlockEvent, obj, comparand);
				} while (eventHandler != comparand);
			}
			remove
			{
				EventHandler eventHandler = this.unlockEvent;
				EventHandler comparand;
				do
				{
					comparand = eventHandler;
					EventHandler obj = (EventHandler)Delegate.Remove(eventHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.unlockEvent, obj, comparand);
				} while (eventHandler != comparand);
			}
		}

		#endregion

		#region Component Designer generated code



		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() 
		{
			this.components = new System.ComponentModel.Container();
			this.toolTip = new System.Windows.Forms.ToolTip();
			this.hcObjects = new HierarchyControl();
			this.lbLeftText = new DevExpress.XtraEditors.LabelControl();
			this.lbRightText = new DevExpress.XtraEditors.LabelControl();
			this.pnHeader = new System.Windows.Forms.Panel();
			this.pnSelect = new System.Windows.Forms.Panel();
			this.lbxDbObjects = new ImageListBox();
			this.btRemove = new DevExpress.XtraEditors.SimpleButton();
			this.btAdd = new DevExpress.XtraEditors.SimpleButton();
			this.btRemoveAll = new DevExpress.XtraEditors.SimpleButton();
			this.btAddAll = new DevExpress.XtraEditors.SimpleButton();
			this.imageSmallList = new System.Windows.Forms.ImageList(this.components);
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.pnHeader.SuspendLayout();
			this.pnSelect.SuspendLayout();
			this.SuspendLayout();
			// 
			// lbLeftText
			// 
			this.lbLeftText.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
			this.lbLeftText.Location = new System.Drawing.Point(0, 8);
			this.lbLeftText.Name = "lbLeftText";
			// 
			// lbRightText
			// 
			this.lbRightText.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
			this.lbRightText.Location = new System.Drawing.Point(263, 8);
			this.lbRightText.Name = "lbRightText";
			// 
			// pnHeader
			// 
			this.pnHeader.Controls.Add(this.lbLeftText);
			this.pnHeader.Controls.Add(this.lbRightText);
			this.pnHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnHeader.Location = new System.Drawing.Point(0, 0);
			this.pnHeader.Name = "pnHeader";
			this.pnHeader.Size = new System.Drawing.Size(488, 32);
			// 
			// pnSelect
			// 
			this.pnSelect.Controls.Add(this.lbxDbObjects);
			this.pnSelect.Controls.Add(this.btRemove);
			this.pnSelect.Controls.Add(this.btAdd);
			this.pnSelect.Controls.Add(this.btRemoveAll);
			this.pnSelect.Controls.Add(this.btAddAll);
			this.pnSelect.Controls.Add(this.hcObjects);
			this.pnSelect.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnSelect.Location = new System.Drawing.Point(0, 32);
			this.pnSelect.Name = "pnSelect";
			this.pnSelect.Size = new System.Drawing.Size(488, 344);
			// 
			// hcObjects
			// 
			this.hcObjects.NodeCheckMode = Devart.Shell.NodeCheckMode.CheckBox;
			this.hcObjects.AllowPopupMenu = false;
			this.hcObjects.Dock = System.Windows.Forms.DockStyle.Left;
			this.hcObjects.LabelEdit = false;
			this.hcObjects.Location = new System.Drawing.Point(0, 0);
			this.hcObjects.MultipleSelect = false;
			this.hcObjects.Name = "hcObjects";
			this.hcObjects.Size = new System.Drawing.Size(222, 251);
			this.hcObjects.ReadOnly = true;
			this.hcObjects.TabIndex = 0;
			this.hcObjects.NodeStateChanged += HandleNodeStateChanged;
			this.hcObjects.SelectionChanged += HCObjectsSelectionChanged;
			this.hcObjects.Lock += HandleLock;
			this.hcObjects.Unlock += HandleUnlock;
			this.hcObjects.HierarchyError += HandleHierarchyError;
			// 
			// lbxDbObjects
			// 
			this.lbxDbObjects.Dock = System.Windows.Forms.DockStyle.Right;
			this.lbxDbObjects.Location = new System.Drawing.Point(263, 0);
			this.lbxDbObjects.Name = "lbxDbObjects";
			this.lbxDbObjects.Size = new System.Drawing.Size(222, 252);
			this.lbxDbObjects.TabIndex = 5;
			this.lbxDbObjects.KeyDown += HandleKeyDown;
			this.lbxDbObjects.DoubleClick += HandleDoubleClick;
			this.lbxDbObjects.SelectedIndexChanged += HandleSelectedIndexChanged;
			this.lbxDbObjects.MouseMove += HandleMouseMove;
			// 
			// btRemove
			// 
			this.btRemove.Enabled = false;
			this.btRemove.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
			this.btRemove.Location = new System.Drawing.Point(236, 153);
			this.btRemove.Name = "btRemove";
			this.btRemove.Size = new System.Drawing.Size(24, 24);
			this.btRemove.TabIndex = 3;
			this.btRemove.Click += HandleRemoveObjectClick;
			// 
			// btAdd
			// 
			this.btAdd.Enabled = false;
			this.btAdd.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
			this.btAdd.Location = new System.Drawing.Point(236, 115);
			this.btAdd.Name = "btAdd";
			this.btAdd.Size = new System.Drawing.Size(24, 24);
			this.btAdd.TabIndex = 2;
			this.btAdd.Click += HandleAddObjectClick;
			// 
			// btRemoveAll
			// 
			this.btRemoveAll.Enabled = false;
			this.btRemoveAll.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
			this.btRemoveAll.Location = new System.Drawing.Point(236, 191);
			this.btRemoveAll.Name = "btRemoveAll";
			this.btRemoveAll.Size = new System.Drawing.Size(24, 24);
			this.btRemoveAll.TabIndex = 4;
			this.btRemoveAll.Click += HandleRemoveAllClick;
			// 
			// btAddAll
			// 
			this.btAddAll.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
			this.btAddAll.Location = new System.Drawing.Point(236, 77);
			this.btAddAll.Name = "btAddAll";
			this.btAddAll.Size = new System.Drawing.Size(24, 24);
			this.btAddAll.TabIndex = 1;
			this.btAddAll.Click += HandleAddAllClick;
			// 
			// imageSmallList
			// 
			this.imageSmallList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageSmallList.ImageSize = new System.Drawing.Size(16, 16);
			this.imageSmallList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// imageList
			// 
			this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageList.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList.TransparentColor = System.Drawing.Color.Magenta;
			// 
			// ObjectSelectControl
			// 
			this.Controls.Add(this.pnSelect);
			this.Controls.Add(this.pnHeader);
			this.Name = "ObjectSelectControl";
			this.Size = new System.Drawing.Size(488, 344);
			this.ShowHeader = false;
			this.pnHeader.ResumeLayout(false);
			this.pnSelect.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		#region Event handlers

		private void HandleRemoveObjectClick(object sender, EventArgs e)
		{
			RemoveSelectedNode();
		}

		/// <summary>
		/// Checks the tree's selected node; the list then updates through NodeStateChanged.
		/// </summary>
		private void HandleAddObjectClick(object sender, EventArgs e)
		{
			INode selectedNode = hcObjects.GetSelectedNode();
			if (selectedNode != null)
			{
				hcObjects.SetNodeChecked(selectedNode, CheckState.Checked);
			}
		}

		private void HandleRemoveAllClick(object sender, EventArgs e)
		{
			UncheckAll();
		}

		private void HandleAddAllClick(object sender, EventArgs e)
		{
			CheckDatabaseNode();
		}

		private void HandleMouseMove(object sender, MouseEventArgs e)
		{
			// The tooltip shows the full text only when its measured width plus 31 reaches the
			// list's client width. It is reset only when the text changes.
			int index = this.lbxDbObjects.Items.Count != 0 ? this.lbxDbObjects.IndexFromPoint(new Point(e.X, e.Y)) : -1;

			if (index == -1)
			{
				this.toolTip.SetToolTip(this.lbxDbObjects, string.Empty);
				return;
			}

			string text = ((INode) ((ImageListBoxItem) lbxDbObjects.Items[index]).Value).Text;
			Graphics graphics = Graphics.FromHwnd(lbxDbObjects.Handle);
			bool isShowTooltip = (graphics.MeasureString(text, lbxDbObjects.Font).Width + 31) >= lbxDbObjects.ClientSize.Width;

			// Disposed right after measuring, because Graphics.FromHwnd holds a device context.
			graphics.Dispose();
			graphics = null;
			string toolTipText = isShowTooltip ? text : string.Empty;

			if (this.toolTip.GetToolTip(this.lbxDbObjects) != toolTipText)
			{
				this.toolTip.SetToolTip(this.lbxDbObjects, toolTipText);
			}
		}

		private void HandleSelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateButtons();
		}

		private void HandleKeyDown(object sender, KeyEventArgs e)
		{
			// Delete removes the selected item and marks the key as handled.
			if (e.KeyCode == Keys.Delete)
			{
				RemoveSelectedNode();
				e.Handled = true;
			}
		}

		private void HandleDoubleClick(object sender, EventArgs e)
		{
			RemoveSelectedNode();
		}

		private void HCObjectsSelectionChanged(object sender, EventArgs e)
		{
			UpdateButtons();
		}

		private void HandleNodeStateChanged(object sender, NodeStateChangeEventArgs e)
		{
			// The wait indicator is used only for non-leaf changes.
			bool runWaitCursor = e.Node != null && !e.Node.IsAlwaysLeaf;

			if (runWaitCursor)
			{
				ServiceManager.Wait.Start();
			}

			BeginInternalUpdate();
			// The selection is restored clamped to the new count; for example, index 5 with 3
			// items left becomes 2.
			int index = this.lbxDbObjects.SelectedIndex;
			lbxDbObjects.BeginUpdate();

			try
			{
				UpdateList(e.CheckedNode);
				OnSelectedObjectsChanged(EventArgs.Empty);
			}
			finally
			{
				if (lbxDbObjects.Items.Count > 0)
				{
					lbxDbObjects.SelectedIndex = index < lbxDbObjects.Items.Count ? index : lbxDbObjects.Items.Count - 1;
				}

				lbxDbObjects.EndUpdate();
				EndInternalUpdate();

				if (runWaitCursor)
				{
					ServiceManager.Wait.Stop();
				}
			}
		}


		private void HandleLock(object sender, EventArgs e)
		{
			// Shows the wait cursor and disables the list and all four buttons while the tree is
			// locked.
			this.Cursor = Cursors.WaitCursor;

			this.btAdd.Enabled = lbxDbObjects.Enabled = this.btRemove.Enabled = this.btRemoveAll.Enabled = this.btAddAll.Enabled = false;
		}

		/// <summary>
		/// If nothing is selected, the first node is selected. The list is re-enabled, and
		/// UpdateButtons recomputes the button states.
		/// </summary>
		private void HandleUnlock(object sender, UnlockEventArgs e)
		{
			if (this.hcObjects.SelectedNodes.Count == 0)
			{
				if (hcObjects.GetFirstNode() != null)
				{
					hcObjects.SelectNode((INode)hcObjects.GetFirstNode().Tag, true);
				}
			}

			this.Cursor = Cursors.Arrow;
			this.lbxDbObjects.Enabled = true;

			UpdateButtons();
		}

		private void HandleHierarchyError(object sender, HierarchyAsyncErrorEventArgs e)
		{
			// Cancellation ends the operation without prompting.
			if (e.Exception is OperationCanceledException)
			{
				e.ErrorAction = HierarchyErrorAction.Cancel;
				return;
			}

			int result = ServiceManager.Messages.ShowMessage(this, string.Format(CultureInfo.CurrentCulture, ProviderSR.HierarchyAsyncError, e.Exception.Message),
				ServiceManager.Messages.DefaultCaption, new[] { GlossaryRes.YesButton, GlossaryRes.NoButton, GlossaryRes.IgnoreAllErrors }, 0, 1, MessageIcon.Warning);
			// Button index 0 continues, index 2 stops showing errors, and anything else, including
			// the No button at index 1, cancels.
			switch (result)
			{
				case 0:
					e.ErrorAction = HierarchyErrorAction.Continue;
					break;
				case 2:
					e.ErrorAction = HierarchyErrorAction.StopShowingErrors;
					break;
				default:
					e.ErrorAction = HierarchyErrorAction.Cancel;
					break;
			}
		}

		#endregion
	}
}
