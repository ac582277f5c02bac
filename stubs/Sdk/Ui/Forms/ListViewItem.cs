// Stand-in for the rows and columns of the vendor SDK's pendant ListView (ListViewItem, ColumnHeader, SortOrder).
using System.Collections.Generic;
using System.Drawing;
using Swf = System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>Sort order of the pendant list view.</summary>
    public enum SortOrder
    {
        None
    }

    /// <summary>A column of the pendant list view.</summary>
    public class ColumnHeader
    {
        private int _width = 100;
        private string _text = string.Empty;
        private Swf.HorizontalAlignment _textAlign = Swf.HorizontalAlignment.Left;

        /// <summary>The list the column belongs to (null when not added).</summary>
        internal ListView Owner { get; set; }

        public int Width
        {
            get { return _width; }
            set
            {
                _width = value;
                Refresh();
            }
        }

        public string Text
        {
            internal get { return _text; }
            set
            {
                _text = value ?? string.Empty;
                Refresh();
            }
        }

        /// <summary>Alignment of the column's texts.</summary>
        public Swf.HorizontalAlignment TextAlign
        {
            internal get { return _textAlign; }
            set
            {
                _textAlign = value;
                Refresh();
            }
        }

        private void Refresh()
        {
            if (Owner != null)
            {
                Owner.RefreshView();
            }
        }
    }

    /// <summary>
    /// A row of the pendant list view: its text (first column), sub-items (further columns),
    /// check box, icon and user data.
    /// </summary>
    public class ListViewItem
    {
        private readonly ListViewSubItemCollection _subItems;
        private bool _checked;
        private bool _enabled = true;
        private int _imageIndex = -1;

        public ListViewItem()
            : this(string.Empty)
        {
        }

        public ListViewItem(string text)
        {
            _subItems = new ListViewSubItemCollection(this);
            _subItems.Add(text);
        }

        /// <summary>The list the item belongs to (null when not added).</summary>
        internal ListView Owner { get; set; }

        /// <summary>Text of the first column (SubItems[0]).</summary>
        public string Text
        {
            get { return _subItems[0].Text; }
            set { _subItems[0].Text = value; }
        }

        /// <summary>The column texts: [0] is Text, [1] the second column, and so on.</summary>
        public ListViewSubItemCollection SubItems
        {
            get { return _subItems; }
        }

        /// <summary>User data.</summary>
        public object Tag { get; set; }

        /// <summary>
        /// Check box state. In a list without MultiSelect only one item is checked at a time:
        /// checking an item unchecks the others.
        /// </summary>
        public bool Checked
        {
            get { return _checked; }
            set
            {
                if (_checked == value)
                {
                    return;
                }
                _checked = value;
                if (value && Owner != null)
                {
                    Owner.OnItemChecked(this);
                }
                Refresh();
            }
        }

        /// <summary>A disabled row is shown grey and cannot be tapped.</summary>
        public bool Enabled
        {
            internal get { return _enabled; }
            set
            {
                _enabled = value;
                Refresh();
            }
        }

        /// <summary>Index of the icon in the list's SmallImageList (-1 = none).</summary>
        public int ImageIndex
        {
            internal get { return _imageIndex; }
            set
            {
                _imageIndex = value;
                Refresh();
            }
        }

        /// <summary>The row rectangle in the list (empty when the row is not shown).</summary>
        public Rectangle Bounds
        {
            get { return Owner != null ? Owner.GetItemBounds(this) : Rectangle.Empty; }
        }

        internal void Refresh()
        {
            if (Owner != null)
            {
                Owner.RefreshView();
            }
        }

        /// <summary>The column texts of a list view item.</summary>
        public class ListViewSubItemCollection
        {
            private readonly ListViewItem _item;
            private readonly List<ListViewSubItem> _subItems = new List<ListViewSubItem>();

            internal ListViewSubItemCollection(ListViewItem item)
            {
                _item = item;
            }

            public ListViewSubItem this[int index]
            {
                get { return _subItems[index]; }
            }

            internal int Count
            {
                get { return _subItems.Count; }
            }

            /// <summary>Appends the text of the next column.</summary>
            public void Add(string text)
            {
                _subItems.Add(new ListViewSubItem(_item, text));
                _item.Refresh();
            }
        }

        /// <summary>One column text of a list view item.</summary>
        public class ListViewSubItem
        {
            private readonly ListViewItem _item;
            private string _text;

            internal ListViewSubItem(ListViewItem item, string text)
            {
                _item = item;
                _text = text ?? string.Empty;
            }

            public string Text
            {
                get { return _text; }
                set
                {
                    _text = value ?? string.Empty;
                    _item.Refresh();
                }
            }
        }
    }
}
