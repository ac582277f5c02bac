/*
 * Event data holding a Min/Max range and a flag for whether to display those limits.
 */
using System;

namespace DRAVEVIO.Robotics.Processes.Gap
{
    public class NumModeEventArgs : EventArgs
    {
        public bool DisplayLimits;
        public double Min, Max;
    }
}
