// Stand-in for the vendor SDK's AlphaPad: the pendant's non-blocking on-screen keyboard.
using System;
using System.ComponentModel;
using System.Drawing;
using Swf = System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>
    /// The on-screen keyboard. ShowMe opens a non-modal window (form Name "AlphaPad") with a text
    /// box (Name "AlphaPadText") preset from SelectedText, and buttons "OK" and "Cancel".
    /// A button sets DialogResult and raises Closing; Cancel = true there keeps the pad open,
    /// otherwise it closes and raises Closed. The pad can be shown again after closing.
    /// </summary>
    public class AlphaPad : Swf.Control, IPopupHost
    {
        internal const string FormName = "AlphaPad";
        private PendantDialogForm _form;
        private Swf.TextBox _textBox;
        private string _selectedText = string.Empty;
        private Swf.DialogResult _dialogResult = Swf.DialogResult.None;
        private bool _closingByButton;

        public AlphaPad()
        {
            Size = new Size(520, 130);
        }

        /// <summary>Raised when OK or Cancel is pressed; Cancel = true keeps the pad open.</summary>
        public event CancelEventHandler Closing;

        /// <summary>Raised after the pad has closed.</summary>
        public event EventHandler Closed;

        /// <summary>The text: the initial text before ShowMe, the typed text afterwards.</summary>
        public string SelectedText
        {
            get { return _textBox != null && !_textBox.IsDisposed ? _textBox.Text : _selectedText; }
            set
            {
                _selectedText = value ?? string.Empty;
                if (_textBox != null && !_textBox.IsDisposed)
                {
                    _textBox.Text = _selectedText;
                    _textBox.SelectionStart = _selectedText.Length;
                }
            }
        }

        /// <summary>OK when the text was accepted, Cancel otherwise.</summary>
        public Swf.DialogResult DialogResult
        {
            get { return _dialogResult; }
        }

        Swf.Form IPopupHost.PopupForm
        {
            get { return _form != null && !_form.IsDisposed ? _form : null; }
        }

        /// <summary>Opens the pad over the parent's window.</summary>
        public void ShowMe(Swf.Control parent)
        {
            if (_form != null && !_form.IsDisposed)
            {
                _form.BringToFront();
                return;
            }
            _dialogResult = Swf.DialogResult.None;
            PendantDialogForm form = new PendantDialogForm(FormName, string.Empty, Size);
            _textBox = new Swf.TextBox();
            _textBox.Name = "AlphaPadText";
            _textBox.Font = TpsFont.Font13;
            _textBox.Bounds = new Rectangle(10, 12, Width - 20, 30);
            _textBox.Text = _selectedText;
            form.Controls.Add(_textBox);
            form.AcceptButton = form.AddButton("OK", new Rectangle(Width - 200, Height - 46, 90, 36), delegate { Answer(Swf.DialogResult.OK); });
            form.AddButton("Cancel", new Rectangle(Width - 100, Height - 46, 90, 36), delegate { Answer(Swf.DialogResult.Cancel); });
            form.FormClosing += Form_FormClosing;
            form.FormClosed += Form_FormClosed;
            _form = form;
            PopupSupport.ShowCentred(form, parent);
            _textBox.Focus();
            _textBox.SelectAll();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _form != null && !_form.IsDisposed)
            {
                _form.FormClosing -= Form_FormClosing;
                _form.FormClosed -= Form_FormClosed;
                _form.Dispose();
            }
            _form = null;
            base.Dispose(disposing);
        }

        /// <summary>A button: set the result, ask Closing, then close unless cancelled.</summary>
        private void Answer(Swf.DialogResult result)
        {
            _dialogResult = result;
            _selectedText = SelectedText;
            CancelEventArgs args = new CancelEventArgs();
            CancelEventHandler handler = Closing;
            if (handler != null)
            {
                handler(this, args);
            }
            if (args.Cancel || _form == null)
            {
                return;
            }
            _closingByButton = true;
            _form.Close();
        }

        /// <summary>Closing the window itself counts as Cancel.</summary>
        private void Form_FormClosing(object sender, Swf.FormClosingEventArgs e)
        {
            if (_closingByButton)
            {
                return;
            }
            _dialogResult = Swf.DialogResult.Cancel;
            _selectedText = SelectedText;
            CancelEventArgs args = new CancelEventArgs();
            CancelEventHandler handler = Closing;
            if (handler != null)
            {
                handler(this, args);
            }
            e.Cancel = args.Cancel;
        }

        private void Form_FormClosed(object sender, Swf.FormClosedEventArgs e)
        {
            _selectedText = SelectedText;
            _closingByButton = false;
            _form = null;
            _textBox = null;
            EventHandler handler = Closed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
