/*
 * Draws a tree of TreeListViewNode objects as the rows of the base list view. NodesChanged
 * flattens the expanded part of the tree, depth first, into m_rows and stores each node's row in
 * m_rowIndex, with -1 for hidden nodes. DrawRow, the mouse and keyboard handlers and the layout
 * all find nodes through m_rows by row number. LayoutControls places the sub item controls over
 * the visible cells. Select keeps the anchor and focused node and raises SelectedItemChanged only
 * when the selected set really changes, while ToggleCheck checks nodes and, if asked, their
 * descendants.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Autodesk.Aec.Ifc.Interop.Controls
{
    /// <summary>
    /// A tree whose nodes are rows of a ListViewExt: the first column shows the tree (lines,
    /// expand boxes, check boxes, icons and texts), the next ones the sub items of the nodes,
    /// whose controls are shown over their cells to edit them.
    /// </summary>
    public class TreeListView : ListViewExt
    {
        #region Members

        private TreeListViewNodeCollection m_nodes;
        private TreeListViewSelectedNodeCollection m_selectedNodes;
        /// <summary>
        /// The nodes currently shown, in display order; rebuilt from scratch by NodesChanged, so it
        /// is stale until that runs.
        /// </summary>
        private List<TreeListViewNode> m_rows = new List<TreeListViewNode>();
        private TreeListViewNode m_focusedNode;
        /// <summary>
        /// The starting row of a Shift range; set by every selection that is not a range, so
        /// repeated Shift selections extend from the same node.
        /// </summary>
        private TreeListViewNode m_anchorNode;
        private bool m_showLines = true;
        private bool m_checkAffectChild;
        private bool m_alwaysShowSubControl;

        #endregion

        /// <summary>
        /// The selected nodes changed by the user (TreeListViewSelectionChangedEventArgs).
        /// </summary>
        public event EventHandler SelectedItemChanged;

        /// <summary>
        /// The user checked or unchecked a node.
        /// </summary>
        public event EventHandler OnNodeChecked;

        /// <summary>
        /// The user clicked in the rows (TreeListViewMouseEventArgs, with the node whose sub item was clicked).
        /// </summary>
        public event MouseEventHandler OnSubItemClicked;

        public TreeListView()
        {
            // A null parent marks this collection as the root nodes of the list.
            m_nodes = new TreeListViewNodeCollection(this, null);
            m_selectedNodes = new TreeListViewSelectedNodeCollection(this);
        }

        #region Properties

        public TreeListViewNodeCollection Nodes
        {
            get { return m_nodes; }
        }

        public TreeListViewSelectedNodeCollection SelectedNodes
        {
            get { return m_selectedNodes; }
        }

        /// <summary>
        /// The node that the keyboard moves from.
        /// </summary>
        public TreeListViewNode FocusedNode
        {
            get { return m_focusedNode; }
            set { m_focusedNode = value; Invalidate(); }
        }

        public bool ShowLines
        {
            get { return m_showLines; }
            set { m_showLines = value; Invalidate(); }
        }

        /// <summary>
        /// Checking a node checks (unchecking unchecks) its descendants.
        /// </summary>
        public bool CheckAffectChild
        {
            get { return m_checkAffectChild; }
            set { m_checkAffectChild = value; }
        }

        /// <summary>
        /// The sub item controls of all nodes are shown, not only of those that show their child control.
        /// </summary>
        public bool AlwaysShowSubControl
        {
            get { return m_alwaysShowSubControl; }
            set { m_alwaysShowSubControl = value; LayoutRows(); }
        }

        /// <summary>
        /// Only shown rows count, so the descendants of collapsed nodes are not drawn or scrolled
        /// to.
        /// </summary>
        protected override int RowCount
        {
            get { return m_rows.Count; }
        }

        /// <summary>
        /// Each tree level shifts by one row height; with ItemHeight 18, a level 2 node's expand
        /// box starts 2 + 36 pixels into the first cell.
        /// </summary>
        private int Indent
        {
            get { return ItemHeight; }
        }

        #endregion

        #region Layout

        /// <summary>
        /// Nodes were added, removed, sorted, expanded or collapsed.
        /// </summary>
        internal void NodesChanged(bool bItemsChanged)
        {
            m_rows.Clear();
            AddRows(m_nodes, true);
            for (int i = 0; i < m_rows.Count; i++)
                m_rows[i].m_rowIndex = i;
            // The loop runs backwards so RemoveAt does not skip the entry after a removed one; it
            // drops selected nodes that no longer belong to this view.
            for (int i = m_selectedNodes.Count - 1; i >= 0; i--)
            {
                if (m_selectedNodes[i].TreeListView != this)
                    m_selectedNodes.RemoveAt(i);
            }
            AdjustScrollbars();
            if (bItemsChanged)
                RaiseItemsChanged();
        }

        private void AddRows(TreeListViewNodeCollection nodes, bool bShown)
        {
            foreach (TreeListViewNode node in nodes)
            {
                // Every node is reset to -1 before being added, so nodes under a collapsed
                // ancestor keep -1, and Select's range check treats them as not shown.
                node.m_rowIndex = -1;
                if (bShown)
                    m_rows.Add(node);
                // Children are visited even when hidden so their row index is reset; they are
                // shown only when every ancestor is expanded.
                AddRows(node.Nodes, bShown && node.IsExpanded);
            }
        }

        /// <summary>
        /// Places the sub item controls over their cells, hides those not to be shown.
        /// </summary>
        internal void LayoutRows()
        {
            OnRowsMoved();
            Invalidate();
        }

        protected override void OnRowsMoved()
        {
            if (m_nodes != null)
                LayoutControls(m_nodes);
        }

        private void LayoutControls(TreeListViewNodeCollection nodes)
        {
            foreach (TreeListViewNode node in nodes)
            {
                int row = node.m_rowIndex;
                // A node's controls are shown only when its row is in the visible window, the node
                // is enabled, and either AlwaysShowSubControl or the node's ShowChildControl is
                // set.
                bool bShown = row >= FirstRow && row < FirstRow + VisibleRowCount && node.Enabled && (m_alwaysShowSubControl || node.ShowChildControl);
                for (int i = 0; i < node.SubItems.Count; i++)
                {
                    Control control = node.SubItems[i].ItemControl;
                    if (control == null)
                        continue;
                    // Controls are moved into the list the first time they are laid out, so they
                    // are drawn over its cells.
                    if (control.Parent != this)
                        control.Parent = this;
                    // Sub item i lives in column i + 1 because column 0 holds the tree; a missing
                    // or hidden column hides the control.
                    bool bCellShown = bShown && i + 1 < Columns.Count && Columns[i + 1].Visible;
                    if (bCellShown)
                    {
                        Rectangle cell = CellBounds(row, i + 1);
                        // The control is inset by one pixel on each side so the cell's grid lines
                        // stay visible.
                        control.SetBounds(cell.Left + 1, cell.Top + 1, cell.Width - 2, cell.Height - 2);
                    }
                    // Visible is assigned only when it differs, so unchanged controls are left
                    // alone.
                    if (control.Visible != bCellShown)
                        control.Visible = bCellShown;
                }
                LayoutControls(node.Nodes);
            }
        }

        /// <summary>
        /// Bounds of the expand box, the check box and the icon of a node's row.
        /// </summary>
        private void GetTreeParts(int row, out Rectangle glyph, out Rectangle checkBox, out Rectangle icon)
        {
            TreeListViewNode node = m_rows[row];
            Rectangle cell = CellBounds(row, 0);
            // The check box is at most 13 pixels and shrinks for small rows; ItemHeight 16 gives
            // 12.
            int size = Math.Min(13, ItemHeight - 4);
            glyph = new Rectangle(cell.Left + 2 + node.Level * Indent, cell.Top, Indent, cell.Height);
            checkBox = new Rectangle(glyph.Right, cell.Top + (cell.Height - size) / 2, size, size);
            // With no icon the icon width is 0, so the text starts at checkBox.Right + 3 + 2.
            int iconSize = (node.Icon == null) ? 0 : ItemHeight - 4;
            icon = new Rectangle(checkBox.Right + 3, cell.Top + 2, iconSize, iconSize);
        }

        #endregion

        #region Painting

        protected override void DrawRow(Graphics g, int row, Rectangle bounds)
        {
            TreeListViewNode node = m_rows[row];
            Rectangle glyph, checkBox, icon;
            GetTreeParts(row, out glyph, out checkBox, out icon);
            Rectangle first = CellBounds(row, 0);
            // The text width is clamped at 0 when the tree parts reach past the first column.
            Rectangle text = new Rectangle(icon.Right + 2, first.Top, Math.Max(first.Right - icon.Right - 2, 0), first.Height);

            Color foreColor = node.Enabled ? ForeColor : SystemColors.GrayText;
            if (node.Selected)
            {
                using (Brush brush = new SolidBrush(RowSelectColor))
                    g.FillRectangle(brush, FullRowSelect ? bounds : text);
                // Selected rows switch to the highlight text colour, or to the inactive caption
                // colour for disabled nodes.
                foreColor = node.Enabled ? SystemColors.HighlightText : SystemColors.InactiveCaptionText;
            }

            if (m_showLines)
                DrawLines(g, node, glyph);
            if (node.Nodes.Count > 0)
            {
                // An 8 by 8 box is centred in the expand area; the minus is always drawn, and the
                // vertical stroke added for a collapsed node turns it into a plus.
                Rectangle box = new Rectangle(glyph.Left + (glyph.Width - 9) / 2, glyph.Top + (glyph.Height - 9) / 2, 8, 8);
                g.FillRectangle(SystemBrushes.Window, box);
                g.DrawRectangle(SystemPens.ControlDark, box);
                g.DrawLine(SystemPens.ControlText, box.Left + 2, box.Top + 4, box.Right - 2, box.Top + 4);
                if (!node.IsExpanded)
                    g.DrawLine(SystemPens.ControlText, box.Left + 4, box.Top + 2, box.Left + 4, box.Bottom - 2);
            }
            ControlPaint.DrawCheckBox(g, checkBox, (node.Checked ? ButtonState.Checked : ButtonState.Normal) | (node.Enabled ? ButtonState.Flat : ButtonState.Inactive | ButtonState.Flat));
            if (node.Icon != null)
                g.DrawIcon(node.Icon, icon);
            DrawCellText(g, node.Text, text, foreColor, Columns[0].TextAlign);

            for (int i = 0; i < node.SubItems.Count && i + 1 < Columns.Count; i++)
            {
                Control control = node.SubItems[i].ItemControl;
                // A sub item's text is painted only when no visible control already covers its
                // cell.
                if (!Columns[i + 1].Visible || (control != null && control.Visible))
                    continue;
                Rectangle cell = CellBounds(row, i + 1);
                cell.Inflate(-3, 0);
                DrawCellText(g, node.SubItems[i].Text, cell, foreColor, Columns[i + 1].TextAlign);
            }

            if (node == m_focusedNode && Focused)
                ControlPaint.DrawFocusRectangle(g, FullRowSelect ? bounds : text);
        }

        private void DrawLines(Graphics g, TreeListViewNode node, Rectangle glyph)
        {
            using (Pen pen = new Pen(SystemColors.ControlDark))
            {
                pen.DashStyle = DashStyle.Dot;
                // The horizontal line runs from the centre of the expand area to its right edge.
                // The upper half is drawn unless the node is the first root, the lower half when a
                // sibling follows. Then, one Indent further left per level, a full vertical line
                // is drawn for each ancestor that has a sibling below.
                int x = glyph.Left + glyph.Width / 2, y = glyph.Top + glyph.Height / 2;
                TreeListViewNodeCollection siblings = (node.Parent == null) ? m_nodes : node.Parent.Nodes;
                int index = siblings.IndexOf(node);
                g.DrawLine(pen, x, y, glyph.Right, y);
                if (node.Parent != null || index > 0)
                    g.DrawLine(pen, x, glyph.Top, x, y);
                if (index < siblings.Count - 1)
                    g.DrawLine(pen, x, y, x, glyph.Bottom);
                // the lines of the ancestors that have siblings below
                for (TreeListViewNode parent = node.Parent; parent != null; parent = parent.Parent)
                {
                    x -= Indent;
                    TreeListViewNodeCollection parentSiblings = (parent.Parent == null) ? m_nodes : parent.Parent.Nodes;
                    if (parentSiblings.IndexOf(parent) < parentSiblings.Count - 1)
                        g.DrawLine(pen, x, glyph.Top, x, glyph.Bottom);
                }
            }
        }

        #endregion

        #region Mouse and keyboard

        protected override void OnRowMouseDown(int row, MouseEventArgs e)
        {
            // A click below the rows reports a null node and column -1, and changes no selection.
            if (row < 0)
            {
                if (e.Button == MouseButtons.Left)
                    RaiseSubItemClicked(e, null, -1);
                return;
            }
            TreeListViewNode node = m_rows[row];
            Rectangle glyph, checkBox, icon;
            GetTreeParts(row, out glyph, out checkBox, out icon);
            // A left click on the expand box of a node with children only expands or collapses it;
            // the early return keeps the selection unchanged.
            if (e.Button == MouseButtons.Left && node.Nodes.Count > 0 && glyph.Contains(e.Location))
            {
                if (node.IsExpanded)
                    node.Collapse();
                else
                    node.Expand();
                return;
            }
            // A left click on the check box only toggles the check, again without selecting.
            if (e.Button == MouseButtons.Left && checkBox.Contains(e.Location))
            {
                ToggleCheck(node);
                return;
            }

            // Ctrl takes precedence over Shift, and both are ignored unless MultiSelect is on.
            enumMultiSelectMode mode = enumMultiSelectMode.Single;
            if (MultiSelect && (ModifierKeys & Keys.Control) != 0)
                mode = enumMultiSelectMode.Selective;
            else if (MultiSelect && (ModifierKeys & Keys.Shift) != 0)
                mode = enumMultiSelectMode.Range;
            // A click with another button on a node that is already selected keeps the current
            // selection.
            if (e.Button == MouseButtons.Left || !node.Selected)
                Select(node, mode);

            if (e.Button != MouseButtons.Left)
                return;
            int column = ColumnAt(e.X);
            // Clicks in the tree column report a null node; clicks in a sub item column pass the
            // node and then focus that cell's control if it is visible.
            RaiseSubItemClicked(e, (column > 0) ? node : null, column);
            if (column > 0 && column - 1 < node.SubItems.Count)
            {
                Control control = node.SubItems[column - 1].ItemControl;
                if (control != null && control.Visible)
                    control.Focus();
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // The double click acts on the focused node, which the preceding mouse down has set
            // through Select unless the click hit the expand or check box; IsOnTreeBoxes excludes
            // those areas here too.
            int row = (m_focusedNode == null) ? -1 : m_focusedNode.m_rowIndex;
            if (row >= 0 && row < m_rows.Count && m_focusedNode.Nodes.Count > 0 && ColumnAt(e.X) == 0
                && CellBounds(row, 0).Contains(e.Location) && !IsOnTreeBoxes(row, e.Location))
            {
                if (m_focusedNode.IsExpanded)
                    m_focusedNode.Collapse();
                else
                    m_focusedNode.Expand();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (m_rows.Count == 0)
                return;
            // With no focused node the first row is used; a focused node hidden by a collapse has
            // row -1, which Math.Max turns into row 0.
            TreeListViewNode node = m_focusedNode ?? m_rows[0];
            int row = Math.Max(node.m_rowIndex, 0);
            enumMultiSelectMode mode = (MultiSelect && e.Shift) ? enumMultiSelectMode.Range : enumMultiSelectMode.Single;
            switch (e.KeyCode)
            {
                case Keys.Up:
                    // Up and Down are clamped at the first and last rows, so they stop at the ends
                    // instead of wrapping.
                    Select(m_rows[Math.Max(row - 1, 0)], mode);
                    break;
                case Keys.Down:
                    Select(m_rows[Math.Min(row + 1, m_rows.Count - 1)], mode);
                    break;
                case Keys.Left:
                    // Left collapses an expanded node with children, otherwise it moves the
                    // selection to the parent.
                    if (node.IsExpanded && node.Nodes.Count > 0)
                        node.Collapse();
                    else if (node.Parent != null)
                        Select(node.Parent, enumMultiSelectMode.Single);
                    break;
                case Keys.Right:
                    if (!node.IsExpanded && node.Nodes.Count > 0)
                        node.Expand();
                    break;
                case Keys.Space:
                    ToggleCheck(node);
                    break;
                default:
                    // Other keys return without setting Handled, leaving them to the rest of the
                    // form.
                    return;
            }
            e.Handled = true;
        }

        protected override void OnColumnClick(ToggleColumnHeader column)
        {
            // Sorting happens only when the click left the column selected, by each node's text in
            // that column, culture aware and ignoring case.
            if (column.Selected)
                m_nodes.Sort((a, b) => string.Compare(a.GetColumnText(column.Index), b.GetColumnText(column.Index), StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// The user checks or unchecks a node.
        /// </summary>
        private void ToggleCheck(TreeListViewNode node)
        {
            // Disabled nodes cannot be checked or unchecked by the user.
            if (!node.Enabled)
                return;
            node.Checked = !node.Checked;
            if (m_checkAffectChild)
            {
                // The node's new state is pushed to all its children through SetAllCheckStatus.
                foreach (TreeListViewNode child in node.Nodes)
                    child.SetAllCheckStatus(node.Checked);
            }
            Invalidate();
            if (OnNodeChecked != null)
                OnNodeChecked(this, EventArgs.Empty);
        }

        /// <summary>
        /// The user selects a node (and its descendants if it asks so).
        /// </summary>
        private void Select(TreeListViewNode node, enumMultiSelectMode mode)
        {
            // The selection is copied first so it can be compared with the new one at the end.
            List<TreeListViewNode> original = new List<TreeListViewNode>(m_selectedNodes);
            // A Ctrl click on a selected node deselects it, together with its descendants when
            // SelectionAffectChildNode is set.
            if (mode == enumMultiSelectMode.Selective && node.Selected)
            {
                SelectWithChildren(node, false);
            }
            else if (mode == enumMultiSelectMode.Range && m_anchorNode != null && m_anchorNode.m_rowIndex >= 0)
            {
                m_selectedNodes.Clear();
                // The range covers all rows between anchor and node inclusive; anchor at row 5 and
                // a click at row 2 selects rows 2 to 5.
                int from = Math.Min(m_anchorNode.m_rowIndex, node.m_rowIndex), to = Math.Max(m_anchorNode.m_rowIndex, node.m_rowIndex);
                for (int i = from; i <= to; i++)
                    SelectWithChildren(m_rows[i], true);
            }
            else
            {
                if (mode == enumMultiSelectMode.Single)
                    m_selectedNodes.Clear();
                SelectWithChildren(node, true);
            }
            if (mode != enumMultiSelectMode.Range)
                m_anchorNode = node;
            FocusedNode = node;
            EnsureRowVisible(node.m_rowIndex);

            // The selection changed if the count differs or any node selected before is no longer
            // selected; swapping one node for another keeps the count but deselects an original,
            // so it is still detected.
            bool bChanged = original.Count != m_selectedNodes.Count;
            foreach (TreeListViewNode selected in original)
                bChanged |= !selected.Selected;
            if (bChanged && SelectedItemChanged != null)
                SelectedItemChanged(this, new TreeListViewSelectionChangedEventArgs(original.AsReadOnly(), new List<TreeListViewNode>(m_selectedNodes).AsReadOnly()));
        }

        private void SelectWithChildren(TreeListViewNode node, bool bSelect)
        {
            node.Selected = bSelect;
            if (!node.SelectionAffectChildNode)
                return;
            foreach (TreeListViewNode child in node.Nodes)
                SelectWithChildren(child, bSelect);
        }

        private bool IsOnTreeBoxes(int row, Point location)
        {
            Rectangle glyph, checkBox, icon;
            GetTreeParts(row, out glyph, out checkBox, out icon);
            return glyph.Contains(location) || checkBox.Contains(location);
        }

        private void RaiseSubItemClicked(MouseEventArgs e, TreeListViewNode node, int column)
        {
            if (OnSubItemClicked != null)
                OnSubItemClicked(this, new TreeListViewMouseEventArgs(e, node, column));
        }

        #endregion
    }
}
