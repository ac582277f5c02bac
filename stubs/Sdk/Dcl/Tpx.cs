// Stand-in for the SDK's TPU message listener (Tpx) and its message types (RAPID TPWrite / UI messages).
using System;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.StandIn;

namespace DRAVEVIO.Robotics.Dcl.Rapid.Tpx
{
    /// <summary>
    /// One interpreter message of a RAPID task.
    /// </summary>
    public class TpxEventArgs : EventArgs
    {
        private readonly string _taskName;
        private readonly DateTime _time;
        private readonly string _text;
        private readonly TpxUIData _uiData;

        internal TpxEventArgs(string taskName, DateTime time, string text, TpxUIData uiData)
        {
            _taskName = taskName;
            _time = time;
            _text = text;
            _uiData = uiData;
        }

        /// <summary>RAPID task that produced the message.</summary>
        public string TaskName
        {
            get { return _taskName; }
        }

        public DateTime Time
        {
            get { return _time; }
        }

        /// <summary>Raw message text, as the task wrote it.</summary>
        public string Text
        {
            get { return _text; }
        }

        /// <summary>UI message data: from the text's &lt;UIData&gt; node; null for a plain text message.</summary>
        public TpxUIData UIData
        {
            get { return _uiData; }
        }
    }

    /// <summary>
    /// Data of a UI message: the &lt;UIData&gt; node of its text, e.g.
    /// "&lt;UIData&gt;&lt;Header&gt;Part done&lt;/Header&gt;&lt;/UIData&gt;".
    /// </summary>
    public class TpxUIData
    {
        private static readonly Regex UIDataNode = new Regex(@"<UIData>(.*?)</UIData>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex HeaderNode = new Regex(@"<Header>(.*?)</Header>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private readonly string _header;

        internal TpxUIData(string header)
        {
            _header = header;
        }

        /// <summary>The UI data of a message text; null when the text has no &lt;UIData&gt; node.</summary>
        internal static TpxUIData FromText(string text)
        {
            Match node = UIDataNode.Match(text ?? string.Empty);
            if (!node.Success)
            {
                return null;
            }
            Match header = HeaderNode.Match(node.Groups[1].Value);
            return new TpxUIData(header.Success ? header.Groups[1].Value.Trim() : string.Empty);
        }

        /// <summary>Headline of the UI message.</summary>
        public string Header
        {
            get { return _header; }
        }
    }
}

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// Listens to the interpreter messages of the RAPID tasks and raises TpxEvent for each one
    /// (on the thread that emitted it).
    /// </summary>
    public class Tpx : IDisposable
    {
        /// <summary>
        /// One message; derives from Dcl.Rapid.Tpx.TpxEventArgs, so it (and arrays of it) converts to that type.
        /// </summary>
        public class TpxEventArgs : global::DRAVEVIO.Robotics.Dcl.Rapid.Tpx.TpxEventArgs
        {
            internal TpxEventArgs(string taskName, DateTime time, string text)
                : base(taskName, time, text, global::DRAVEVIO.Robotics.Dcl.Rapid.Tpx.TpxUIData.FromText(text))
            {
            }
        }

        public delegate void TpxEventHandler(object sender, TpxEventArgs e);

        public event TpxEventHandler TpxEvent;

        private VirtualController _controller;

        /// <summary>
        /// Starts listening.
        /// </summary>
        public Tpx()
        {
            _controller = VirtualController.Current;
            _controller.Message += OnMessage;
        }

        /// <summary>
        /// Stand-in only: emits an interpreter message of a task, as RAPID's TPWrite would;
        /// every listening Tpx raises TpxEvent with it.
        /// </summary>
        public static void Emit(string taskName, string text)
        {
            VirtualController.Current.EmitMessage(taskName, text);
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Dispose()
        {
            if (_controller != null)
            {
                _controller.Message -= OnMessage;
                _controller = null;
            }
        }

        private void OnMessage(string taskName, string text, DateTime time)
        {
            TpxEventHandler handler = TpxEvent;
            if (handler != null)
            {
                handler(this, new TpxEventArgs(taskName, time, text));
            }
        }
    }
}
