// Stand-in: an I/O signal of the virtual controller (EIO.cfg EIO_SIGNAL).
using System;

namespace DRAVEVIO.Robotics.StandIn
{
    /// <summary>An I/O signal (EIO.cfg): DO/DI (0 or 1) or GO/GI (an integer).</summary>
    internal sealed class VSignal
    {
        private readonly string _name;
        private readonly string _type;
        private long _value;

        internal VSignal(string name, string type, long value)
        {
            _name = name;
            _type = type;
            _value = IsDigital ? (value != 0 ? 1 : 0) : value;
        }

        internal string Name { get { return _name; } }
        /// <summary>"DO", "DI", "GO" or "GI".</summary>
        internal string Type { get { return _type; } }
        internal long Value { get { return _value; } }
        /// <summary>True for DO and DI.</summary>
        internal bool IsDigital { get { return _type == "DO" || _type == "DI"; } }

        /// <summary>Sets the value; traces ("set", "reset" or "group value") and raises Changed when it changes.</summary>
        internal void SetValue(long value)
        {
            long newValue = IsDigital ? (value != 0 ? 1 : 0) : value;
            if (IsDigital)
            {
                VirtualController.Trace("signal {0} {1}", _name, newValue != 0 ? "set" : "reset");
            }
            else
            {
                VirtualController.Trace("signal {0} := {1}", _name, newValue);
            }
            if (newValue == _value)
            {
                return;
            }
            _value = newValue;
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        internal event EventHandler Changed;
    }
}
