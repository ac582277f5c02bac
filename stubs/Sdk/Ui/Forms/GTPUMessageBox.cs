// Stand-in for the vendor SDK's GTPUMessageBox: the pendant's non-blocking message box that answers through a callback.
using System;
using System.Collections.Generic;
using System.Drawing;
using Swf = System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>Callback of GTPUMessageBox, called once the box is closed.</summary>
    public delegate void MessageBoxEventHandler(object sender, MessageBoxEventArgs e);

    /// <summary>The answer of a GTPUMessageBox.</summary>
    public class MessageBoxEventArgs : EventArgs
    {
        private readonly Swf.DialogResult _dialogResult;
        private readonly object _state;

        internal MessageBoxEventArgs(Swf.DialogResult dialogResult, object state)
        {
            _dialogResult = dialogResult;
            _state = state;
        }

        /// <summary>The button pressed.</summary>
        public Swf.DialogResult DialogResult
        {
            get { return _dialogResult; }
        }

        /// <summary>The state object passed to Show.</summary>
        public object State
        {
            get { return _state; }
        }
    }

    /// <summary>
    /// The pendant message box. Show returns at once; the box is a non-modal window (form Name
    /// "GTPUMessageBox", one button per answer with Name and Text "OK", "Cancel", "Yes", "No",
    /// "Abort", "Retry" or "Ignore"). A button closes it and calls the callback with the answer
    /// and the state. Closing the window otherwise answers Cancel (No for Yes/No, OK for OK).
    /// </summary>
    public class GTPUMessageBox
    {
        internal const string FormName = "GTPUMessageBox";
        private readonly MessageBoxEventHandler _callback;
        private readonly object _state;
        private Swf.DialogResult _result;

        private GTPUMessageBox(MessageBoxEventHandler callback, object state)
        {
            _callback = callback;
            _state = state;
        }

        /// <summary>Shows a text with an OK button.</summary>
        public static GTPUMessageBox Show(Swf.Control owner, MessageBoxEventHandler callback, string text)
        {
            return Show(owner, callback, text, string.Empty, Swf.MessageBoxIcon.None, Swf.MessageBoxButtons.OK, null);
        }

        /// <summary>Shows a text with caption, icon and buttons; owner and callback may be null.</summary>
        public static GTPUMessageBox Show(Swf.Control owner, MessageBoxEventHandler callback, string text, string caption, Swf.MessageBoxIcon icon, Swf.MessageBoxButtons buttons)
        {
            return Show(owner, callback, text, caption, icon, buttons, null);
        }

        /// <summary>As above; state comes back in MessageBoxEventArgs.State.</summary>
        public static GTPUMessageBox Show(Swf.Control owner, MessageBoxEventHandler callback, string text, string caption, Swf.MessageBoxIcon icon, Swf.MessageBoxButtons buttons, object state)
        {
            GTPUMessageBox box = new GTPUMessageBox(callback, state);
            PopupSupport.RunOnGuiThread(owner, delegate { box.Open(owner, text, caption, icon, buttons); });
            return box;
        }

        private void Open(Swf.Control owner, string text, string caption, Swf.MessageBoxIcon icon, Swf.MessageBoxButtons buttons)
        {
            List<Swf.DialogResult> answers = Answers(buttons);
            _result = DefaultAnswer(answers);

            Font font = TpsFont.Font9;
            int textWidth = 360;
            Size textSize = Swf.TextRenderer.MeasureText(text ?? string.Empty, font, new Size(textWidth, 0), Swf.TextFormatFlags.WordBreak);
            int textHeight = Math.Max(40, textSize.Height + 8);
            PendantDialogForm form = new PendantDialogForm(FormName, caption, new Size(440, textHeight + 70));

            Image iconImage = IconImage(icon);
            if (iconImage != null)
            {
                Swf.PictureBox picture = new Swf.PictureBox();
                picture.Image = iconImage;
                picture.Bounds = new Rectangle(12, 12, 32, 32);
                form.Controls.Add(picture);
            }
            Swf.Label label = new Swf.Label();
            label.Name = "MessageText";
            label.Text = text ?? string.Empty;
            label.Font = font;
            label.Bounds = new Rectangle(56, 12, textWidth + 8, textHeight);
            form.Controls.Add(label);

            int x = form.ClientSize.Width - answers.Count * 96 - 6;
            foreach (Swf.DialogResult answer in answers)
            {
                Swf.DialogResult chosen = answer;
                form.AddButton(answer.ToString(), new Rectangle(x, form.ClientSize.Height - 44, 90, 34), delegate
                {
                    _result = chosen;
                    form.Close();
                });
                x += 96;
            }
            form.FormClosed += delegate { OnClosed(); };
            PopupSupport.ShowCentred(form, owner);
        }

        private void OnClosed()
        {
            if (_callback != null)
            {
                _callback(this, new MessageBoxEventArgs(_result, _state));
            }
        }

        private static List<Swf.DialogResult> Answers(Swf.MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case Swf.MessageBoxButtons.OKCancel:
                    return new List<Swf.DialogResult> { Swf.DialogResult.OK, Swf.DialogResult.Cancel };
                case Swf.MessageBoxButtons.AbortRetryIgnore:
                    return new List<Swf.DialogResult> { Swf.DialogResult.Abort, Swf.DialogResult.Retry, Swf.DialogResult.Ignore };
                case Swf.MessageBoxButtons.YesNoCancel:
                    return new List<Swf.DialogResult> { Swf.DialogResult.Yes, Swf.DialogResult.No, Swf.DialogResult.Cancel };
                case Swf.MessageBoxButtons.YesNo:
                    return new List<Swf.DialogResult> { Swf.DialogResult.Yes, Swf.DialogResult.No };
                case Swf.MessageBoxButtons.RetryCancel:
                    return new List<Swf.DialogResult> { Swf.DialogResult.Retry, Swf.DialogResult.Cancel };
                default:
                    return new List<Swf.DialogResult> { Swf.DialogResult.OK };
            }
        }

        /// <summary>The answer when the window is closed without a button.</summary>
        private static Swf.DialogResult DefaultAnswer(List<Swf.DialogResult> answers)
        {
            if (answers.Contains(Swf.DialogResult.Cancel))
            {
                return Swf.DialogResult.Cancel;
            }
            return answers[answers.Count - 1];
        }

        private static Image IconImage(Swf.MessageBoxIcon icon)
        {
            switch (icon)
            {
                case Swf.MessageBoxIcon.Hand:
                    return SystemIcons.Error.ToBitmap();
                case Swf.MessageBoxIcon.Question:
                    return SystemIcons.Question.ToBitmap();
                case Swf.MessageBoxIcon.Exclamation:
                    return SystemIcons.Warning.ToBitmap();
                case Swf.MessageBoxIcon.Asterisk:
                    return SystemIcons.Information.ToBitmap();
                default:
                    return null;
            }
        }
    }
}
