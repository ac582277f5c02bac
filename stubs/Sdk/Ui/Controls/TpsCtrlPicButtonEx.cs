// Stand-in for the vendor SDK's TpsCtrlPicButtonEx: a picture button (96x96 icon) of the pendant.
using System;
using System.Drawing;
using Swf = System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// A picture button: draws UpImage, or DownImage while pressed, scaled to the button; Click
    /// is the ordinary control click. Without images it draws a plain raised frame.
    /// </summary>
    public class TpsCtrlPicButtonEx : Swf.Control
    {
        private Image _upImage;
        private Image _downImage;
        private bool _pressed;

        public TpsCtrlPicButtonEx()
        {
            SetStyle(Swf.ControlStyles.UserPaint | Swf.ControlStyles.AllPaintingInWmPaint
                | Swf.ControlStyles.OptimizedDoubleBuffer | Swf.ControlStyles.ResizeRedraw, true);
            SetStyle(Swf.ControlStyles.StandardDoubleClick, false);
            Size = new Size(96, 96);
        }

        /// <summary>The image of the released button (null when not set).</summary>
        public Image UpImage
        {
            get { return _upImage; }
            set
            {
                _upImage = value;
                Invalidate();
            }
        }

        /// <summary>The image of the pressed button.</summary>
        public Image DownImage
        {
            get { return _downImage; }
            set
            {
                _downImage = value;
                Invalidate();
            }
        }

        protected override void OnMouseDown(Swf.MouseEventArgs e)
        {
            base.OnMouseDown(e);
            SetPressed(e.Button == Swf.MouseButtons.Left);
        }

        protected override void OnMouseUp(Swf.MouseEventArgs e)
        {
            base.OnMouseUp(e);
            SetPressed(false);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            SetPressed(false);
        }

        protected override void OnPaint(Swf.PaintEventArgs e)
        {
            Image image = _pressed && _downImage != null ? _downImage : _upImage;
            if (image != null)
            {
                e.Graphics.DrawImage(image, ClientRectangle);
            }
            else
            {
                Swf.ControlPaint.DrawButton(e.Graphics, ClientRectangle, _pressed ? Swf.ButtonState.Pushed : Swf.ButtonState.Normal);
            }
            base.OnPaint(e);
        }

        private void SetPressed(bool pressed)
        {
            if (_pressed != pressed)
            {
                _pressed = pressed;
                Invalidate();
            }
        }
    }
}
