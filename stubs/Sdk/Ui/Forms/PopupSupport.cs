// Stand-in helpers for the pendant's pop-up windows (message box, pads, file dialog, menu pop-ups); internal only.
using System;
using System.Drawing;
using Swf = System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>A control that shows its content in a top-level form while it is open.</summary>
    internal interface IPopupHost
    {
        /// <summary>The open form, or null.</summary>
        Swf.Form PopupForm { get; }
    }

    /// <summary>Thread marshalling and placement of the pop-up windows.</summary>
    internal static class PopupSupport
    {
        /// <summary>
        /// Runs the action on the GUI thread: the owner's, or that of the first open form.
        /// </summary>
        internal static void RunOnGuiThread(Swf.Control owner, Action action)
        {
            Swf.Control gui = owner;
            if (gui == null || gui.IsDisposed || !gui.IsHandleCreated)
            {
                gui = Swf.Application.OpenForms.Count > 0 ? Swf.Application.OpenForms[0] : null;
            }
            if (gui != null && !gui.IsDisposed && gui.IsHandleCreated && gui.InvokeRequired)
            {
                gui.Invoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>The visible top-level form that owns the control (or the pad it stands for), or null.</summary>
        internal static Swf.Form FindOwnerForm(Swf.Control owner)
        {
            if (owner == null || owner.IsDisposed)
            {
                return null;
            }
            IPopupHost host = owner as IPopupHost;
            Swf.Form form = host != null ? host.PopupForm : null;
            if (form == null)
            {
                form = owner.TopLevelControl as Swf.Form ?? owner.FindForm();
            }
            return form != null && !form.IsDisposed && form.Visible ? form : null;
        }

        /// <summary>Shows a form non-modally, centred over the owner's form (or the screen).</summary>
        internal static void ShowCentred(Swf.Form form, Swf.Control owner)
        {
            Swf.Form ownerForm = FindOwnerForm(owner);
            Rectangle area = ownerForm != null
                ? ownerForm.Bounds
                : Swf.Screen.PrimaryScreen.WorkingArea;
            form.StartPosition = Swf.FormStartPosition.Manual;
            form.Location = new Point(
                area.Left + Math.Max(0, (area.Width - form.Width) / 2),
                area.Top + Math.Max(0, (area.Height - form.Height) / 2));
            Show(form, ownerForm);
        }

        /// <summary>Shows a form non-modally with an owner when there is one.</summary>
        internal static void Show(Swf.Form form, Swf.Form ownerForm)
        {
            if (ownerForm != null && ownerForm != form)
            {
                form.Show(ownerForm);
            }
            else
            {
                form.Show();
            }
            form.BringToFront();
        }
    }

    /// <summary>
    /// Base of the pendant's dialog windows: fixed border, not in the task bar, and buttons
    /// whose Name and Text are the answer's name.
    /// </summary>
    internal class PendantDialogForm : Swf.Form
    {
        internal PendantDialogForm(string name, string caption, Size clientSize)
        {
            Name = name;
            Text = caption ?? string.Empty;
            FormBorderStyle = Swf.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = Swf.FormStartPosition.Manual;
            Font = TpsFont.Font9;
            ClientSize = clientSize;
        }

        /// <summary>Adds a button named and labelled with the text.</summary>
        internal Swf.Button AddButton(string text, Rectangle bounds, EventHandler click)
        {
            Swf.Button button = new Swf.Button();
            button.Name = text;
            button.Text = text;
            button.Bounds = bounds;
            button.Click += click;
            Controls.Add(button);
            return button;
        }
    }

    /// <summary>A push button that can show a check mark (checked menu items).</summary>
    internal class BarButton : Swf.Button
    {
        private bool _checked;

        internal bool Checked
        {
            get { return _checked; }
            set
            {
                if (_checked != value)
                {
                    _checked = value;
                    Padding = value ? new Swf.Padding(18, 0, 0, 0) : Swf.Padding.Empty;
                    Invalidate();
                }
            }
        }

        protected override void OnPaint(Swf.PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_checked)
            {
                int y = Height / 2;
                using (Pen pen = new Pen(Enabled ? ForeColor : SystemColors.GrayText, 2f))
                {
                    e.Graphics.DrawLines(pen, new[] { new Point(6, y), new Point(9, y + 4), new Point(16, y - 5) });
                }
            }
        }
    }

    /// <summary>
    /// The pop-up that lists the items of a menu (sub-items of a command-bar button, or a
    /// context menu) as a column of buttons. Form Name "MenuPopup"; choosing an item closes it
    /// and runs the item's Click.
    /// </summary>
    internal sealed class MenuPopupForm : Swf.Form
    {
        internal const string FormName = "MenuPopup";
        private const int ItemHeight = 36;
        private const int SeparatorHeight = 8;
        private static MenuPopupForm _current;
        private bool _wasActivated;

        private MenuPopupForm(Menu menu, Font font)
        {
            Name = FormName;
            FormBorderStyle = Swf.FormBorderStyle.FixedSingle;
            ControlBox = false;
            Text = string.Empty;
            ShowInTaskbar = false;
            StartPosition = Swf.FormStartPosition.Manual;
            Font = font;

            MenuItem[] items = menu.MenuItems.ToArray();
            int width = 160;
            foreach (MenuItem item in items)
            {
                width = Math.Max(width, Math.Max(item.Width, Swf.TextRenderer.MeasureText(item.Text, font).Width + 40));
            }
            int y = 0;
            foreach (MenuItem item in items)
            {
                if (item.Text == "-")
                {
                    y += SeparatorHeight;
                    continue;
                }
                BarButton button = new BarButton();
                button.Text = item.Text;
                button.Name = item.Text;
                button.Enabled = item.Enabled;
                button.Checked = item.Checked;
                button.Tag = item;
                button.Bounds = new Rectangle(0, y, width, ItemHeight);
                button.Click += Item_Click;
                Controls.Add(button);
                y += ItemHeight;
            }
            ClientSize = new Size(width, Math.Max(y, ItemHeight / 2));
        }

        /// <summary>
        /// Opens the pop-up for the menu's items at a screen point: its top-left there, or
        /// (above) its bottom-left there. Closes any other menu pop-up.
        /// </summary>
        internal static void Open(Menu menu, Swf.Control anchor, Point screenPoint, bool above)
        {
            CloseCurrent();
            Font font = anchor != null ? anchor.Font : TpsFont.CommandBarFont;
            MenuPopupForm popup = new MenuPopupForm(menu, font);
            Rectangle screen = Swf.Screen.PrimaryScreen.Bounds;
            int x = Math.Max(screen.Left, Math.Min(screenPoint.X, screen.Right - popup.Width));
            int y = above ? screenPoint.Y - popup.Height : screenPoint.Y;
            y = Math.Max(screen.Top, Math.Min(y, screen.Bottom - popup.Height));
            popup.Location = new Point(x, y);
            _current = popup;
            PopupSupport.Show(popup, anchor != null ? anchor.FindForm() : null);
        }

        /// <summary>Closes the open menu pop-up, if any.</summary>
        internal static void CloseCurrent()
        {
            MenuPopupForm current = _current;
            _current = null;
            if (current != null && !current.IsDisposed)
            {
                current.Close();
            }
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            _wasActivated = true;
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            // A tap outside closes the pop-up (only once it really had the focus).
            if (_wasActivated && !IsDisposed)
            {
                BeginInvoke(new Action(CloseIfCurrent));
            }
        }

        private void CloseIfCurrent()
        {
            if (_current == this)
            {
                CloseCurrent();
            }
        }

        private void Item_Click(object sender, EventArgs e)
        {
            Swf.Control button = (Swf.Control)sender;
            MenuItem item = (MenuItem)button.Tag;
            if (item.MenuItems.Count > 0)
            {
                // A nested menu opens beside this one (which closes).
                Open(item, null, button.PointToScreen(new Point(button.Width, 0)), false);
                return;
            }
            CloseCurrent();
            item.PerformClick();
        }
    }
}
