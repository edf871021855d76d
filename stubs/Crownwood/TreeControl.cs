// Stand-in for the Crownwood DotNetMagic tree: a plain node model (Node, NodeCollection) shown through a
// Windows Forms TreeView, with the members this project uses.
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Crownwood.DotNetMagic.Controls
{
	/// <summary>Check state of a node, in the order of System.Windows.Forms.CheckState.</summary>
	public enum CheckState
	{
		Unchecked,
		Checked,
		Indeterminate
	}

	public delegate void NodeEventHandler(TreeControl sender, NodeEventArgs e);

	public class NodeEventArgs : EventArgs
	{
		public NodeEventArgs(Node node)
		{
			Node = node;
		}

		public Node Node { get; }
	}

	/// <summary>
	/// A tree node. It is shown by its own TreeNode, whose Tag points back to it.
	/// </summary>
	public class Node
	{
		internal readonly TreeNode View = new TreeNode();
		internal NodeCollection Owner;
		private CheckState checkState;

		public Node() : this(string.Empty)
		{
		}

		public Node(string text)
		{
			View.Tag = this;
			View.Text = text;
			Nodes = new NodeCollection(this, View.Nodes);
		}

		public string Text
		{
			get { return View.Text; }
			set { View.Text = value; }
		}

		public object Tag { get; set; }

		public NodeCollection Nodes { get; }

		/// <summary>The parent node; null for a node at the top of the tree.</summary>
		public Node Parent => Owner?.Parent;

		/// <summary>The next sibling; null for the last one.</summary>
		public Node NextNode
		{
			get
			{
				int index = Owner == null ? -1 : Owner.IndexOf(this);
				return index >= 0 && index + 1 < Owner.Count ? Owner[index + 1] : null;
			}
		}

		/// <summary>The check state; the TreeNode's check box shows Checked against the other two.</summary>
		public CheckState CheckState
		{
			get { return checkState; }
			set
			{
				checkState = value;
				if (View.Checked != Checked)
					View.Checked = Checked;
			}
		}

		public bool Checked => checkState == CheckState.Checked;
	}

	/// <summary>The child nodes of a node or of the tree, kept in step with the TreeNodes shown.</summary>
	public class NodeCollection : Collection<Node>
	{
		private readonly TreeNodeCollection views;

		internal NodeCollection(Node parent, TreeNodeCollection views)
		{
			Parent = parent;
			this.views = views;
		}

		internal Node Parent { get; }

		protected override void InsertItem(int index, Node item)
		{
			base.InsertItem(index, item);
			item.Owner = this;
			views.Insert(index, item.View);
		}

		protected override void RemoveItem(int index)
		{
			this[index].Owner = null;
			views.RemoveAt(index);
			base.RemoveItem(index);
		}

		protected override void SetItem(int index, Node item)
		{
			RemoveItem(index);
			InsertItem(index, item);
		}

		protected override void ClearItems()
		{
			foreach (Node node in this)
				node.Owner = null;
			views.Clear();
			base.ClearItems();
		}
	}

	/// <summary>
	/// A TreeView over the node model: Nodes are the top nodes, AfterExpand passes the expanded Node,
	/// and a check box clicked by the user sets the node's CheckState.
	/// </summary>
	public class TreeControl : TreeView
	{
		public TreeControl()
		{
			Nodes = new NodeCollection(null, base.Nodes);
		}

		public new NodeCollection Nodes { get; }

		public new event NodeEventHandler AfterExpand;

		protected override void OnAfterExpand(TreeViewEventArgs e)
		{
			base.OnAfterExpand(e);
			if (e.Node?.Tag is Node node)
				AfterExpand?.Invoke(this, new NodeEventArgs(node));
		}

		protected override void OnAfterCheck(TreeViewEventArgs e)
		{
			if (e.Node?.Tag is Node node && node.Checked != e.Node.Checked)
				node.CheckState = e.Node.Checked ? CheckState.Checked : CheckState.Unchecked;
			base.OnAfterCheck(e);
		}
	}
}
