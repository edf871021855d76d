/*
 * A check-box tree of database objects, shown in a WinForms control, that records which objects
 * the user picked. Selections live in selectedObjects, keyed by the ItemType of a collection, with
 * a list of object names for each. An empty list means the whole collection is picked, and a
 * missing key means nothing is picked. Tree check changes arrive in HcObjectsNodeStateChanged,
 * which updates the dictionary through UpdateNodeInDictionary or RefreshNodesDictionary and then
 * raises SelectedObjectsChanged. CheckNodes restores a saved selection, and hcObjects_AfterExpand
 * finishes it once a collection is expanded. Bulk operations raise Lock and Unlock around their
 * work, and BeginUpdate and EndUpdate calls can be nested.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Forms;
using System.ComponentModel;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using Crownwood.DotNetMagic.Controls;
using Devart.DbForge.DbObjects;
using Devart.Shell;
using Devart.Shell.Controls;
using Devart.Shell.Common.Hierarchy;
using CheckState = System.Windows.Forms.CheckState;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using Devart.DbForge.Data.Interfaces;
using Devart.DbForge.DbObjectControllers;
using Node = Crownwood.DotNetMagic.Controls.Node;
using IHierarchy = Devart.Shell.IHierarchy;

namespace Devart.DbForge.SchemaExport
{
  public class ObjectSelectHierarchyControl : ScalableControl
  {
    public ObjectSelectHierarchyControl() {
      InitializeComponent();

      // The tooltip is added to components so that Dispose releases it with the other components.
      components.Add(tooltip);
    }

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    public bool HasNodes {
      get {return hcObjects.Nodes.Count > 0;}
    }

    /// <summary>
    /// Each list is sorted in place on every read, and the live dictionary is returned, so a caller
    /// that changes it changes the control's selection.
    /// </summary>
    public IDictionary<string, List<string>> SelectedObjects {
      get {
        foreach (string itemType in selectedObjects.Keys) {
          selectedObjects[itemType].Sort();
        }
        return selectedObjects;
      }
    }

    public bool HasSelectedObjects {
      get { return selectedObjects.Count > 0; }
    }

    /// <summary>
    /// Only top-level nodes whose tag holds a collection are tested, and other top-level nodes are
    /// ignored. An empty tree counts as fully selected.
    /// </summary>
    public bool AllObjectsSelected {
      get {
        bool result = true;
        Node root = hcObjects.GetFirstNode();
        if (root == null)
          return result;

        do {
          INode node = (INode)root.Tag;
          if (node != null && root.Parent == null && node.NodeObject is IDbObjectCollection && root.CheckState != Crownwood.DotNetMagic.Controls.CheckState.Checked) {
            result = false;
            break;
          }
          root = root.NextNode;
        } while (root != null);
        return result;
      }
    }

    public Func<IDbObject, string> GetObjectNameFunc {
      get {
        return getObjectNameFunc;
      }
      set {
        getObjectNameFunc = value;
      }
    }

    /// <summary>
    /// Unlike UncheckAllNodes, this does not touch selectedObjects or raise SelectedObjectsChanged
    /// itself. Unlock is raised even if the call throws.
    /// </summary>
    public void CheckAllNodes() {
      OnLock();
      try {
        hcObjects.SetNodeChecked(null, System.Windows.Forms.CheckState.Checked);
      } finally {
        OnUnlock();
      }
    }

    /// <summary>
    /// The dictionary is cleared here directly, so the selection is empty whatever events the tree
    /// raises while unchecking.
    /// </summary>
    public void UncheckAllNodes() {
      ServiceManager.Wait.Start();
      try {
        hcObjects.SetTreeNodesChecked(null, System.Windows.Forms.CheckState.Unchecked);
        selectedObjects.Clear();
        OnSelectedObjectsChanged(EventArgs.Empty);
      } finally {
        ServiceManager.Wait.Stop();
      }
    }

    /// <summary>
    /// Only the outermost pair starts and stops the wait indicator and the tree update. Example:
    /// Begin, Begin, End, End moves the counter 0→1→2→1→0, so the wait indicator starts on the
    /// first call and stops on the last.
    /// </summary>
    public void BeginUpdate() {
      if (updateCounter == 0) {
        ServiceManager.Wait.Start();
        hcObjects.BeginUpdate();
      }
      updateCounter++;
    }

    public void EndUpdate() {
      if (updateCounter == 1) {
        hcObjects.EndUpdate();
        ServiceManager.Wait.Stop();
      }
      updateCounter--;
    }

    /// <summary>
    /// Removes every hierarchy from the tree, then empties the selection and raises
    /// SelectedObjectsChanged.
    /// </summary>
    public virtual void Clear() {
      hcObjects.ClearHierarchies();
      ClearObjects();
    }

    public void ClearObjects() {
      selectedObjects.Clear();
      OnSelectedObjectsChanged(EventArgs.Empty);
    }

    /// <summary>
    /// Passing null skips Clear, so the old hierarchies and the selection stay, and hierarchy is still
    /// set to null.
    /// </summary>
    public virtual void InitializeTree(IHierarchy hierarchy) {
      if (hierarchy != null)
        Clear();

      this.hierarchy = hierarchy;
      hcObjects.AddHierarchy(hierarchy);
    }

    /// <summary>
    /// Restores an earlier selection. Each type's list is copied, and the first occurrence of a key
    /// wins. An empty list checks the whole collection node. A non-empty list marks it
    /// Indeterminate, and its children are checked later in hcObjects_AfterExpand. Types that have
    /// no top-level node are kept in the dictionary but are not shown in the tree; types whose
    /// list is null are left out.
    /// </summary>
    public void CheckNodes(IDictionary<string, IList<string>> selectedItems) {
        // This raises SelectedObjectsChanged while the selection is still empty, before the
        // restored entries are added.
        ClearObjects();
        foreach (string itemType in selectedItems.Keys) {
            if (!selectedObjects.ContainsKey(itemType) && selectedItems[itemType] != null) {
                selectedObjects.Add(itemType, new List<string>(selectedItems[itemType]));
            }
        }
        ServiceManager.Wait.Start();
        OnLock();
        try {
            // This pass only sets check states. If that raises NodeStateChanged, the handler skips
            // a top-level node going Indeterminate, so the copied name lists survive. A Checked
            // node empties its list, which is already empty in that case.
            foreach (string itemType in selectedItems.Keys) {
                Node collectionNode = GetCollectionNode(itemType);
                if (collectionNode != null && selectedItems[itemType] != null) {
                    hcObjects.SetNodeChecked((INode)collectionNode.Tag, selectedItems[itemType].Count == 0 ? System.Windows.Forms.CheckState.Checked : System.Windows.Forms.CheckState.Indeterminate);
                }
            }
        } finally {
            OnUnlock();
            ServiceManager.Wait.Stop();
        }
    }

    /// <summary>
    /// With wait set, Windows messages are pumped until the refresh ends. Otherwise a running
    /// refresh is only asked to stop. The cursor is always reset to Arrow, not to the cursor in use
    /// before the call.
    /// </summary>
    public void StopRefresh(bool wait) {
      if (hierarchy == null)
        return;
      Cursor = Cursors.WaitCursor;
      try {
        if (wait)
          while (hierarchy.IsRefreshing)
            Application.DoEvents();
        else {
          if (hierarchy.IsRefreshing)
            hierarchy.StopRefresh();
        }
      } finally {
        Cursor = Cursors.Arrow;
      }
    }

    public void SelectFirstNode() {
      Crownwood.DotNetMagic.Controls.Node node = hcObjects.GetFirstNode();
      if (node != null) {
        hcObjects.SelectNode(node);
        hcObjects.SetTopNode(node);
      }
    }

    /// <summary>
    /// AdjustControls runs before the exception is rethrown, so the caller still sees the failure.
    /// </summary>
    protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified) {
      try {
        base.SetBoundsCore(x, y, width, height, specified);
      } catch(NotSupportedException) {
        AdjustControls();
        throw;
      }
    }

    #region Events
    public event EventHandler SelectedObjectsChanged;
    public event EventHandler Lock;
    public event EventHandler Unlock;
    #endregion
    #region Private Members
    private IContainer components;
    private ToolTip tooltip;
    private Panel pnSelect;
    private HierarchyControl hcObjects;
    #endregion

    #region protected Members
    /// <summary>
    /// Handles a node that is being checked or unchecked. For a child node, its name, or a
    /// subcollection's ItemType, goes under the parent collection's ItemType. The name is added
    /// only once: with ["A"], checking B gives ["A","B"], and checking A again changes nothing.
    /// Unchecking a plain child removes nothing here, because RefreshNodesDictionary does that. A
    /// top-level node is handled as a whole collection.
    /// </summary>
    protected void UpdateNodeInDictionary(INode node, bool check) {
      if (node.ParentNode != null) {
        IDbObjectCollection parentNodeCollection = node.ParentNode.NodeObject as IDbObjectCollection;
        string parentNodeCollectionItemType = null;
        if (parentNodeCollection != null) {
          parentNodeCollectionItemType = parentNodeCollection.ItemType;
        } else {
          // A child whose parent is not a collection has no key to file under, so it is ignored.
          return;
        }
        DbObjectExtendedCollection extCollection = parentNodeCollection as DbObjectExtendedCollection;
        string nodeType = GetObjectTypeName(node.NodeObject);
        bool makeSubCollectionMove = false;
        // If the node is itself a subcollection of an extended collection, its own type key is set
        // or removed in place of adding a name.
        if (extCollection != null && extCollection.SubCollections != null) {
          foreach (IDbObjectCollection subCollection in extCollection.SubCollections) {
            if (subCollection.ItemType == nodeType) {
              makeSubCollectionMove = true;
              MakeSubCollectionCheckedOrUncheck(subCollection, check);
              break;
            }
          }
        }

        if (check) {
          if (!selectedObjects.ContainsKey(parentNodeCollectionItemType)) {
            selectedObjects.Add(parentNodeCollectionItemType, new List<string>());
          }
          if (!makeSubCollectionMove) {
            List<string> itemsList = selectedObjects[parentNodeCollectionItemType];
            if (itemsList.IndexOf(nodeType) == -1)
              itemsList.Add(nodeType);
          }
        }
      } else {
        IDbObjectCollection c = node.NodeObject as IDbObjectCollection;
        MakeSubCollectionCheckedOrUncheck(c, check);
      }
    }
    /// <summary>
    /// Checking sets the type to an empty list, meaning the whole collection, and discards any
    /// names. Unchecking removes the key whenever it is present. Both recurse through the
    /// subcollections of an extended collection, so nested types follow their parent.
    /// </summary>
    private void MakeSubCollectionCheckedOrUncheck(IDbObjectCollection c, bool check) {
      string itemType = c.ItemType;
      if (!check) {
        if (selectedObjects.ContainsKey(itemType) && selectedObjects[itemType].Count >= 0)
          selectedObjects.Remove(itemType);
      } else {
        if (!selectedObjects.ContainsKey(itemType)) {
          selectedObjects.Add(itemType, new List<string>());
        } else {
          selectedObjects[itemType].Clear();
        }
      }
      DbObjectExtendedCollection extCol = c as DbObjectExtendedCollection;
      if (extCol != null && extCol.SubCollections != null) {
        foreach (IDbObjectCollection subCol in extCol.SubCollections) {
          MakeSubCollectionCheckedOrUncheck(subCol, check);
        }
      }
    }
    /// <summary>
    /// Every top-level collection that is Checked and has an entry is emptied.
    /// </summary>
    private void ClearRootCheckedNode() {
      Node rootNode = hcObjects.GetFirstNode();
      if (rootNode == null)
        return;

      do {
        INode item = (INode)rootNode.Tag;
        if (item != null && rootNode.Parent == null && item.NodeObject is IDbObjectCollection) {
          string itemType = (item.NodeObject as IDbObjectCollection).ItemType;
          // An empty list stands for the whole collection, so a fully checked top-level node drops
          // the names that its children added one by one.
          if (rootNode.CheckState == Crownwood.DotNetMagic.Controls.CheckState.Checked && selectedObjects.ContainsKey(itemType)) {
            selectedObjects[itemType].Clear();
          }
        }
        rootNode = rootNode.NextNode;
      } while (rootNode != null);
    }
    /// <summary>
    /// Handles a child that became Unchecked or Indeterminate. The caller makes sure unCheckedNode
    /// has a parent. The parent's list is rebuilt from the nodes still checked, so a collection
    /// that was whole becomes a list of names. Example: "Table" → [] (all), and Orders is unchecked
    /// while Customers stays checked. Remove finds nothing, then Customers is re-added, giving
    /// ["Customers"].
    /// </summary>
    private void RefreshNodesDictionary(IList<INode> checkedNodes, INode unCheckedNode) {
      IDbObjectCollection unCheckedNodeParentNodeCollection = unCheckedNode.ParentNode.NodeObject as IDbObjectCollection;
      string unCheckedNodeParentNodeCollectionItemType = null;
      if (unCheckedNodeParentNodeCollection != null) {
        unCheckedNodeParentNodeCollectionItemType = unCheckedNodeParentNodeCollection.ItemType;
      } else {
        return;
      }

      DbObjectExtendedCollection extCollection = unCheckedNodeParentNodeCollection as DbObjectExtendedCollection;
      string unCheckedNodeType = GetObjectTypeName(unCheckedNode.NodeObject);

      bool isSubCollection = false;
      if (extCollection != null && extCollection.SubCollections != null) {
        foreach (IDbObjectCollection subCollection in extCollection.SubCollections) {
          if (subCollection.ItemType == unCheckedNodeType) {
            isSubCollection = true;
            MakeSubCollectionCheckedOrUncheck(subCollection, false);
            break;
          }
        }
      }

      if (!isSubCollection) {
        if (selectedObjects.ContainsKey(unCheckedNodeParentNodeCollectionItemType))
          selectedObjects[unCheckedNodeParentNodeCollectionItemType].Remove(unCheckedNodeType);
        // Only checked nodes under the same parent type are re-added. Nodes from other collections
        // keep their own entries.
        foreach (INode node in checkedNodes) {
          if (node.ParentNode != null) {
            IDbObjectCollection parentNodeCollection = node.ParentNode.NodeObject as IDbObjectCollection;
            string parentNodeCollectionItemType = null;
            if (parentNodeCollection != null) {
              parentNodeCollectionItemType = parentNodeCollection.ItemType;
            } else {
              continue;
            }

            if (parentNodeCollectionItemType == unCheckedNodeParentNodeCollectionItemType) {
              UpdateNodeInDictionary(node, true);
            }
          }
        }
      }

      // No names left means nothing in the collection is picked, so the key goes. A key holding an
      // empty list would mean the whole collection.
      if (selectedObjects.ContainsKey(unCheckedNodeParentNodeCollectionItemType) && selectedObjects[unCheckedNodeParentNodeCollectionItemType].Count == 0) {
        selectedObjects.Remove(unCheckedNodeParentNodeCollectionItemType);
      }
    }

    /// <summary>
    /// A collection yields its ItemType. Any other object is named through GetObjectNameFunc when
    /// it is set, or otherwise by its schema-qualified name with quoting turned on through
    /// quotedNameOptions.
    /// </summary>
    private string GetObjectTypeName(object obj) {
      DbObjectCollection col = obj as DbObjectCollection;
      if (col != null) {
        return col.ItemType;
      }

      DbObject item = obj as DbObject;
      if (null == GetObjectNameFunc) {
        return item.GetNameWithSchema(quotedNameOptions);
      }
      return GetObjectNameFunc(item);
    }

    #endregion
    protected void OnSelectedObjectsChanged(EventArgs e) {
      if (SelectedObjectsChanged != null)
        SelectedObjectsChanged(this, e);
    }

    #region Core
    /// <summary>
    /// Key is a collection ItemType and value is the list of picked names. An empty list means the
    /// whole collection is picked, and a missing key means none of it is.
    /// </summary>
    private Dictionary<string, List<string>> selectedObjects = new Dictionary<string, List<string>>();
    private readonly GenericOptions quotedNameOptions = new GenericOptions(new KeyValuePair<string, object>("QuoteObjectNames", true));
    private IHierarchy hierarchy;
    /// <summary>
    /// Nesting depth of BeginUpdate calls.
    /// </summary>
    private int updateCounter = 0;
    private Func<IDbObject, string> getObjectNameFunc;

    #region Node Utils
    /// <summary>
    /// Finds the collection node by item type.
    /// </summary>
    /// <param name="nodeId">The node id.</param>
    private Node GetCollectionNode(string nodeId) {
      Node rootNode = hcObjects.GetFirstNode();
      if (rootNode == null)
        return null;

      do {
        INode item = (INode)rootNode.Tag;
        if (item != null && rootNode.Parent == null && item.NodeObject is IDbObjectCollection) {
          string itemType = (item.NodeObject as IDbObjectCollection).ItemType;
          if (itemType == nodeId) {
            return rootNode;
          }          
        }
        rootNode = rootNode.NextNode;
      } while (rootNode != null);
      return null;
    }

    /// <summary>
    /// expand and select node.
    /// </summary>
    /// <param name="parentNode">The parent node.</param>
    /// <param name="expand">Whether to expand the node.</param>
    private INode SelectTreePath(INode parentNode, bool expand) {
      string path = string.Empty;
      if (parentNode.NodeObject is DbObject)
        path = GetObjectPath(parentNode.NodeObject as DbObject);
      else {
        path = parentNode.Text;
        for (INode n = parentNode.ParentNode; n != null; n = n.ParentNode) {
          path = !string.IsNullOrEmpty(path)
            ? string.Format(CultureInfo.CurrentCulture, "{0}{1}{2}", n.Text, '\u0001', path)
            : n.Text;
        }
      }

      return SelectTreePath(path, expand);
    }

    private INode FindAndSelectObjectNode(DbObject obj, bool expand) {
      return SelectTreePath(GetObjectPath(obj), expand);
    }

    /// <summary>
    /// Pending messages are processed first. Only a HierarchyBase can expand a path. Errors are
    /// passed to ServiceManager.HandleException, and null is returned.
    /// </summary>
    private INode SelectTreePath(string path, bool expand) {
      Application.DoEvents();
      try {
        HierarchyBase h = hierarchy as HierarchyBase;
        if (h != null) {
          return h.ExpandPath(path, expand, true, true);
        }
      } catch (Exception exception) {
        ServiceManager.HandleException(this, exception);
      }

      return null;
    }

    /// <summary>
    /// When the Dependencies feature is available, a dependency is resolved to the object it
    /// references. Triggers use their alternative path. Without a connection hierarchy the path is
    /// empty.
    /// </summary>
    private string GetObjectPath(DbObject dbObject) {
      if (ServiceManager.Features.IsAvailable("Dependencies")) {
        DbDependency dependency = dbObject as DbDependency;
        if (dependency != null) {
          dbObject = dependency.ReferencedObject;
        }
      }

      IDataConnectionHierarchy connectionHierarchy = hierarchy as IDataConnectionHierarchy;
      if (connectionHierarchy != null) {
        SchemaType schemaType = connectionHierarchy.SchemaType;
        DbTrigger dbTrigger = dbObject as DbTrigger;
        if (dbTrigger != null) {
          return dbTrigger.GetAlternativePath(schemaType);
        }
        return dbObject.GetPath(schemaType);
      }
      return string.Empty;
    }

    #endregion

    #region Event Utils

    private void OnLock() {
      if (Lock != null)
        Lock(this, EventArgs.Empty);
    }

    private void OnUnlock() {
      if (Unlock != null)
        Unlock(this, EventArgs.Empty);
    }

    #endregion

    #endregion

    #region InitializeComponent
    /// <summary>
    /// Puts the read-only tree, with single selection and no popup menu, in a panel that fills the
    /// control. It also wires the handlers that keep the selection, the cursor and error prompts in
    /// step with the tree.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      this.tooltip = new System.Windows.Forms.ToolTip();
      this.hcObjects = new Devart.Shell.Controls.HierarchyControl();
      this.pnSelect = new System.Windows.Forms.Panel();
      this.pnSelect.SuspendLayout();
      this.SuspendLayout();

      this.pnSelect.Controls.Add(this.hcObjects);
      this.pnSelect.Dock = DockStyle.Fill;
      this.pnSelect.Location = new System.Drawing.Point(0, 32);
      this.pnSelect.Name = "pnSelect";
      this.pnSelect.Size = new System.Drawing.Size(488, 344);

      this.hcObjects.AllowPopupMenu = false;
      this.hcObjects.NodeCheckMode = Devart.Shell.NodeCheckMode.Shift;
      this.hcObjects.Dock = DockStyle.Fill;
      this.hcObjects.LabelEdit = false;
      this.hcObjects.Location = new System.Drawing.Point(0, 0);
      this.hcObjects.MultipleSelect = false;
      this.hcObjects.Name = "hcObjects";
      this.hcObjects.Size = new System.Drawing.Size(222, 251);
      this.hcObjects.ReadOnly = true;
      this.hcObjects.TabIndex = 0;
      this.hcObjects.NodeStateChanged += new EventHandler<NodeStateChangeEventArgs>(HcObjectsNodeStateChanged);
      
      this.hcObjects.AfterExpand += new NodeEventHandler(hcObjects_AfterExpand);
      this.hcObjects.Lock += new EventHandler(hcObjects_Lock);
      this.hcObjects.Unlock += new EventHandler<UnlockEventArgs>(hcObjects_Unlock);
      this.hcObjects.HierarchyError += new EventHandler<HierarchyAsyncErrorEventArgs>(hcObjects_HierarchyError);

      this.Controls.Add(this.pnSelect);
      this.Name = "ObjectSelectHierarchyControl";
      this.Size = new System.Drawing.Size(488, 344);
      this.pnSelect.ResumeLayout(false);
      this.ResumeLayout(false);
    }
    #endregion
    #region Event Handlers

    /// <summary>
    /// A child that is not Checked is rebuilt through RefreshNodesDictionary. A checked child, or a
    /// top-level node that is Checked or Unchecked, goes through UpdateNodeInDictionary. A
    /// top-level node going Indeterminate is skipped so that its names are kept. When no node is
    /// given, each reported checked node is added. Checking a child can complete its top-level
    /// collection, which ClearRootCheckedNode then turns into an empty list.
    /// </summary>
    private void HcObjectsNodeStateChanged(object sender, NodeStateChangeEventArgs e) {
           OnLock();
           if (e.CheckState != System.Windows.Forms.CheckState.Checked && e.Node != null && e.Node.ParentNode != null) {
             RefreshNodesDictionary(e.CheckedNode, e.Node);
           } else if (e.Node != null) {
             if (e.Node.ParentNode != null || e.CheckState != System.Windows.Forms.CheckState.Indeterminate) {
               UpdateNodeInDictionary(e.Node, e.CheckState == System.Windows.Forms.CheckState.Checked);
             }
           } else {
             foreach (INode eNode in e.CheckedNode) {
               UpdateNodeInDictionary(eNode, true);
             }
           }

           if(e.CheckState == System.Windows.Forms.CheckState.Checked && e.Node != null && e.Node.ParentNode != null) {
             ClearRootCheckedNode();
           }

           OnSelectedObjectsChanged(EventArgs.Empty);
           OnUnlock();
    }
    /// <summary>
    /// Finishes a restored selection. Each child whose text matches a stored name gets checked when
    /// its collection is expanded. A match is exact text or, with a connection hierarchy, a
    /// case-insensitive match by the provider's name converter.
    /// </summary>
    private void hcObjects_AfterExpand(Crownwood.DotNetMagic.Controls.TreeControl sender, NodeEventArgs e) {
      INode inode = e.Node.Tag as INode;
      if (inode == null)
        return;
      // Only an expanded collection has children to check.
      string itemType = (inode.NodeObject as IDbObjectCollection)?.ItemType;
      if (itemType == null || !selectedObjects.ContainsKey(itemType))
        return;

      var connectionHierarchy = hierarchy as IDataConnectionHierarchy;
      ISchemaObjectNameConverter converter = null;
      if (connectionHierarchy != null) {
          converter = ServiceManager.GetContainer(connectionHierarchy.ConnectionSupport.Provider).Resolve<ISchemaObjectNameConverter>();
      }

      // The loop works on a copy, because checking a child can raise NodeStateChanged, and that
      // handler may change or clear this same list.
      List<string> leftItems = new List<string>(selectedObjects[itemType]);
      foreach (string item in leftItems) {
        foreach (Crownwood.DotNetMagic.Controls.Node child in e.Node.Nodes) {
          if (child.Text == item || (connectionHierarchy != null && converter.Compare(child.Text, item, ValidateOptions.CaseInsensitive) == 0)) {
            child.CheckState = Crownwood.DotNetMagic.Controls.CheckState.Checked;
            break;
          }
        }
      }
    }
    private void hcObjects_Lock(object sender, EventArgs e) {
      Cursor = Cursors.WaitCursor;
    }
    /// <summary>
    /// After a locked operation, the first node is selected if nothing is selected, and the cursor
    /// is reset.
    /// </summary>
    private void hcObjects_Unlock(object sender, UnlockEventArgs e) {
      if(hcObjects.SelectedNodes.Count == 0 && hcObjects.GetFirstNode() != null) {
        hcObjects.SelectNode((INode)hcObjects.GetFirstNode().Tag, true);
      }
      Cursor = Cursors.Arrow;
    }
    private void hcObjects_HierarchyError(object sender, HierarchyAsyncErrorEventArgs e) {
      // The first button retries and the third ignores all later errors. Anything else, such as No
      // or closing the prompt, ignores just this error.
      switch (ServiceManager.Messages.ShowMessage(this, string.Format(CultureInfo.CurrentCulture, ProviderSR.HierarchyAsyncError, e.Exception.Message), ServiceManager.Messages.DefaultCaption, new[] { GlossaryRes.YesButton, GlossaryRes.NoButton, GlossaryRes.IgnoreAllErrors }, 0, 1, MessageIcon.Warning)) {
        case 0:
          e.ErrorAction = HierarchyErrorAction.Retry;
          break;
        case 2:
          e.ErrorAction = HierarchyErrorAction.IgnoreAll;
          break;
        default:
          e.ErrorAction = HierarchyErrorAction.Ignore;
          break;
      }
    }
    #endregion
  }
}
