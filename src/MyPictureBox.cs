/*
 * Picture box with a one-pixel black border that, while no Image is set, draws its Text centered
 * horizontally. Text and Font are public fields declared here; they hide Control's properties of
 * the same names, and only these fields are used for drawing.
 */
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System.Windows.Forms;
using System.Drawing;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using PictureBox = System.Windows.Forms.PictureBox;

namespace DRAVEVIO.Robotics.Processes.Gap
{
    public class MyPictureBox : PictureBox
    {
        private SolidBrush _textBrush;
        private Pen _borderPen;

        public string Text;
        public Font Font;

        public MyPictureBox()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            _textBrush = new SolidBrush(Color.Black);
            _borderPen = new Pen(Color.Black);

            Text = "";
            Font = TpsFont.Font10b;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (Image == null && _textBrush != null)
            {
                SizeF size = e.Graphics.MeasureString(Text, Font);
                // x centers the measured text width, and y is fixed at Height / 2 - 5 whatever the
                // font height; for example, Height 40 gives y = 15.
                e.Graphics.DrawString(Text, Font, _textBrush, (Width - size.Width)/2, Height / 2 - 5);
            }
            if (_borderPen != null)
            {
                e.Graphics.DrawRectangle(_borderPen, 0, 0, Width - 1, Height - 1);
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (_textBrush != null)
                {
                    _textBrush.Dispose();
                    // Nulling the brush and pen after disposal makes OnPaint skip the text and
                    // border.
                    _textBrush = null;
                }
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
    }
}
