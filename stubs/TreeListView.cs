// Stand-in for the TreeListView control library, which no registry serves: a ListView in details
// view whose rows are Nodes made of Cells; column 0 is the control's own tree column (hidden with
// NoButtonColumn), and a cell may hold a check box (ButtBox) that a click toggles.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Keeps each Node's ListViewItem in the base ListView, with the item's Tag pointing back to the
/// Node, and mirrors the node's cells onto the item's subitems. Setting a cell's Text, adding a
/// cell or invalidating one runs Node.Refresh, which adds subitems as needed and copies every cell
/// text into them. Painting and check-box clicks read the Node back from the item Tag, and a click
/// only flips the ButtBox's Checked flag and repaints that row.
/// </summary>
public class TreeListView : ListView
{
	public class Node
	{
		public class ButtBox
		{
			public enum ButtBoxType { Checkbox }

			public ButtBoxType Type;
			public bool Checked;
			public bool Enabled = true;
			public bool Left;
			public bool ShowAlways;
		}

		public class Cell
		{
			internal Node m_Node;
			private string m_sText = "";

			public ButtBox ButtBox;
			public Brush ForeBrush;

			public string Text
			{
				get { return m_sText; }
				set { m_sText = value ?? ""; m_Node.Refresh(); }
			}

			public void Invalidate()
			{
				m_Node.Refresh();
			}
		}

		/// <summary> Cells of a node; reading a cell past the end adds empty cells up to it. </summary>
		public class CellCollection
		{
			private Node m_Node;
			private List<Cell> m_Cells = new List<Cell>();

			internal CellCollection(Node node)
			{
				m_Node = node;
			}

			public int Count
			{
				get { return m_Cells.Count; }
			}

			public Cell this[int index]
			{
				get
				{
					while (m_Cells.Count <= index)
						Add("");
					return m_Cells[index];
				}
			}

			public Cell Add(string text)
			{
				Cell cell = new Cell();
				cell.m_Node = m_Node;
				m_Cells.Add(cell);
				cell.Text = text;
				return cell;
			}
		}

		internal ListViewItem m_Item = new ListViewItem();
		private CellCollection m_Cells;

		public object Tag;
		public Brush ForeBrush;
		public Brush BackBrush;

		internal Node()
		{
			m_Item.Tag = this;
			m_Cells = new CellCollection(this);
		}

		public CellCollection Cells
		{
			get { return m_Cells; }
		}

		public bool Selected
		{
			get { return m_Item.Selected; }
			set { m_Item.Selected = value; }
		}

		internal void Refresh()
		{
			while (m_Item.SubItems.Count < m_Cells.Count)
				m_Item.SubItems.Add("");
			for (int i = 0; i < m_Cells.Count; i++)
				m_Item.SubItems[i].Text = m_Cells[i].Text;
			if (m_Item.ListView != null)
				m_Item.ListView.Invalidate(m_Item.Bounds);
		}
	}

	public class NodeCollection
	{
		private TreeListView m_View;
		private List<Node> m_Nodes = new List<Node>();

		internal NodeCollection(TreeListView view)
		{
			m_View = view;
		}

		public int Count
		{
			get { return m_Nodes.Count; }
		}

		public Node this[int index]
		{
			get { return m_Nodes[index]; }
		}

		public Node Add(string text)
		{
			Node node = new Node();
			node.Cells.Add(text);
			m_Nodes.Add(node);
			m_View.Items.Add(node.m_Item);
			return node;
		}
	}

	private NodeCollection m_Nodes;

	public ImageList CellImageList { get; set; }
	public Font TextFont { get; set; }
	public object DropHighlightCell { get; set; }
	public bool ListMode { get; set; }
	public bool SelectAllEnabled { get; set; }
	public bool TabExits { get; set; }
	public Color DropHighlightBackBrush { get; set; }
	public Color FocusRectangleColor { get; set; }
	public Color GridColor { get; set; }
	public Color SelectedCellFocusedBackColor { get; set; }
	public Color SelectedCellNotFocusedBackColor { get; set; }
	public Color SelectedEditableCellBackColor { get; set; }
	public Color SelectionBackColor { get; set; }
	public Color SelectionForeColor { get; set; }
	public Color TreeColor { get; set; }

	private bool m_bNoButtonColumn;

	public TreeListView()
	{
		m_Nodes = new NodeCollection(this);
		Columns.Add("", 16);
	}

	/// <summary> Hides the control's own tree column. </summary>
	public bool NoButtonColumn
	{
		get { return m_bNoButtonColumn; }
		set { m_bNoButtonColumn = value; Columns[0].Width = value ? 0 : 16; }
	}

	public NodeCollection Nodes
	{
		get { return m_Nodes; }
	}

	public Node FocusedNode
	{
		get { return FocusedItem != null ? FocusedItem.Tag as Node : null; }
	}

	/// <summary> Sets the width of a column; a fixed column keeps it. </summary>
	public void SetColumnProperties(int column, bool fixedWidth, int width, int minWidth)
	{
		Columns[column].Width = Math.Max(width, minWidth);
	}

	protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
	{
		e.DrawDefault = true;
	}

	protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
	{
		Node node = e.Item.Tag as Node;
		if (node == null || e.ColumnIndex >= node.Cells.Count)
			return;
		Node.Cell cell = node.Cells[e.ColumnIndex];
		Brush back = e.Item.Selected ? new SolidBrush(SelectionBackColor) : (node.BackBrush ?? new SolidBrush(BackColor));
		e.Graphics.FillRectangle(back, e.Bounds);
		if (cell.ButtBox != null)
		{
			Rectangle box = new Rectangle(e.Bounds.Left + 3, e.Bounds.Top + (e.Bounds.Height - 13) / 2, 13, 13);
			ButtonState state = (cell.ButtBox.Checked ? ButtonState.Checked : ButtonState.Normal) | (cell.ButtBox.Enabled ? 0 : ButtonState.Inactive);
			ControlPaint.DrawCheckBox(e.Graphics, box, state | ButtonState.Flat);
		}
		Brush fore = e.Item.Selected ? new SolidBrush(SelectionForeColor) : (cell.ForeBrush ?? node.ForeBrush ?? Brushes.Black);
		e.Graphics.DrawString(cell.Text, TextFont ?? Font, fore, e.Bounds.Left + 2, e.Bounds.Top + 2);
	}

	/// <summary> A click on an enabled check box toggles it. </summary>
	protected override void OnMouseClick(MouseEventArgs e)
	{
		base.OnMouseClick(e);
		ListViewHitTestInfo hit = HitTest(e.Location);
		Node node = hit.Item != null ? hit.Item.Tag as Node : null;
		int column = hit.SubItem != null ? hit.Item.SubItems.IndexOf(hit.SubItem) : -1;
		if (node != null && column >= 0 && column < node.Cells.Count)
		{
			Node.ButtBox box = node.Cells[column].ButtBox;
			if (box != null && box.Enabled)
			{
				box.Checked = !box.Checked;
				node.Cells[column].Invalidate();
			}
		}
	}
}
