/*
 * Collects Tpx messages from the controller into one shared, bounded history and passes each new
 * message on to subscribers. Every TpxMsgLogger object is a counted handle on a single
 * TpxMsgLoggerSingleton. The first constructor creates it and the last Dispose or finalizer
 * disposes it, so a later constructor starts a fresh one with an empty history. The shared object
 * subscribes to Tpx events, drops blank text messages, keeps at most the newest 100 in a queue,
 * and raises TpxMessageHasBeenLogged, to which MessageArrived forwards subscriptions.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Processes.Gap
{
    public class TpxMsgLoggerEventArgs : EventArgs
    {
        /// <summary>
        /// The raw Tpx event data for one logged message, readable only inside the assembly.
        /// </summary>
        internal readonly Tpx.TpxEventArgs Instr;

        internal TpxMsgLoggerEventArgs(Tpx.TpxEventArgs instr)
        {
            Instr = instr;
        }

    }

    public class TpxMsgLogger : IDisposable
    {
        /// <summary>
        /// Handlers attach to the current shared instance, so they stop receiving messages once the
        /// last handle disposes it.
        /// </summary>
        public event TpxMsgLoggerEventHandler MessageArrived
        {
            add { _InternalLogger.TpxMessageHasBeenLogged += value; }
            remove { _InternalLogger.TpxMessageHasBeenLogged -= value; }
        }

        public int MaxLoggedMessages
        {
            get { return TpxMsgLoggerSingleton.MaxSize; }
        }

        /// <summary>
        /// Returns a copy of the history, oldest first, so callers can keep it while new messages
        /// arrive.
        /// </summary>
        internal Tpx.TpxEventArgs[] MsgBuffer
        {
            get { return _InternalLogger.MsgBuffer; }
        }

        // logger should be singleton
        private static TpxMsgLoggerSingleton _InternalLogger = null;
        /// <summary>
        /// Number of live TpxMsgLogger objects sharing _InternalLogger; it reaches zero when the
        /// last one is disposed.
        /// </summary>
        private static Int32 _RefCount = 0;
        // Guards the count and the shared logger; the finalizer thread also disposes.
        private static readonly object _SyncRoot = new object();
        /// <summary>
        /// Ensures each object lowers the count at most once, whether through Dispose or the
        /// finalizer.
        /// </summary>
        private bool _isDisposed = false;

        // default constructor will be create logger
        public TpxMsgLogger()
        {
            lock (_SyncRoot)
            {
                if (null == _InternalLogger)
                    _InternalLogger = new TpxMsgLoggerSingleton();

                _RefCount++;
            }
        }

        // destructor
        ~TpxMsgLogger()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            lock (_SyncRoot)
            {
                if (!this._isDisposed)
                {
                    // Reaching zero disposes the shared logger and clears the field, so the next
                    // constructor creates a new one.
                    if ((--_RefCount) <= 0)
                    {
                        _InternalLogger.Dispose();
                        _InternalLogger = null;
                    }
                    this._isDisposed = true;
                }
            }
        }
    }

    class TpxMsgLoggerSingleton : IDisposable
    {
        /// <summary>
        /// Capacity of the message history; once it is full, the oldest message is dropped for each
        /// new one.
        /// </summary>
        public const int MaxSize = 100;

        private Tpx _dclTpx;
        private Queue _queue;

        // delegate pointer
        TpxMsgLoggerEventHandler TpxMessageHasBeenLoggedDelegatePointer = null;

        bool _disposed = false;

        // interface de-referencing functions
        public event TpxMsgLoggerEventHandler TpxMessageHasBeenLogged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            // method implementation is „synchronized“ - only one thread is using method pointer at any time
            add
            {
                TpxMessageHasBeenLoggedDelegatePointer += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            // same as above
            remove
            {
                TpxMessageHasBeenLoggedDelegatePointer -= value;
            }
        }

        public TpxMsgLoggerSingleton()
        {
            _dclTpx = new Tpx();
            _queue = new Queue(MaxSize);

            _dclTpx.TpxEvent += new Tpx.TpxEventHandler(_dclTpx_TpxEvent);
        }
        // destructor
        ~TpxMsgLoggerSingleton()
        {
            Dispose(false);
        }

        public Tpx.TpxEventArgs[] MsgBuffer
        {
            get
            {
                lock (_queue.SyncRoot)
                {
                    Tpx.TpxEventArgs[] value = new Tpx.TpxEventArgs[_queue.Count];
                    _queue.CopyTo(value, 0);
                    return value;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Unsubscribes with a new delegate for the same method, which removes the earlier one by
        /// delegate equality. It then disposes Tpx and drops the queue.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (null != _dclTpx)
                {
                    if (null != _dclTpx)
                    {
                        _dclTpx.TpxEvent -= new Tpx.TpxEventHandler(_dclTpx_TpxEvent);
                        _dclTpx.Dispose();
                        _dclTpx = null;
                    }

                    _queue = null;
                }

                this._disposed = true;
            }
        }

        private void _dclTpx_TpxEvent(object sender, Tpx.TpxEventArgs instr)
        {
            try
            {
                if (null == instr.UIData)
                {
                    // Messages without UI data are kept only if their text still has content after
                    // quotes and spaces are trimmed; a text of just two quotes trims to empty and
                    // is dropped.
                    string txt = instr.Text.Trim(new Char[] { '\"', ' ' });

                    if ((null == txt) || ("" == txt))
                        return;
                }

                lock (_queue.SyncRoot)
                {
                    try
                    {
                        // When the queue is at MaxSize, the oldest entry is removed first, so the
                        // count stays at 100.
                        if (_queue.Count >= MaxSize)
                            _queue.Dequeue();
                    }
                    catch
                    {
                    }

                    _queue.Enqueue(instr);
                }

                // Subscribers are called after the lock is released, so a slow handler does not
                // block readers of MsgBuffer. Any failure, including one thrown by a subscriber,
                // is swallowed by the outer catch.
                OnMsgLogged(sender, instr);
            }
            catch
            {
            }

        }

        protected void OnMsgLogged(object sender, Tpx.TpxEventArgs instr)
        {
            // Handlers receive the shared logger as sender, not the TpxMsgLogger they subscribed
            // through.
            if (null != TpxMessageHasBeenLoggedDelegatePointer)
                TpxMessageHasBeenLoggedDelegatePointer(this, new TpxMsgLoggerEventArgs(instr));
        }

    }
}
