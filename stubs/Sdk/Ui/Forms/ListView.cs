// Stand-in for the vendor SDK's pendant ListView (not the Windows Forms one): an owner-drawn list of rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Swf = System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>
    /// The pendant list view. It draws its rows itself (subclasses may draw over them in
    /// OnPaint after calling the base): an optional header with the column titles, then one row
    /// per item with check box, icon and column texts.
    /// A tap (click) on an enabled row selects it, toggles its check box (without MultiSelect,
    /// checking a row unchecks the others), and raises ItemActivate; a click that carries no
    /// position activates the selected row.
    /// A right click or a long press on a row selects it, raises TapAndHold and then shows the
    /// ContextMenu (raising its PopUp first).
    /// </summary>
    public class ListView : Swf.Control
    {
        private const int HoldMilliseconds = 800;
        private static readonly Color SelectionColor = Color.FromArgb(190, 215, 250);
        private static readonly Color HeaderColor = Color.FromArgb(228, 228, 228);
        private static readonly Color GridColor = Color.FromArgb(225, 225, 225);

        private readonly ListViewItemCollection _items;
        private readonly ColumnHeaderCollection _columns;
        private readonly Swf.VScrollBar _scrollBar;
        private readonly Swf.Timer _holdTimer;
        private ListViewItem _selectedItem;
        private int _topIndex;
        private Swf.View _view = Swf.View.Details;
        private bool _showSelection = true;
        private bool _showNumberOfItems;
        private bool _scrollable = true;
        private int _itemHeight;
        private Swf.ImageList _smallImageList;
        private bool _checkBoxes;
        private bool _multiSelect;
        private SortOrder _sorting = SortOrder.None;
        private ContextMenu _contextMenu;
        private Point _holdPoint;
        private bool _holdFired;

        public ListView()
        {
            SetStyle(Swf.ControlStyles.UserPaint | Swf.ControlStyles.AllPaintingInWmPaint
                | Swf.ControlStyles.OptimizedDoubleBuffer | Swf.ControlStyles.ResizeRedraw, true);
            // Every tap is a click, also two quick ones.
            SetStyle(Swf.ControlStyles.StandardDoubleClick, false);
            BackColor = Color.White;
            _items = new ListViewItemCollection(this);
            _columns = new ColumnHeaderCollection(this);

            _scrollBar = new Swf.VScrollBar();
            _scrollBar.Dock = Swf.DockStyle.Right;
            _scrollBar.Visible = false;
            _scrollBar.Scroll += ScrollBar_Scroll;
            Controls.Add(_scrollBar);

            _holdTimer = new Swf.Timer();
            _holdTimer.Interval = HoldMilliseconds;
            _holdTimer.Tick += HoldTimer_Tick;
        }

        #region Events

        /// <summary>A row was tapped.</summary>
        public event EventHandler ItemActivate;

        /// <summary>A row was pressed long (or right-clicked); the context menu follows.</summary>
        public event EventHandler TapAndHold;

        /// <summary>The selected row changed.</summary>
        public event EventHandler SelectedIndexChanged;

        #endregion

        #region Properties

        public ListViewItemCollection Items
        {
            get { return _items; }
        }

        public ColumnHeaderCollection Columns
        {
            get { return _columns; }
        }

        /// <summary>The first visible row (null when the list is empty).</summary>
        public ListViewItem TopItem
        {
            get { return _items.Count == 0 ? null : _items[Math.Min(_topIndex, _items.Count - 1)]; }
        }

        /// <summary>The selected row, or null.</summary>
        public ListViewItem SelectedItem
        {
            get { return _selectedItem; }
        }

        /// <summary>Index of the selected row; -1 = none. Setting -1 (or any index outside the list) clears the selection.</summary>
        public int SelectedIndex
        {
            get { return _items.IndexOf(_selectedItem); }
            set { SetSelectedItem(value >= 0 && value < _items.Count ? _items[value] : null); }
        }

        /// <summary>Details (header and columns) or List (texts only).</summary>
        public Swf.View View
        {
            internal get { return _view; }
            set
            {
                _view = value;
                RefreshView();
            }
        }

        /// <summary>Highlight the selected row.</summary>
        public bool ShowSelection
        {
            internal get { return _showSelection; }
            set
            {
                _showSelection = value;
                RefreshView();
            }
        }

        /// <summary>Show "first-last of count" at the right of the header.</summary>
        public bool ShowNumberOfItems
        {
            internal get { return _showNumberOfItems; }
            set
            {
                _showNumberOfItems = value;
                RefreshView();
            }
        }

        /// <summary>Show a scroll bar when the rows do not fit.</summary>
        public bool Scrollable
        {
            internal get { return _scrollable; }
            set
            {
                _scrollable = value;
                RefreshView();
            }
        }

        /// <summary>Row height in pixels (0 = from the font); the SDK spells it this way.</summary>
        public int ItemHeigth
        {
            internal get { return RowHeight; }
            set
            {
                _itemHeight = value;
                RefreshView();
            }
        }

        /// <summary>Icons for ListViewItem.ImageIndex.</summary>
        public Swf.ImageList SmallImageList
        {
            internal get { return _smallImageList; }
            set
            {
                _smallImageList = value;
                RefreshView();
            }
        }

        /// <summary>Show a check box on each row.</summary>
        public bool CheckBoxes
        {
            internal get { return _checkBoxes; }
            set
            {
                _checkBoxes = value;
                RefreshView();
            }
        }

        /// <summary>
        /// With check boxes: true lets a tap toggle each row's check independently; false keeps
        /// at most one row checked.
        /// </summary>
        public bool MultiSelect
        {
            internal get { return _multiSelect; }
            set { _multiSelect = value; }
        }

        public SortOrder Sorting
        {
            internal get { return _sorting; }
            set { _sorting = value; }
        }

        /// <summary>The pendant context menu shown after TapAndHold.</summary>
        public new ContextMenu ContextMenu
        {
            internal get { return _contextMenu; }
            set { _contextMenu = value; }
        }

        #endregion

        #region Methods

        /// <summary>Sorts the rows by Text (ascending, case-insensitive, stable); the selection stays on its item.</summary>
        public void Sort()
        {
            _items.SortByText();
            RefreshView();
        }

        /// <summary>Scrolls so the row is visible; an index outside the list is ignored.</summary>
        public void EnsureVisible(int index)
        {
            if (index < 0 || index >= _items.Count)
            {
                return;
            }
            int rows = FullRows;
            if (index < _topIndex)
            {
                _topIndex = index;
            }
            else if (index >= _topIndex + rows)
            {
                _topIndex = index - rows + 1;
            }
            RefreshView();
        }

        #endregion

        #region Internal

        private int HeaderHeight
        {
            get
            {
                bool columns = _view == Swf.View.Details && _columns.Count > 0;
                return columns || _showNumberOfItems ? Font.Height + 8 : 0;
            }
        }

        private int RowHeight
        {
            get
            {
                if (_itemHeight > 0)
                {
                    return _itemHeight;
                }
                int image = _smallImageList != null ? _smallImageList.ImageSize.Height + 2 : 0;
                return Math.Max(24, Math.Max(Font.Height + 4, image));
            }
        }

        private int RowWidth
        {
            get { return ClientSize.Width - (_scrollBar.Visible ? _scrollBar.Width : 0); }
        }

        /// <summary>Rows that fit completely below the header (at least one).</summary>
        private int FullRows
        {
            get { return Math.Max(1, (ClientSize.Height - HeaderHeight) / RowHeight); }
        }

        /// <summary>Row rectangle of a visible item, else empty.</summary>
        internal Rectangle GetItemBounds(ListViewItem item)
        {
            int index = _items.IndexOf(item);
            if (index < _topIndex)
            {
                return Rectangle.Empty;
            }
            int top = HeaderHeight + (index - _topIndex) * RowHeight;
            if (top >= ClientSize.Height)
            {
                return Rectangle.Empty;
            }
            return new Rectangle(0, top, RowWidth, RowHeight);
        }

        /// <summary>Redraws (on the GUI thread) after a change of the rows or their settings.</summary>
        internal void RefreshView()
        {
            if (IsDisposed)
            {
                return;
            }
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(new Action(RefreshView));
                return;
            }
            UpdateScrollBar();
            Invalidate();
        }

        /// <summary>Keeps at most one row checked when MultiSelect is off.</summary>
        internal void OnItemChecked(ListViewItem item)
        {
            if (_multiSelect)
            {
                return;
            }
            foreach (ListViewItem other in _items.ToArray())
            {
                if (other != item)
                {
                    other.Checked = false;
                }
            }
        }

        internal void OnItemRemoved(ListViewItem item)
        {
            if (item == _selectedItem)
            {
                SetSelectedItem(null);
            }
            RefreshView();
        }

        private void SetSelectedItem(ListViewItem item)
        {
            if (item == _selectedItem)
            {
                return;
            }
            _selectedItem = item;
            Invalidate();
            EventHandler handler = SelectedIndexChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void UpdateScrollBar()
        {
            int rows = FullRows;
            _topIndex = Math.Max(0, Math.Min(_topIndex, _items.Count - rows));
            bool needed = _scrollable && _items.Count > rows;
            if (needed)
            {
                _scrollBar.Minimum = 0;
                _scrollBar.Maximum = _items.Count - 1;
                _scrollBar.LargeChange = rows;
                _scrollBar.SmallChange = 1;
                _scrollBar.Value = _topIndex;
            }
            _scrollBar.Visible = needed;
        }

        /// <summary>Index of the row at a client point, -1 when none.</summary>
        private int HitTest(Point point)
        {
            int header = HeaderHeight;
            if (point.Y < header || point.X < 0 || point.X >= RowWidth)
            {
                return -1;
            }
            int index = _topIndex + (point.Y - header) / RowHeight;
            return index < _items.Count ? index : -1;
        }

        /// <summary>A tap on a row: select, toggle the check (check box lists), activate.</summary>
        private void Tap(int index)
        {
            ListViewItem item = _items[index];
            if (!item.Enabled)
            {
                return;
            }
            SetSelectedItem(item);
            if (_checkBoxes)
            {
                item.Checked = !item.Checked;
            }
            EventHandler handler = ItemActivate;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void Hold(Point point)
        {
            int index = HitTest(point);
            if (index < 0 || !_items[index].Enabled)
            {
                return;
            }
            SetSelectedItem(_items[index]);
            EventHandler handler = TapAndHold;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
            if (_contextMenu != null && !IsDisposed)
            {
                _contextMenu.ShowAt(this, PointToScreen(point));
            }
        }

        #endregion

        #region Input

        protected override void OnMouseDown(Swf.MouseEventArgs e)
        {
            base.OnMouseDown(e);
            _holdFired = false;
            if (e.Button != Swf.MouseButtons.Left)
            {
                return;
            }
            int index = HitTest(e.Location);
            if (index >= 0 && _items[index].Enabled)
            {
                SetSelectedItem(_items[index]);
                _holdPoint = e.Location;
                _holdTimer.Start();
            }
        }

        protected override void OnMouseUp(Swf.MouseEventArgs e)
        {
            _holdTimer.Stop();
            base.OnMouseUp(e);
            if (e.Button == Swf.MouseButtons.Right)
            {
                Hold(e.Location);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            _holdTimer.Stop();
            if (_holdFired)
            {
                _holdFired = false;
                return;
            }
            Swf.MouseEventArgs mouse = e as Swf.MouseEventArgs;
            if (mouse == null)
            {
                int selected = SelectedIndex;
                if (selected >= 0)
                {
                    Tap(selected);
                }
                return;
            }
            if (mouse.Button == Swf.MouseButtons.Left)
            {
                int index = HitTest(mouse.Location);
                if (index >= 0)
                {
                    Tap(index);
                }
            }
        }

        protected override void OnMouseWheel(Swf.MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            _topIndex -= e.Delta / 40;
            RefreshView();
        }

        private void HoldTimer_Tick(object sender, EventArgs e)
        {
            _holdTimer.Stop();
            _holdFired = true;
            Hold(_holdPoint);
        }

        private void ScrollBar_Scroll(object sender, Swf.ScrollEventArgs e)
        {
            _topIndex = e.NewValue;
            Invalidate();
        }

        #endregion

        #region Painting

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateScrollBar();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            RefreshView();
        }

        protected override void OnPaint(Swf.PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            int header = HeaderHeight;
            if (header > 0)
            {
                PaintHeader(g, header);
            }
            int rowHeight = RowHeight;
            for (int i = _topIndex; i < _items.Count; i++)
            {
                Rectangle row = new Rectangle(0, header + (i - _topIndex) * rowHeight, RowWidth, rowHeight);
                if (row.Top >= ClientSize.Height)
                {
                    break;
                }
                PaintRow(g, _items[i], row);
            }
            base.OnPaint(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _holdTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>Column rectangles of a row (Details: the columns, else one column).</summary>
        private List<Rectangle> ColumnRects(Rectangle row)
        {
            List<Rectangle> rects = new List<Rectangle>();
            if (_view != Swf.View.Details || _columns.Count == 0)
            {
                rects.Add(row);
                return rects;
            }
            int x = row.Left;
            foreach (ColumnHeader column in _columns.ToArray())
            {
                rects.Add(new Rectangle(x, row.Top, column.Width, row.Height));
                x += column.Width;
            }
            return rects;
        }

        private Swf.HorizontalAlignment ColumnAlign(int column)
        {
            return _view == Swf.View.Details && column < _columns.Count
                ? _columns[column].TextAlign
                : Swf.HorizontalAlignment.Left;
        }

        private void PaintHeader(Graphics g, int height)
        {
            Rectangle header = new Rectangle(0, 0, RowWidth, height);
            using (Brush brush = new SolidBrush(HeaderColor))
            {
                g.FillRectangle(brush, header);
            }
            if (_view == Swf.View.Details)
            {
                List<Rectangle> rects = ColumnRects(header);
                for (int c = 0; c < _columns.Count && c < rects.Count; c++)
                {
                    DrawText(g, _columns[c].Text, rects[c], ForeColor, _columns[c].TextAlign);
                    g.DrawLine(SystemPens.ControlDark, rects[c].Right - 1, 2, rects[c].Right - 1, height - 3);
                }
            }
            if (_showNumberOfItems)
            {
                int first = _items.Count == 0 ? 0 : _topIndex + 1;
                int last = Math.Min(_items.Count, _topIndex + FullRows);
                string count = string.Format("{0}-{1} of {2}", first, last, _items.Count);
                DrawText(g, count, header, ForeColor, Swf.HorizontalAlignment.Right);
            }
            g.DrawLine(SystemPens.ControlDark, 0, height - 1, header.Right, height - 1);
        }

        private void PaintRow(Graphics g, ListViewItem item, Rectangle row)
        {
            if (_showSelection && item == _selectedItem)
            {
                using (Brush brush = new SolidBrush(SelectionColor))
                {
                    g.FillRectangle(brush, row);
                }
            }
            using (Pen grid = new Pen(GridColor))
            {
                g.DrawLine(grid, row.Left, row.Bottom - 1, row.Right, row.Bottom - 1);
            }

            Color color = item.Enabled ? ForeColor : SystemColors.GrayText;
            List<Rectangle> rects = ColumnRects(row);
            int x = row.Left + 2;
            if (_checkBoxes)
            {
                Rectangle box = new Rectangle(x, row.Top + (row.Height - 14) / 2, 14, 14);
                Swf.ButtonState state = item.Checked ? Swf.ButtonState.Checked : Swf.ButtonState.Normal;
                if (!item.Enabled)
                {
                    state |= Swf.ButtonState.Inactive;
                }
                Swf.ControlPaint.DrawCheckBox(g, box, state | Swf.ButtonState.Flat);
                x += 18;
            }
            if (_smallImageList != null && item.ImageIndex >= 0 && item.ImageIndex < _smallImageList.Images.Count)
            {
                Size size = _smallImageList.ImageSize;
                g.DrawImage(_smallImageList.Images[item.ImageIndex], x, row.Top + (row.Height - size.Height) / 2, size.Width, size.Height);
                x += size.Width + 2;
            }

            int columns = _view == Swf.View.Details ? rects.Count : 1;
            for (int c = 0; c < columns && c < item.SubItems.Count; c++)
            {
                Rectangle cell = rects[c];
                if (c == 0)
                {
                    cell = new Rectangle(x, cell.Top, Math.Max(0, cell.Right - x), cell.Height);
                }
                DrawText(g, item.SubItems[c].Text, cell, color, ColumnAlign(c));
            }
        }

        private void DrawText(Graphics g, string text, Rectangle cell, Color color, Swf.HorizontalAlignment align)
        {
            Swf.TextFormatFlags flags = Swf.TextFormatFlags.VerticalCenter | Swf.TextFormatFlags.SingleLine
                | Swf.TextFormatFlags.EndEllipsis | Swf.TextFormatFlags.NoPrefix;
            if (align == Swf.HorizontalAlignment.Right)
            {
                flags |= Swf.TextFormatFlags.Right;
            }
            else if (align == Swf.HorizontalAlignment.Center)
            {
                flags |= Swf.TextFormatFlags.HorizontalCenter;
            }
            Rectangle inner = Rectangle.Inflate(cell, -3, 0);
            Swf.TextRenderer.DrawText(g, text, Font, inner, color, flags);
        }

        #endregion

        #region Collections

        /// <summary>The rows of a pendant list view.</summary>
        public class ListViewItemCollection : IEnumerable
        {
            private readonly ListView _owner;
            private List<ListViewItem> _items = new List<ListViewItem>();

            internal ListViewItemCollection(ListView owner)
            {
                _owner = owner;
            }

            public int Count
            {
                get { return _items.Count; }
            }

            public ListViewItem this[int index]
            {
                get { return _items[index]; }
            }

            public void Add(ListViewItem item)
            {
                Insert(_items.Count, item);
            }

            public void Insert(int index, ListViewItem item)
            {
                _items.Insert(index, item);
                item.Owner = _owner;
                _owner.RefreshView();
            }

            public void RemoveAt(int index)
            {
                ListViewItem item = _items[index];
                _items.RemoveAt(index);
                item.Owner = null;
                _owner.OnItemRemoved(item);
            }

            public void Clear()
            {
                ListViewItem selected = _owner.SelectedItem;
                foreach (ListViewItem item in _items)
                {
                    item.Owner = null;
                }
                _items.Clear();
                _owner.OnItemRemoved(selected);
            }

            /// <summary>Position of the item, -1 when it is not in the list (or null).</summary>
            public int IndexOf(ListViewItem item)
            {
                return item == null ? -1 : _items.IndexOf(item);
            }

            /// <summary>Enumerates the rows (a snapshot).</summary>
            public IEnumerator GetEnumerator()
            {
                return _items.ToArray().GetEnumerator();
            }

            internal ListViewItem[] ToArray()
            {
                return _items.ToArray();
            }

            internal void SortByText()
            {
                _items = _items.OrderBy(item => item.Text, StringComparer.OrdinalIgnoreCase).ToList();
            }
        }

        /// <summary>The columns of a pendant list view.</summary>
        public class ColumnHeaderCollection
        {
            private readonly ListView _owner;
            private readonly List<ColumnHeader> _columns = new List<ColumnHeader>();

            internal ColumnHeaderCollection(ListView owner)
            {
                _owner = owner;
            }

            public ColumnHeader this[int index]
            {
                get { return _columns[index]; }
            }

            internal int Count
            {
                get { return _columns.Count; }
            }

            public void Add(ColumnHeader column)
            {
                _columns.Add(column);
                column.Owner = _owner;
                _owner.RefreshView();
            }

            internal ColumnHeader[] ToArray()
            {
                return _columns.ToArray();
            }
        }

        #endregion
    }
}
