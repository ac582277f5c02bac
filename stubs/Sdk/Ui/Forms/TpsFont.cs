// Stand-in for the vendor SDK's TpsFont: the standard pendant fonts.
using System.Drawing;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>
    /// The standard pendant fonts, by point size and weight (b = bold). The instances are shared:
    /// callers must not dispose them.
    /// </summary>
    public static class TpsFont
    {
        private static readonly Font _font8b = Create(8f, true);
        private static readonly Font _font9 = Create(9f, false);
        private static readonly Font _font10b = Create(10f, true);
        private static readonly Font _font11b = Create(11f, true);
        private static readonly Font _font12b = Create(12f, true);
        private static readonly Font _font13 = Create(13f, false);
        private static readonly Font _font13b = Create(13f, true);
        private static readonly Font _font14b = Create(14f, true);
        private static readonly Font _captionFont = Create(11f, true);
        private static readonly Font _commandBarFont = Create(10f, false);

        public static Font Font8b
        {
            get { return _font8b; }
        }

        public static Font Font9
        {
            get { return _font9; }
        }

        public static Font Font10b
        {
            get { return _font10b; }
        }

        public static Font Font11b
        {
            get { return _font11b; }
        }

        public static Font Font12b
        {
            get { return _font12b; }
        }

        public static Font Font13
        {
            get { return _font13; }
        }

        public static Font Font13b
        {
            get { return _font13b; }
        }

        public static Font Font14b
        {
            get { return _font14b; }
        }

        /// <summary>Font of captions and headings.</summary>
        public static Font CaptionFont
        {
            get { return _captionFont; }
        }

        /// <summary>Font of the command-bar buttons.</summary>
        public static Font CommandBarFont
        {
            get { return _commandBarFont; }
        }

        private static Font Create(float points, bool bold)
        {
            return new Font(FontFamily.GenericSansSerif, points, bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Point);
        }
    }
}
