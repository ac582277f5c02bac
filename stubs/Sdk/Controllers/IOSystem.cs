// Stand-in: the SDK's I/O system domain (signals by name, their values and change events), as views
// on the virtual controller's signals.
using System;
using DRAVEVIO.Robotics.StandIn;

namespace DRAVEVIO.Robotics.Controllers.IOSystemDomain
{
    /// <summary>Handler of Signal.Changed.</summary>
    public delegate void SignalChangedEventHandler(object sender, SignalChangedEventArgs e);

    /// <summary>The I/O system of a Controller.</summary>
    public class IOSystem
    {
        private readonly VirtualController _controller;

        internal IOSystem(VirtualController controller)
        {
            _controller = controller;
        }

        /// <summary>A new handle on the signal: DigitalSignal (DO/DI) or GroupSignal (GO/GI); null when missing.</summary>
        public Signal GetSignal(string name)
        {
            VSignal signal = _controller.GetSignal(name);
            if (signal == null)
            {
                return null;
            }
            if (signal.IsDigital)
            {
                return new DigitalSignal(signal);
            }
            return new GroupSignal(signal);
        }
    }

    /// <summary>A handle on one signal; Changed forwards the signal's changes until Dispose.</summary>
    public abstract class Signal : IDisposable
    {
        private readonly VSignal _signal;
        private SignalChangedEventHandler _changed;
        private bool _attached;

        internal Signal(VSignal signal)
        {
            _signal = signal;
        }

        internal VSignal Core { get { return _signal; } }

        /// <summary>Raised (on the thread that set the signal) when the value changes.</summary>
        public event SignalChangedEventHandler Changed
        {
            add
            {
                _changed += value;
                if (!_attached && _changed != null)
                {
                    _signal.Changed += OnChanged;
                    _attached = true;
                }
            }
            remove
            {
                _changed -= value;
                if (_attached && _changed == null)
                {
                    _signal.Changed -= OnChanged;
                    _attached = false;
                }
            }
        }

        /// <summary>Releases the handle and its subscriptions.</summary>
        public void Dispose()
        {
            if (_attached)
            {
                _signal.Changed -= OnChanged;
                _attached = false;
            }
            _changed = null;
        }

        private void OnChanged(object sender, EventArgs e)
        {
            SignalChangedEventHandler handler = _changed;
            if (handler != null)
            {
                handler(this, new SignalChangedEventArgs(new SignalState(_signal.Value)));
            }
        }
    }

    /// <summary>A digital output or input (0 or 1).</summary>
    public class DigitalSignal : Signal
    {
        internal DigitalSignal(VSignal signal)
            : base(signal)
        {
        }

        public int Value { get { return (int)Core.Value; } }

        public void Set()
        {
            Core.SetValue(1);
        }

        public void Reset()
        {
            Core.SetValue(0);
        }
    }

    /// <summary>A group (integer) output or input.</summary>
    public class GroupSignal : Signal
    {
        internal GroupSignal(VSignal signal)
            : base(signal)
        {
        }

        public long GroupValue
        {
            get { return Core.Value; }
            set { Core.SetValue(value); }
        }
    }

    /// <summary>Arguments of Signal.Changed.</summary>
    public class SignalChangedEventArgs : EventArgs
    {
        private readonly SignalState _newSignalState;

        internal SignalChangedEventArgs(SignalState newSignalState)
        {
            _newSignalState = newSignalState;
        }

        /// <summary>The state after the change.</summary>
        public SignalState NewSignalState { get { return _newSignalState; } }
    }

    /// <summary>A signal's state at one moment.</summary>
    public class SignalState
    {
        private readonly float _value;

        internal SignalState(float value)
        {
            _value = value;
        }

        public float Value { get { return _value; } }
    }
}
