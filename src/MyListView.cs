/*
 * List view that draws connector marks next to items whose text starts with DefaultArrowSymbol, a
 * run of spaces that leaves room for the drawing. Visible items are walked from the bottom up to
 * TopItem. Within each run of consecutive marked items, the lowest item draws a vertical stub from
 * its top to its middle, and the others draw full-height lines, so together they form one line
 * down the run. Every marked item also gets a horizontal tick ending in a 3x3 dot.
 */
using System;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System.Windows.Forms;
using System.Drawing;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Processes.Gap
{
    public class MyListView : DRAVEVIO.Robotics.Tps.Windows.Forms.ListView
    {
        public static readonly string DefaultArrowSymbol = "      ";

        private SolidBrush _arrowBrush;
        private Pen _arrowPen;

        public Color ArrowColor
        {
            get { return _arrowPen.Color; }
            // Setting both colors keeps the lines and dots the same. Both start as the ForeColor
            // at construction and do not follow later ForeColor changes.
            set { _arrowPen.Color = _arrowBrush.Color = value; }
        }

        public MyListView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            _arrowPen = new Pen(ForeColor);
            _arrowBrush = new SolidBrush(ForeColor);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (_arrowPen != null && _arrowBrush != null)
            {
                bool first = true;
                // Only items from TopItem downward are visited, so items scrolled above the view
                // are skipped. The Count check stops the loop on an empty list.
                for (int i = Items.Count - 1; i >= Items.IndexOf(TopItem) && Items.Count > 0; i--)
                {
                    DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem item = Items[i];
                    if (item.Text.StartsWith(DefaultArrowSymbol))
                    {
                        // For example, with a row height of 20: hll = 10 and hl = 5. The vertical
                        // line is at Left + 5, the tick runs from Left + 5 to Left + 10 at Top +
                        // 10, and the dot fills Left + 12..14, Top + 9..11.
                        int hll = (item.Bounds.Height / 2);
                        int hl = hll / 2;
                        // first is true for the lowest item of each run, because any unmarked item
                        // above it sets first back to true.
                        if (first)
                        {
                            if (!item.Bounds.IsEmpty)
                                e.Graphics.DrawLine(_arrowPen, item.Bounds.Left + hl, item.Bounds.Top, item.Bounds.Left + hl, item.Bounds.Top + hll);
                            first = false;
                        }
                        else
                        {
                            if (!item.Bounds.IsEmpty)
                                e.Graphics.DrawLine(_arrowPen, item.Bounds.Left + hl, item.Bounds.Top, item.Bounds.Left + hl, item.Bounds.Bottom);
                        }

                        if (!item.Bounds.IsEmpty)
                        {
                            e.Graphics.DrawLine(_arrowPen, item.Bounds.Left + hl, item.Bounds.Top + hll, item.Bounds.Left + hl * 2, item.Bounds.Top + hll);
                            e.Graphics.FillRectangle(_arrowBrush, item.Bounds.Left + hl * 2 + 2, item.Bounds.Top + hll - 1, 3, 3);
                        }
                    }
                    else
                        first = true;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (_arrowPen != null)
                {
                    _arrowPen.Dispose();
                    // Nulling the pen and brush makes OnPaint skip the connector drawing after
                    // disposal.
                    _arrowPen = null;
                }
                if (_arrowBrush != null)
                {
                    _arrowBrush.Dispose();
                    _arrowBrush = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
