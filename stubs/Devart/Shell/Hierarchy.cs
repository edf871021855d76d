// Stand-in for the IDE shell's hierarchies (trees of nodes read on demand, as in the database explorer) and
// the tree control showing them over the Crownwood tree stand-in, with check boxes and selection.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Devart.DbForge;
using Devart.Shell.Common;
using CheckState = System.Windows.Forms.CheckState;
using TreeItem = Crownwood.DotNetMagic.Controls.Node;

namespace Devart.Shell
{
  public interface INode
  {
    object NodeObject { get; }
    INode ParentNode { get; }
    string Text { get; }
    bool IsAlwaysLeaf { get; }
    bool HasNestedHierarchy { get; }
    int IconIndex { get; }
  }

  /// <summary>A tree of nodes; the children of a node are read when first asked for.</summary>
  public interface IHierarchy
  {
    bool IsRefreshing { get; }
    IList<INode> RootNodes { get; }
    IList<INode> GetChildren(INode node);
    void StartRefresh(object node);
    void StopRefresh();
    INode ExpandPath(string path, bool expand, bool select, bool force);
  }

  public interface IDataConnectionHierarchy : IHierarchy
  {
    event EventHandler<Wizards.NodeEventArgs> RefreshStarted;
    event EventHandler Refreshed;
    event EventHandler<HierarchyAsyncErrorEventArgs> AsyncError;
    IDataConnectionSupport ConnectionSupport { get; }
    SchemaType SchemaType { get; set; }
    void ClearHierarchy();
  }

  public enum NodeCheckMode { None, Shift, CheckBox }

  /// <summary>What to do after an error reading a hierarchy; Continue and StopShowingErrors are other names of Ignore and IgnoreAll.</summary>
  public enum HierarchyErrorAction
  {
    Ignore,
    IgnoreAll,
    Retry,
    Cancel,
    Continue = Ignore,
    StopShowingErrors = IgnoreAll
  }

  public class HierarchyAsyncErrorEventArgs : AsyncExceptionEventArgs
  {
    public HierarchyAsyncErrorEventArgs(IAsyncOperation operation, Exception exception) : base(operation, exception)
    {
    }

    public HierarchyErrorAction ErrorAction { get; set; }
  }

  public class NodeStateChangeEventArgs : EventArgs
  {
    public NodeStateChangeEventArgs(INode node, CheckState checkState, IList<INode> checkedNode)
    {
      Node = node;
      CheckState = checkState;
      CheckedNode = checkedNode;
    }

    public INode Node { get; private set; }
    public CheckState CheckState { get; private set; }
    /// <summary>The nodes of the tree that are checked after the change.</summary>
    public IList<INode> CheckedNode { get; private set; }
  }

  public class UnlockEventArgs : EventArgs
  {
  }
}

namespace Devart.Shell.Wizards
{
  /// <summary>A hierarchy event about a node; null for the whole hierarchy.</summary>
  public class NodeEventArgs : EventArgs
  {
    public NodeEventArgs(INode node)
    {
      Node = node;
    }

    public INode Node { get; private set; }
  }
}

namespace Devart.Shell.Common
{
  /// <summary>A node of a hierarchy; Nodes holds its children once read.</summary>
  public class Node : INode
  {
    public Node(string text, object nodeObject, Node parentNode)
    {
      Text = text;
      NodeObject = nodeObject;
      ParentNode = parentNode;
    }

    public object NodeObject { get; private set; }
    public INode ParentNode { get; private set; }
    public string Text { get; set; }
    public bool IsAlwaysLeaf { get; set; }
    public bool HasNestedHierarchy { get; set; }
    public int IconIndex { get; set; }
    public List<INode> Nodes { get; } = new List<INode>();
    internal bool Loaded;
  }
}

namespace Devart.Shell.Common.Hierarchy
{
  /// <summary>
  /// A hierarchy of Node objects: CreateChildren reads a node's children (null: the root nodes) when they
  /// are first asked for; StartRefresh reads them again. Paths are node texts joined by '\u0001'.
  /// </summary>
  public abstract class HierarchyBase : IHierarchy
  {
    readonly List<INode> rootNodes = new List<INode>();
    bool rootsLoaded;
    volatile bool stopRequested;

    public bool IsRefreshing { get; protected set; }

    public IList<INode> RootNodes
    {
      get
      {
        if (!rootsLoaded)
          Refresh(null);
        return rootNodes;
      }
    }

    protected abstract IEnumerable<Node> CreateChildren(Node parent);

    public IList<INode> GetChildren(INode node)
    {
      if (node == null)
        return RootNodes;
      var parent = node as Node;
      if (parent == null || parent.IsAlwaysLeaf)
        return new INode[0];
      if (!parent.Loaded)
        Refresh(parent);
      return parent.Nodes;
    }

    public virtual void StartRefresh(object node) => Refresh(node as Node);

    public void StopRefresh() => stopRequested = true;

    protected virtual void Refresh(Node parent)
    {
      IsRefreshing = true;
      stopRequested = false;
      try
      {
        List<INode> list = parent == null ? rootNodes : parent.Nodes;
        list.Clear();
        foreach (Node child in CreateChildren(parent))
        {
          if (stopRequested)
            break;
          list.Add(child);
        }
        if (parent == null)
          rootsLoaded = true;
        else
          parent.Loaded = true;
      }
      finally
      {
        IsRefreshing = false;
      }
    }

    /// <summary>The node at the path of texts, reading the nodes on the way; null when one is missing.</summary>
    public INode ExpandPath(string path, bool expand, bool select, bool force)
    {
      INode node = null;
      foreach (string part in (path ?? string.Empty).Split(new[] { '\u0001' }, StringSplitOptions.RemoveEmptyEntries))
      {
        INode found = null;
        foreach (INode child in GetChildren(node))
          if (string.Equals(child.Text, part, StringComparison.OrdinalIgnoreCase))
            found = child;
        if (found == null)
          return null;
        node = found;
      }
      return node;
    }
  }
}

namespace Devart.Shell.Controls
{
  /// <summary>
  /// Shows hierarchies in the Crownwood tree: each tree node's Tag is its INode, children are read when a node
  /// is expanded. In every NodeCheckMode but None the user checks nodes; checking a node checks its subtree and
  /// makes its parents checked or indeterminate, and NodeStateChanged follows.
  /// </summary>
  public class HierarchyControl : Crownwood.DotNetMagic.Controls.TreeControl
  {
    readonly List<IHierarchy> hierarchies = new List<IHierarchy>();
    readonly Dictionary<INode, TreeItem> views = new Dictionary<INode, TreeItem>();
    int lockCount;
    bool updatingChecks;
    NodeCheckMode nodeCheckMode;

    public HierarchyControl()
    {
      base.AfterExpand += (sender, e) => LoadChildren(e.Node);
      base.AfterSelect += (sender, e) => SelectionChanged?.Invoke(this, EventArgs.Empty);
      base.AfterCheck += OnViewChecked;
    }

    public bool AllowPopupMenu { get; set; }
    public bool MultipleSelect { get; set; }
    public bool ReadOnly { get; set; }

    public NodeCheckMode NodeCheckMode
    {
      get { return nodeCheckMode; }
      set
      {
        nodeCheckMode = value;
        CheckBoxes = value != NodeCheckMode.None;
      }
    }

    public event EventHandler<NodeStateChangeEventArgs> NodeStateChanged;
    public event EventHandler Lock;
    public event EventHandler<UnlockEventArgs> Unlock;
    public event EventHandler<HierarchyAsyncErrorEventArgs> HierarchyError;
    public event EventHandler SelectionChanged;

    public void AddHierarchy(IHierarchy hierarchy)
    {
      hierarchies.Add(hierarchy);
      ReadNodes(null, hierarchy, Nodes, null);
    }

    public void ClearHierarchies()
    {
      hierarchies.Clear();
      views.Clear();
      Nodes.Clear();
    }

    public void BeginLock()
    {
      if (lockCount++ == 0)
        Lock?.Invoke(this, EventArgs.Empty);
    }

    public void EndLock()
    {
      if (lockCount > 0 && --lockCount == 0)
        Unlock?.Invoke(this, new UnlockEventArgs());
    }

    public TreeItem GetFirstNode() => Nodes.Count > 0 ? Nodes[0] : null;

    public INode GetSelectedNode() => SelectedNode?.Tag is TreeItem item && item.Tag is INode node ? node : null;

    public IList<INode> SelectedNodes
    {
      get
      {
        var list = new List<INode>();
        INode node = GetSelectedNode();
        if (node != null)
          list.Add(node);
        return list;
      }
    }

    public void SelectNode(TreeItem node)
    {
      if (node != null)
        SelectedNode = FindView(node);
    }

    public void SelectNode(INode node, bool ensureVisible)
    {
      TreeItem view = Find(node);
      if (view == null)
        return;
      SelectNode(view);
      if (ensureVisible)
        SelectedNode?.EnsureVisible();
    }

    public void SetTopNode(TreeItem node)
    {
      if (node != null)
        TopNode = FindView(node);
    }

    public void SetTopNode(INode node) => SetTopNode(Find(node));

    public bool IsNodeChecked(INode node) => Find(node)?.Checked ?? false;

    /// <summary>Sets the check state of the node (null: every node) and its subtree, then of its parents; NodeStateChanged follows.</summary>
    public void SetNodeChecked(INode node, CheckState state) => SetChecked(node, state, true);

    /// <summary>Sets the check boxes of the node (null: every node) and its subtree only, raising no event: its callers clear their own selection.</summary>
    public void SetTreeNodesChecked(INode node, CheckState state) => SetChecked(node, state, false);

    void SetChecked(INode node, CheckState state, bool parents)
    {
      if (node == null)
      {
        foreach (TreeItem top in Nodes)
          SetSubtree(top, state);
      }
      else
      {
        TreeItem view = Find(node);
        if (view == null)
          return;
        SetSubtree(view, state);
        if (parents)
          UpdateParents(view.Parent);
      }
      if (!parents)
        return;
      var checkedNodes = new List<INode>();
      AddChecked(Nodes, checkedNodes);
      NodeStateChanged?.Invoke(this, new NodeStateChangeEventArgs(node, state, checkedNodes));
    }

    void AddChecked(Crownwood.DotNetMagic.Controls.NodeCollection items, List<INode> checkedNodes)
    {
      foreach (TreeItem view in items)
      {
        if (view.Checked && view.Tag is INode node)
          checkedNodes.Add(node);
        AddChecked(view.Nodes, checkedNodes);
      }
    }

    void SetSubtree(TreeItem view, CheckState state)
    {
      SetState(view, state);
      foreach (TreeItem child in view.Nodes)
        SetSubtree(child, state);
    }

    void SetState(TreeItem view, CheckState state)
    {
      var value = (Crownwood.DotNetMagic.Controls.CheckState)(int)state;
      if (view.CheckState == value)
        return;
      updatingChecks = true;
      try
      {
        view.CheckState = value;
      }
      finally
      {
        updatingChecks = false;
      }
    }

    void UpdateParents(TreeItem parent)
    {
      for (; parent != null; parent = parent.Parent)
      {
        int count = 0, checkedCount = 0;
        bool mixed = false;
        foreach (TreeItem child in parent.Nodes)
        {
          count++;
          if (child.CheckState == Crownwood.DotNetMagic.Controls.CheckState.Checked)
            checkedCount++;
          else if (child.CheckState == Crownwood.DotNetMagic.Controls.CheckState.Indeterminate)
            mixed = true;
        }
        CheckState state = !mixed && checkedCount == count ? CheckState.Checked : !mixed && checkedCount == 0 ? CheckState.Unchecked : CheckState.Indeterminate;
        SetState(parent, state);
      }
    }

    void OnViewChecked(object sender, TreeViewEventArgs e)
    {
      if (updatingChecks || !(e.Node?.Tag is TreeItem view) || !(view.Tag is INode node))
        return;
      SetNodeChecked(node, e.Node.Checked ? CheckState.Checked : CheckState.Unchecked);
    }

    void LoadChildren(TreeItem view)
    {
      INode node = view.Tag as INode;
      IHierarchy hierarchy = FindHierarchy(view);
      if (node == null || hierarchy == null || view.Nodes.Count != 1 || view.Nodes[0].Tag != null)
        return;
      ReadNodes(node, hierarchy, view.Nodes, view);
    }

    void ReadNodes(INode parent, IHierarchy hierarchy, Crownwood.DotNetMagic.Controls.NodeCollection target, TreeItem parentView)
    {
      IList<INode> children;
      try
      {
        BeginLock();
        children = hierarchy.GetChildren(parent);
      }
      catch (Exception e)
      {
        var args = new HierarchyAsyncErrorEventArgs(null, e);
        HierarchyError?.Invoke(this, args);
        if (args.ErrorAction == HierarchyErrorAction.Retry)
          ReadNodes(parent, hierarchy, target, parentView);
        return;
      }
      finally
      {
        EndLock();
      }
      BeginUpdate();
      try
      {
        target.Clear();
        foreach (INode child in children)
        {
          var view = new TreeItem(child.Text) { Tag = child };
          if (parentView != null && parentView.Checked)
            view.CheckState = Crownwood.DotNetMagic.Controls.CheckState.Checked;
          views[child] = view;
          if (!child.IsAlwaysLeaf)
            view.Nodes.Add(new TreeItem());
          target.Add(view);
          hierarchyOf[view] = hierarchy;
        }
      }
      finally
      {
        EndUpdate();
      }
    }

    readonly Dictionary<TreeItem, IHierarchy> hierarchyOf = new Dictionary<TreeItem, IHierarchy>();

    IHierarchy FindHierarchy(TreeItem view) => hierarchyOf.TryGetValue(view, out IHierarchy hierarchy) ? hierarchy : null;

    /// <summary>The tree node of the node, reading the nodes on its way down.</summary>
    TreeItem Find(INode node)
    {
      if (node == null)
        return null;
      TreeItem view;
      if (views.TryGetValue(node, out view))
        return view;
      TreeItem parent = Find(node.ParentNode);
      if (parent == null)
        return null;
      LoadChildren(parent);
      return views.TryGetValue(node, out view) ? view : null;
    }

    static System.Windows.Forms.TreeNode FindView(TreeItem node) => node.View;
  }
}
