// Stand-in for the vendor SDK's simple pendant controls (TpsLabel, Button, ComboBox, PictureBox, GroupBox, TabControl, TabPage).
using System.Collections;
using Swf = System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>Pendant label.</summary>
    public class TpsLabel : Swf.Label
    {
    }

    /// <summary>Pendant push button.</summary>
    public class Button : Swf.Button
    {
    }

    /// <summary>Pendant picture box.</summary>
    public class PictureBox : Swf.PictureBox
    {
    }

    /// <summary>Pendant combo box: a drop-down list of items.</summary>
    public class ComboBox : Swf.ComboBox
    {
        public ComboBox()
        {
            DropDownStyle = Swf.ComboBoxStyle.DropDownList;
        }

        /// <summary>The selected item; setting a value that is not in Items clears the selection.</summary>
        public new object SelectedItem
        {
            get { return base.SelectedItem; }
            set { SelectedIndex = value == null ? -1 : Items.IndexOf(value); }
        }
    }

    /// <summary>Pendant group box with a title.</summary>
    public class GroupBox : Swf.GroupBox
    {
        /// <summary>The caption shown in the frame.</summary>
        public string Title
        {
            internal get { return Text; }
            set { Text = value; }
        }
    }

    /// <summary>Pendant tab page; ImageIndex -1 shows no icon.</summary>
    public class TabPage : Swf.TabPage
    {
    }

    /// <summary>Pendant tab control holding pendant tab pages.</summary>
    public class TabControl : Swf.TabControl
    {
        private readonly TabPageCollection _tabPages;

        public TabControl()
        {
            _tabPages = new TabPageCollection(this);
        }

        /// <summary>The pages, in order.</summary>
        public new TabPageCollection TabPages
        {
            get { return _tabPages; }
        }

        private Swf.TabControl.TabPageCollection BasePages
        {
            get { return base.TabPages; }
        }

        /// <summary>The pages of a pendant tab control.</summary>
        public new class TabPageCollection : IEnumerable
        {
            private readonly TabControl _owner;

            internal TabPageCollection(TabControl owner)
            {
                _owner = owner;
            }

            public int Count
            {
                get { return _owner.BasePages.Count; }
            }

            public TabPage this[int index]
            {
                get { return (TabPage)_owner.BasePages[index]; }
            }

            public void Add(TabPage page)
            {
                _owner.BasePages.Add(page);
            }

            public IEnumerator GetEnumerator()
            {
                ArrayList pages = new ArrayList(_owner.BasePages);
                return pages.GetEnumerator();
            }
        }
    }
}
