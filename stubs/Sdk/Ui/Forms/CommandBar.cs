// Stand-in for the pendant's CommandBar (vendor SDK Tps.Windows.Forms): the row of buttons along the bottom of a view.
using System;
using System.Collections.Generic;
using System.Drawing;
using Swf = System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>
    /// The bottom command bar: one button per item of its MainMenu, left to right, with the
    /// DockToRight items grouped at the right end. "-" and "" items leave a gap. An item with
    /// sub-items opens a pop-up listing them; any other button runs the item's Click.
    /// The buttons are laid out again whenever the menu or one of its items changes.
    /// </summary>
    public class CommandBar : Swf.Control
    {
        /// <summary>A bar holds five standard slots (128 pixels on a 640 wide bar).</summary>
        private const int StandardSlots = 5;
        private readonly List<BarButton> _buttons = new List<BarButton>();
        private MainMenu _menu;

        public CommandBar()
        {
            SetStyle(Swf.ControlStyles.ResizeRedraw, true);
            BackColor = Color.FromArgb(214, 214, 214);
            Font = TpsFont.CommandBarFont;
            Size = new Size(640, 43);
        }

        /// <summary>The menu whose items are the buttons.</summary>
        public MainMenu Menu
        {
            get { return _menu; }
            set
            {
                if (_menu == value)
                {
                    return;
                }
                if (_menu != null)
                {
                    _menu.Changed -= Menu_Changed;
                }
                _menu = value;
                if (_menu != null)
                {
                    _menu.Changed += Menu_Changed;
                }
                RequestLayout();
            }
        }

        /// <summary>Shortcut to Menu.MenuItems (a menu is created when there is none).</summary>
        public global::DRAVEVIO.Robotics.Tps.Windows.Forms.Menu.MenuItemCollection MenuItems
        {
            get
            {
                if (_menu == null)
                {
                    Menu = new MainMenu();
                }
                return _menu.MenuItems;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayoutButtons();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            LayoutButtons();
        }

        protected override void OnPaint(Swf.PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawLine(SystemPens.ControlDark, 0, 0, Width, 0);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _menu != null)
            {
                _menu.Changed -= Menu_Changed;
            }
            base.Dispose(disposing);
        }

        private void Menu_Changed(object sender, EventArgs e)
        {
            RequestLayout();
        }

        /// <summary>Lays out now, or on the GUI thread when called from another thread.</summary>
        private void RequestLayout()
        {
            if (IsDisposed)
            {
                return;
            }
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(new Action(LayoutButtons));
            }
            else
            {
                LayoutButtons();
            }
        }

        /// <summary>
        /// Places one button per item. Buttons are reused (never disposed here), so an item's
        /// Click handler may change the menu while its own button is being clicked.
        /// </summary>
        private void LayoutButtons()
        {
            if (IsDisposed)
            {
                return;
            }
            MenuItem[] items = _menu != null ? _menu.MenuItems.ToArray() : new MenuItem[0];
            int slot = ClientSize.Width / Math.Max(StandardSlots, items.Length);
            int rightGroup = 0;
            foreach (MenuItem item in items)
            {
                if (item != null && item.DockToRight)
                {
                    rightGroup += ItemWidth(item, slot);
                }
            }

            int left = 0;
            int right = ClientSize.Width - rightGroup;
            int used = 0;
            SuspendLayout();
            foreach (MenuItem item in items)
            {
                if (item == null)
                {
                    continue;
                }
                int width = ItemWidth(item, slot);
                int x;
                if (item.DockToRight)
                {
                    x = right;
                    right += width;
                }
                else
                {
                    x = left;
                    left += width;
                }
                if (item.IsGap)
                {
                    continue;
                }
                BarButton button = GetButton(used++);
                button.Tag = item;
                button.Text = item.Text;
                button.Name = item.Text;
                button.Enabled = item.Enabled;
                button.Checked = item.Checked;
                button.Bounds = new Rectangle(x + 1, 2, width - 2, ClientSize.Height - 3);
                button.Visible = true;
            }
            for (int i = used; i < _buttons.Count; i++)
            {
                _buttons[i].Visible = false;
                _buttons[i].Tag = null;
                _buttons[i].Text = string.Empty;
                _buttons[i].Name = string.Empty;
            }
            ResumeLayout();
            Invalidate();
        }

        private static int ItemWidth(MenuItem item, int slot)
        {
            return item.Width > 0 ? item.Width : slot;
        }

        private BarButton GetButton(int index)
        {
            if (index < _buttons.Count)
            {
                return _buttons[index];
            }
            BarButton button = new BarButton();
            button.Click += Button_Click;
            _buttons.Add(button);
            Controls.Add(button);
            return button;
        }

        private void Button_Click(object sender, EventArgs e)
        {
            BarButton button = (BarButton)sender;
            MenuItem item = button.Tag as MenuItem;
            if (item == null)
            {
                return;
            }
            if (item.MenuItems.Count > 0)
            {
                MenuPopupForm.Open(item, this, button.PointToScreen(Point.Empty), true);
            }
            else
            {
                MenuPopupForm.CloseCurrent();
                item.PerformClick();
            }
        }
    }
}
