// Stand-in for the pendant menus (Menu, MainMenu, ContextMenu, MenuItem) of the vendor SDK's Tps.Windows.Forms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Swf = System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>
    /// Base of the pendant menus: a list of menu items. Any change of an item (text, state,
    /// replacement) is reported up the menu tree so a command bar can lay itself out again.
    /// </summary>
    public class Menu : Component
    {
        private readonly MenuItemCollection _menuItems;

        internal Menu()
        {
            _menuItems = new MenuItemCollection(this);
        }

        /// <summary>The child items.</summary>
        public MenuItemCollection MenuItems
        {
            get { return _menuItems; }
        }

        /// <summary>The menu this one is an item of (null for a top menu).</summary>
        internal Menu Parent { get; set; }

        /// <summary>Raised when this menu or any item below it changes.</summary>
        internal event EventHandler Changed;

        /// <summary>Raises Changed here and on every menu above.</summary>
        internal void OnChanged()
        {
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
            if (Parent != null)
            {
                Parent.OnChanged();
            }
        }

        /// <summary>
        /// The items of a menu, in order. Setting an item replaces it.
        /// </summary>
        public class MenuItemCollection : IEnumerable
        {
            private readonly Menu _owner;
            private readonly List<MenuItem> _items = new List<MenuItem>();

            internal MenuItemCollection(Menu owner)
            {
                _owner = owner;
            }

            /// <summary>Number of items.</summary>
            public int Count
            {
                get { return _items.Count; }
            }

            /// <summary>Item at the index; setting it replaces the item.</summary>
            public MenuItem this[int index]
            {
                get { return _items[index]; }
                set
                {
                    MenuItem old = _items[index];
                    if (old != null && old.Parent == _owner)
                    {
                        old.Parent = null;
                    }
                    _items[index] = value;
                    if (value != null)
                    {
                        value.Parent = _owner;
                    }
                    _owner.OnChanged();
                }
            }

            /// <summary>Appends an item.</summary>
            public void Add(MenuItem item)
            {
                _items.Add(item);
                if (item != null)
                {
                    item.Parent = _owner;
                }
                _owner.OnChanged();
            }

            /// <summary>Enumerates the items (a snapshot, so handlers may change the menu).</summary>
            public IEnumerator GetEnumerator()
            {
                return _items.ToArray().GetEnumerator();
            }

            internal MenuItem[] ToArray()
            {
                return _items.ToArray();
            }
        }
    }

    /// <summary>The menu of a command bar: its items are the bar's buttons.</summary>
    public class MainMenu : Menu
    {
    }

    /// <summary>
    /// A context menu shown on tap-and-hold; PopUp is raised just before it is shown.
    /// </summary>
    public class ContextMenu : Menu
    {
        /// <summary>Raised before the menu is shown, so its items can be updated.</summary>
        public event EventHandler PopUp;

        /// <summary>Raises PopUp, then shows the items as a pop-up at a screen point.</summary>
        internal void ShowAt(Swf.Control anchor, Point screenPoint)
        {
            EventHandler handler = PopUp;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
            MenuPopupForm.Open(this, anchor, screenPoint, false);
        }
    }

    /// <summary>
    /// A command-bar button or menu entry. Text "-" is a separator, "" an empty slot.
    /// </summary>
    public class MenuItem : Menu
    {
        private string _text;
        private bool _enabled = true;
        private bool _checked;
        private int _width;
        private bool _dockToRight;

        public MenuItem()
            : this(string.Empty)
        {
        }

        public MenuItem(string text)
        {
            _text = text ?? string.Empty;
        }

        /// <summary>Raised when the item is chosen (enabled items only).</summary>
        public event EventHandler Click;

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value ?? string.Empty;
                OnChanged();
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                OnChanged();
            }
        }

        /// <summary>Shows a check mark on the item.</summary>
        public bool Checked
        {
            get { return _checked; }
            set
            {
                _checked = value;
                OnChanged();
            }
        }

        /// <summary>Button width in pixels on a command bar; 0 = one standard slot.</summary>
        public int Width
        {
            internal get { return _width; }
            set
            {
                _width = value;
                OnChanged();
            }
        }

        /// <summary>Places the button in the group at the right end of the command bar.</summary>
        public bool DockToRight
        {
            internal get { return _dockToRight; }
            set
            {
                _dockToRight = value;
                OnChanged();
            }
        }

        /// <summary>True for a separator or an empty slot: shown as a gap, not a button.</summary>
        internal bool IsGap
        {
            get { return _text.Length == 0 || _text == "-"; }
        }

        /// <summary>Raises Click when the item is enabled.</summary>
        internal void PerformClick()
        {
            EventHandler handler = Click;
            if (_enabled && handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
