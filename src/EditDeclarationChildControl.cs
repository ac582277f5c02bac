/*
 * Fixed-size bordered panel used as an in-place dialog. ShowMe adds it to a parent's Controls,
 * brings it to the front and makes it visible. CloseMe raises Closing, which may cancel the close,
 * then removes the panel from its parent and raises Closed. Subclasses set DialogResult before
 * calling CloseMe, and ShowMe resets it to OK on every showing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System.ComponentModel;

namespace DRAVEVIO.Robotics.Processes.Gap
{
    internal class EditDeclarationChildControl : TpsControl
    {
        private DialogResult _dialogResult = DialogResult.OK;
        private Pen _borderPen;

        public DialogResult DialogResult
        {
            get { return _dialogResult; }
            set { _dialogResult = value; }
        }
        public event EventHandler Closed;
        public event CancelEventHandler Closing;

        public EditDeclarationChildControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The size is 230x265, so the location works out to (640 - 230, 390 - 265 - 43) = (410,
        /// 82).
        /// </summary>
        private void InitializeComponent()
        {
            _borderPen = new Pen(Color.Black);
            this.SuspendLayout();
            this.Size = new Size(230, 265);
            this.Location = new Point(640 - this.Width, 390 - this.Height - 43);
            this.ResumeLayout(false);
        }

        #region Event stuff

        protected void OnClosed(object sender, EventArgs e)
        {
            // Both events are raised only while IsEventEnabled is true.
            if (IsEventEnabled && Closed != null)
                Closed(sender, e);
        }

        protected void OnClosing(object sender, CancelEventArgs e)
        {
            if (IsEventEnabled && Closing != null)
                Closing(sender, e);
        }

        #endregion

        #region Overrides

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (_borderPen != null)
                {
                    _borderPen.Dispose();
                    _borderPen = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_borderPen != null)
            {
                // The rectangle uses Width - 1 and Height - 1 so that its right and bottom edges
                // fall inside the control.
                e.Graphics.DrawRectangle(_borderPen, 0, 0, Width - 1, Height - 1);
            }
        }

        #endregion

        #region New stuff
        public void ShowMe(Control parent)
        {
            _dialogResult = DialogResult.OK;
            // Removing the panel before adding it again means it is attached to the parent only
            // once, however often ShowMe is called.
            if (parent.Controls.Contains(this))
                parent.Controls.Remove(this);
            parent.Controls.Add(this);
            this.BringToFront();
            // base.Show is needed because the Show declared below is empty and hides the inherited
            // one.
            base.Show();
        }

        public void CloseMe()
        {
            // If the panel was never shown, or is already closed, this returns without raising
            // either event.
            if (Parent == null) return;

            CancelEventArgs e = new CancelEventArgs(false);
            OnClosing(this, e);
            if (!e.Cancel)
            {
                Parent.Controls.Remove(this);
                OnClosed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Show and Hide do nothing on this type, so callers must use ShowMe and CloseMe.
        /// </summary>
        public void Show()
        {
        }

        public void Hide()
        {

        }


        #endregion
    }
}
