// Stand-in for the vendor SDK's TpsCtrlNumPadWrapper: the pendant's on-screen numeric pad bound to a text box.
using System;
using System.Drawing;
using Swf = System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// The numeric pad, a child control of the view (Name "TpsCtrlNumPadWrapper"). Its keys
    /// ("0".."9", "-", ".", "&lt;-") edit Target directly (replacing its selection), so
    /// Target.Text always holds the typed value. "OK" sets DialogResult OK and raises Closed,
    /// "Cancel" sets Cancel and raises Closed; the owner hides the pad. With DisplayLimits the pad
    /// shows Min and Max. "-" and "." work only when EnableSign and EnablePoint are set.
    /// </summary>
    public class TpsCtrlNumPadWrapper : Swf.Control
    {
        private const int KeyWidth = 58;
        private const int KeyHeight = 40;
        private readonly Swf.Label _limitLabel;
        private readonly Swf.Button _signKey;
        private readonly Swf.Button _pointKey;
        private Swf.Control _target;
        private bool _displayLimits;
        private double _min;
        private double _max;
        private Swf.DialogResult _dialogResult = Swf.DialogResult.None;

        public TpsCtrlNumPadWrapper()
        {
            Name = "TpsCtrlNumPadWrapper";
            BackColor = Color.FromArgb(214, 214, 214);
            Size = new Size(3 * KeyWidth + 16, 5 * KeyHeight + 40);

            _limitLabel = new Swf.Label();
            _limitLabel.Name = "Limits";
            _limitLabel.Bounds = new Rectangle(4, 4, Width - 8, 24);
            _limitLabel.Visible = false;
            Controls.Add(_limitLabel);

            string[] keys = { "7", "8", "9", "4", "5", "6", "1", "2", "3", "-", "0", "." };
            for (int i = 0; i < keys.Length; i++)
            {
                AddKey(keys[i], i % 3, i / 3, Key_Click);
            }
            _signKey = (Swf.Button)Controls["-"];
            _pointKey = (Swf.Button)Controls["."];
            _signKey.Enabled = false;
            _pointKey.Enabled = false;
            AddKey("<-", 0, 4, Backspace_Click);
            AddKey("OK", 1, 4, delegate { Close(Swf.DialogResult.OK); });
            AddKey("Cancel", 2, 4, delegate { Close(Swf.DialogResult.Cancel); });
        }

        /// <summary>Raised when OK or Cancel is pressed.</summary>
        public event EventHandler Closed;

        /// <summary>The edited control (a text box); its Text holds the value.</summary>
        public Swf.Control Target
        {
            get { return _target; }
            set { _target = value; }
        }

        /// <summary>Font of the Min/Max display.</summary>
        public Font LimitFont
        {
            internal get { return _limitLabel.Font; }
            set { _limitLabel.Font = value; }
        }

        /// <summary>Enables the "-" key.</summary>
        public bool EnableSign
        {
            internal get { return _signKey.Enabled; }
            set { _signKey.Enabled = value; }
        }

        /// <summary>Enables the "." key.</summary>
        public bool EnablePoint
        {
            internal get { return _pointKey.Enabled; }
            set { _pointKey.Enabled = value; }
        }

        /// <summary>Shows Min and Max above the keys.</summary>
        public bool DisplayLimits
        {
            get { return _displayLimits; }
            set
            {
                _displayLimits = value;
                UpdateLimits();
            }
        }

        public double Min
        {
            internal get { return _min; }
            set
            {
                _min = value;
                UpdateLimits();
            }
        }

        public double Max
        {
            internal get { return _max; }
            set
            {
                _max = value;
                UpdateLimits();
            }
        }

        /// <summary>OK when the value was accepted, Cancel when not, None while open.</summary>
        public Swf.DialogResult DialogResult
        {
            get { return _dialogResult; }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
            {
                _dialogResult = Swf.DialogResult.None;
            }
        }

        private void AddKey(string text, int column, int row, EventHandler click)
        {
            Swf.Button key = new Swf.Button();
            key.Name = text;
            key.Text = text;
            key.Bounds = new Rectangle(8 + column * KeyWidth, 32 + row * KeyHeight, KeyWidth - 4, KeyHeight - 4);
            key.Click += click;
            Controls.Add(key);
        }

        private void UpdateLimits()
        {
            _limitLabel.Text = string.Format("Min: {0}   Max: {1}", _min, _max);
            _limitLabel.Visible = _displayLimits;
        }

        private void Key_Click(object sender, EventArgs e)
        {
            string key = ((Swf.Control)sender).Text;
            Swf.TextBoxBase box = _target as Swf.TextBoxBase;
            if (box != null)
            {
                box.SelectedText = key;
            }
            else if (_target != null)
            {
                _target.Text += key;
            }
            FocusTarget();
        }

        private void Backspace_Click(object sender, EventArgs e)
        {
            Swf.TextBoxBase box = _target as Swf.TextBoxBase;
            if (box != null)
            {
                int start = box.SelectionStart;
                if (box.SelectionLength > 0)
                {
                    box.SelectedText = string.Empty;
                }
                else if (start > 0)
                {
                    box.Text = box.Text.Remove(start - 1, 1);
                    box.SelectionStart = start - 1;
                }
            }
            else if (_target != null && _target.Text.Length > 0)
            {
                _target.Text = _target.Text.Substring(0, _target.Text.Length - 1);
            }
            FocusTarget();
        }

        private void Close(Swf.DialogResult result)
        {
            _dialogResult = result;
            EventHandler handler = Closed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void FocusTarget()
        {
            if (_target != null && _target.CanFocus)
            {
                _target.Focus();
            }
        }
    }
}
