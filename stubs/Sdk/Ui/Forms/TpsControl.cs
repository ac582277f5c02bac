// Stand-in for the vendor SDK's TpsControl, the base of every pendant view and panel.
using Swf = System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>
    /// Base of every pendant view and panel: a plain control with a switch that lets a view
    /// mute its own events.
    /// </summary>
    public class TpsControl : Swf.Control
    {
        private bool _isEventEnabled = true;

        /// <summary>When false the control's own events are suppressed (default true).</summary>
        public bool IsEventEnabled
        {
            get { return _isEventEnabled; }
            set { _isEventEnabled = value; }
        }
    }
}
