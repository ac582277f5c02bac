/*
 * Shows the production-loop state of one controller task as a panel with a list of state signals,
 * a text naming what is executing, and a loop diagram of lights. The task's loop index, the
 * PMgrContext record and TaskLink state changes are stored through lock-guarded Safe properties. A
 * changed value switches on a 500 ms WinForms timer, whose ticks redraw the panel and toggle the
 * blink phase. UpdateGUI stops the timer again once nothing blinks and no process text waits to be
 * cleared. The host must call TaskMenuActivate to subscribe and start updates, and
 * TaskMenuDeactivate to stop them.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;


using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Controllers.DiscBase;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;

using GroupBox = DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox;
using PictureBox = DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using CommandBar = DRAVEVIO.Robotics.Tps.Windows.Forms.CommandBar;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using Label = System.Windows.Forms.Label;
using ImageList = System.Windows.Forms.ImageList;
using Timer = System.Windows.Forms.Timer;

namespace DRAVEVIO.Robotics.Processes.Gap
{
	internal class StatusInfoWindow : TpsControl,
		ITaskMenuActivation
	{
		#region events

		/// <summary>
		/// Raised when the Close menu item is clicked; the host decides what closing means.
		/// </summary>
		internal event EventHandler Closed;

		#endregion

		#region gui data

		/// <summary>
		/// Tells DrawText on which side of an LED rectangle to put its label.
		/// </summary>
		private enum Docking
		{
			Left,
			Right
		}

		/// <summary>
		/// Values of the task's RAPID variable nProdLoopIndex. Numbers 15 to 20 have no member, so
		/// they fall to the default branches of the switches.
		/// </summary>
		private enum ProductionsLoopIndex
		{
			Undefined = -1,
			ProducingPart = 0,
			StartEvent = 1,
			CycleStart = 2,
			ProcStart = 3,
			PreProd = 4,
			CloseJig = 5,
			Index = 6,
			PrePart = 7,
			PostPart = 8,
			OpenJig = 9,
			Service = 10,
			PostProd = 11,
			Abort = 12,
			WaitOrder = 13,
			PostProc = 14,
			RunningMenu = 21
		}

		#endregion

		#region fields

		private Controller _controller;
		private RapidData _loopIndexRapidData;
		private RapidData _pMgrContextRapidData;
		private string _taskName;

		private CellConfig _cellConfig;
		private TaskLink _taskLink;

		/// <summary>
		/// One bit per station, with bit 0 for station 1; only bits 0 to 7 are looked at in
		/// AddSignalsToList.
		/// </summary>
		private byte _stnsBitMask;
		/// <summary>
		/// Station rows whose Tag is a one-bit byte compared with TaskLink.State.Station; cleared
		/// and dropped in Dispose.
		/// </summary>
		private List<ListViewItem> _aListAtStnItems;

		#endregion

		#region GUI controls

		private GroupBox _groupboxStateSignals;
		private GroupBox _groupboxLoop;
		private GroupBox _groupboxProcessInfo;

		private PictureBox _picBoxBgLoop;
		private PictureBox _picBoxWaitOrder;
		private PictureBox _picBoxPrePartEvt;
		private PictureBox _picBoxPart;
		private PictureBox _picBoxPostPartEvt;
		private PictureBox _picBoxPreMenuEvt;
		private PictureBox _picBoxMenu;
		private PictureBox _picBoxPostMenuEvt;
		private PictureBox _picBoxAbort;

		/// <summary>
		/// Loop picture with the step labels painted into it; owned here and disposed in Dispose.
		/// </summary>
		private Bitmap _bmpLoopBackground;
		private Image _redCircleImage;
		private Image _greenCircleImage;
		private Image _grayCircleImage;

		private System.Windows.Forms.Label _lblProcessInfo;
		private System.Windows.Forms.Label _lblProcRunning;
		private ColumnHeader _clmNameControl;
		private System.Windows.Forms.ImageList _imageListLarge;
		private ListView _listViewStateSignals;

		private Rectangle _innerLoopRectB;
		private Rectangle _innerLoopRectW;

		private CommandBar _cmdBar;
		private MainMenu _menu;
		private MenuItem _miClose;
		#endregion

		private ListViewItem _liRunning;
		private ListViewItem _liReady;
		private ListViewItem _liAtSafe;
		private ListViewItem _liAtService;

		private TpsResourceManager _tpsRm;

		#region members

		private Timer _timer;

		/// <summary>
		/// Starts at Undefined (-1) so the panel shows the undefined text until the controller
		/// value has been read.
		/// </summary>
		private int _loopIndex = (int)ProductionsLoopIndex.Undefined;
		private string _procRunning = string.Empty;

		/// <summary>
		/// Separate locks, so a loop-index writer never waits on a process-text writer.
		/// </summary>
		private object _loopIndexLock = new object();
		private object _procRunningLock = new object();

		/// <summary>
		/// Mirrors _timer.Enabled in a volatile flag so other threads can read it without touching
		/// the timer.
		/// </summary>
		private volatile bool _timerEnabled;
		/// <summary>
		/// Ticks since a non-empty process text was last shown; UpdateGUI resets it and the tick
		/// handler increments it.
		/// </summary>
		private int _clearDelay;
		/// <summary>
		/// Flips every tick. The WaitOrder and Abort lights are lit only while it is true, so they
		/// flash 500 ms on and 500 ms off.
		/// </summary>
		private bool _blink = true;

		/// <summary>
		/// True between TaskMenuActivate and TaskMenuDeactivate; while false, UpdateGUI and the
		/// state handler leave the timer off.
		/// </summary>
		private volatile bool _activated;

		#endregion

		/// <summary>
		/// Order matters here: _tpsRm must exist before InitializeComponent loads strings and
		/// images. _taskLink and _stnsBitMask must exist before AddSignalsToList reads them. The
		/// timer is created stopped and only starts on activation.
		/// </summary>
		public StatusInfoWindow(string taskName)
		{
			_controller = new Controller();
			_taskName = taskName;

			_loopIndexRapidData = _controller.Rapid.GetRapidData(_taskName + "/#SYS", "nProdLoopIndex");
			_pMgrContextRapidData = _controller.Rapid.GetRapidData("PMgrContext");

			_taskLink = new TaskLink(_taskName, RapidUtilities.Instance.GetTaskIndex(_taskName) - 1);

			_cellConfig = new CellConfig();
			_stnsBitMask = _cellConfig.GetStationsBitMask(_taskName);

			_tpsRm = new TpsResourceManager("DRAVEVIO.Robotics.Processes.Gap.Resources.strings", TafAssembly.Load("ProdMgrTexts.dll"));
			
			// Subscribed for the whole life of the control, not only while activated; removed in
			// Dispose.
			_taskLink.StateChanged += new StateChangeHandler(_taskLink_StateChanged);


			_aListAtStnItems = new List<ListViewItem>();
			InitializeComponent();
			AddSignalsToList();

			_timer = new Timer();
			_timer.Tick += new EventHandler(_timer_Tick);
			_timer.Interval = 500;
		}

		#region internal Properties

		/// <summary>
		/// The setter acts only on a change and goes through UpdateTimerEnabledState_gui, which
		/// moves the call to the GUI thread when needed.
		/// </summary>
		private bool SafeTimerEnabled
		{
			get { return _timerEnabled; }
			set
			{
				if (SafeTimerEnabled != value)
					UpdateTimerEnabledState_gui(this, new ObjectEventArgs(value));
			}
		}

		/// <summary>
		/// The setter compares and stores under the lock, then enables the timer outside it, and
		/// only when the value really changed. For example, writing 13 twice starts the timer once.
		/// </summary>
		private int SafeLoopIndex
		{
			get
			{
				int loopIndex;

				lock (_loopIndexLock)
				{
					loopIndex = _loopIndex;
				}

				return loopIndex;
			}

			set
			{
				bool valueChanged = false;

				lock (_loopIndexLock)
				{
					if (value != _loopIndex)
					{
						_loopIndex = value;
						valueChanged = true;
					}
				}

				if (valueChanged)
					SafeTimerEnabled = true;
			}
		}

		/// <summary>
		/// Same pattern as SafeLoopIndex. A changed process text, including a change to empty,
		/// starts the timer so the label can follow.
		/// </summary>
		private string SafeProcRunning
		{
			get
			{
				string procRunning;

				lock (_procRunningLock)
				{
					procRunning = _procRunning;
				}

				return procRunning;
			}

			set
			{
				bool valueChanged = false;

				lock (_procRunningLock)
				{
					if (value != _procRunning)
					{
						_procRunning = value;
						valueChanged = true;
					}
				}

				if (valueChanged)
					SafeTimerEnabled = true;
			}
		}

		#endregion

		#region internal ITaskMenuActivation Members

		/// <summary>
		/// Reads the current loop index before subscribing, so the first redraw is correct even if
		/// no change event arrives.
		/// </summary>
		public void TaskMenuActivate()
		{
			_activated = true;
			UpdateLoopIndex();

			_loopIndexRapidData.ValueChanged += new DataValueChangedEventHandler(_rdLoopIndex_ValueChanged);
			_pMgrContextRapidData.ValueChanged += new DataValueChangedEventHandler(_rdPMgrContext_ValueChanged);

			SetTimerEnabled(true);
		}

		/// <summary>
		/// Removing with a new delegate instance works because delegates compare equal by target
		/// and method.
		/// </summary>
		public void TaskMenuDeactivate()
		{
			_activated = false;

			_loopIndexRapidData.ValueChanged -= new DataValueChangedEventHandler(_rdLoopIndex_ValueChanged);
			_pMgrContextRapidData.ValueChanged -= new DataValueChangedEventHandler(_rdPMgrContext_ValueChanged);

			SetTimerEnabled(false);
		}

		#endregion

		#region protected methods

		// Clean up any resources being used.
		protected override void Dispose(bool disposing)
		{
			// The IsDisposed guard keeps a second Dispose call from clearing the already nulled
			// station list. Controller objects are released whatever disposing is; timer, config
			// and bitmap only when disposing is true.
			if (!base.IsDisposed)
			{
				if (_controller != null)
				{
					_controller.Dispose();
					_controller = null;
				}

				if (_taskLink != null)
				{
					_taskLink.StateChanged -= new StateChangeHandler(_taskLink_StateChanged);
					_taskLink.Dispose();
					_taskLink = null;
				}

				if (_loopIndexRapidData != null)
				{
					_loopIndexRapidData.ValueChanged -= new DataValueChangedEventHandler(_rdLoopIndex_ValueChanged);
					_loopIndexRapidData.Dispose();
					_loopIndexRapidData = null;
				}

				if (_pMgrContextRapidData != null)
				{
					_pMgrContextRapidData.ValueChanged -= new DataValueChangedEventHandler(_rdPMgrContext_ValueChanged);
					_pMgrContextRapidData.Dispose();
					_pMgrContextRapidData = null;
				}

				_aListAtStnItems.Clear();
				_aListAtStnItems = null;

				if (disposing)
				{
					if (_timer != null)
					{
						_timer.Dispose();
						_timer = null;
					}

					if (_cellConfig != null)
					{
						_cellConfig.Dispose();
						_cellConfig = null;
					}

					if (_bmpLoopBackground != null)
					{
						_bmpLoopBackground.Dispose();
						_bmpLoopBackground = null;
					}
				}
				base.Dispose(disposing);
			}
		}

		protected override void OnResize(EventArgs e)
		{
			// Keeps the command bar pinned to the bottom edge whatever height the host gives the
			// panel.
			_cmdBar.Location = new Point(0, Height - _cmdBar.Height);
			base.OnResize(e);
		}

		#endregion

		#region private event handling

		/// <summary>
		/// UpdateGUI uses the current blink phase before it is flipped. Incrementing _clearDelay
		/// here is what lets the emptied process text linger.
		/// </summary>
		void _timer_Tick(object sender, EventArgs e)
		{
			UpdateGUI();
			_blink = !_blink;
			_clearDelay++;
		}

		/// <summary>
		/// Reads the value from the RapidData object rather than from the event arguments. Values
		/// that are not Num are ignored and leave the old index.
		/// </summary>
		void _rdLoopIndex_ValueChanged(object sender, DataValueChangedEventArgs e)
		{
			if (_loopIndexRapidData.Value is DRAVEVIO.Robotics.Controllers.RapidDomain.Num)
			{
				SafeLoopIndex = Convert.ToInt32(((DRAVEVIO.Robotics.Controllers.RapidDomain.Num)_loopIndexRapidData.Value).ToString());
			}
		}

		/// <summary>
		/// The task's record sits at TaskIndex + 1 because record 0 is the menu task. Its third
		/// component holds the process text; quotes and colons are trimmed from both ends only, so
		/// "\"MyProc:\"" becomes MyProc.
		/// </summary>
		void _rdPMgrContext_ValueChanged(object sender, DataValueChangedEventArgs e)
		{
			if (_pMgrContextRapidData.Value is ArrayData)
			{
				ArrayData arrayContext = (ArrayData)_pMgrContextRapidData.Value;

				//the first record defines the menu task and will be empty
				UserDefined udTask = (UserDefined)arrayContext[_taskLink.TaskIndex + 1];

                string procText = udTask.Components.GetValue(2).ToString().Trim(new char[]{'\"',':'});
				SafeProcRunning = procText;
			}
		}

		#endregion private event handling

		#region private functions

		/// <summary>
		/// Builds "category: step" from resource strings. RunningMenu repeats the menu string, and
		/// indexes without a member get the bare undefined text. When the task is not running, the
		/// not-running text replaces whatever was chosen.
		/// </summary>
		private string GetExecutingText(int loopIndex)
		{
			string text = null;
			switch ((ProductionsLoopIndex)loopIndex)
			{
				//events
				case ProductionsLoopIndex.StartEvent:
					text = _tpsRm.GetString("OPTGAP_EVENT") + ": " + _tpsRm.GetString("OPTGAP_EE_START");
					break;
				case ProductionsLoopIndex.WaitOrder:
					text = _tpsRm.GetString("OPTGAP_EVENT") + ": " + _tpsRm.GetString("OPTGAP_EVTWAITINGFORORDER");
					break;
				case ProductionsLoopIndex.CycleStart:
					text = _tpsRm.GetString("OPTGAP_EVENT") + ": " + _tpsRm.GetString("OPTGAP_EVTCYCLESTART");
					break;
				case ProductionsLoopIndex.ProcStart:
					text = _tpsRm.GetString("OPTGAP_EVENT") + ": " + _tpsRm.GetString("OPTGAP_EVTPROCSTART");
					break;
				case ProductionsLoopIndex.PreProd:
					text = _tpsRm.GetString("OPTGAP_EVENT") + ": " + _tpsRm.GetString("OPTGAP_EVTPREPROD");
					break;
				case ProductionsLoopIndex.CloseJig:
					text = _tpsRm.GetString("OPTGAP_EVENT") + ": " + _tpsRm.GetString("OPTGAP_EVTCLOSEJIG");
					break;
				case ProductionsLoopIndex.Index:
					text = _tpsRm.GetString("OPTGAP_EVENT") + ": " + _tpsRm.GetString("OPTGAP_EVTINDEX");
					break;
				case ProductionsLoopIndex.PrePart:
					text = _tpsRm.GetString("OPTGAP_EVENT") + ": " + _tpsRm.GetString("OPTGAP_EVTPREPART");
					break;
				case ProductionsLoopIndex.ProducingPart:
					text = _tpsRm.GetString("OPTGAP_PART") + ": " + _tpsRm.GetString("OPTGAP_EVTPRODUCINGPART");
					break;
				case ProductionsLoopIndex.PostPart:
					text = _tpsRm.GetString("OPTGAP_EVENT") + ": " + _tpsRm.GetString("OPTGAP_EVTPOSTPART");
					break;
				case ProductionsLoopIndex.OpenJig:
					text = _tpsRm.GetString("OPTGAP_EVENT") + ": " + _tpsRm.GetString("OPTGAP_EVTOPENJIG");
					break;
				case ProductionsLoopIndex.Service:
					text = _tpsRm.GetString("OPTGAP_EVENT") + ": " + _tpsRm.GetString("OPTGAP_EVTSERVICE");
					break;
				case ProductionsLoopIndex.PostProd:
					text = _tpsRm.GetString("OPTGAP_EVENT") + ": " + _tpsRm.GetString("OPTGAP_EVTPOSTPROD");
					break;
				case ProductionsLoopIndex.Abort:
					text = _tpsRm.GetString("OPTGAP_EVENT") + ": " + _tpsRm.GetString("OPTGAP_EVTABORT");
					break;
				case ProductionsLoopIndex.PostProc:
					text = _tpsRm.GetString("OPTGAP_EVENT") + ": " + _tpsRm.GetString("OPTGAP_POSTMENUEVENTS");
					break;

				//menu
                case ProductionsLoopIndex.RunningMenu:
                    text = _tpsRm.GetString("OPTGAP_MENU") + ": " + _tpsRm.GetString("OPTGAP_MENU");
					break;

				case ProductionsLoopIndex.Undefined:
					text = _tpsRm.GetString("OPTGAP_EVENT") + ": " + _tpsRm.GetString("OPTGAP_EVTUNDEF");
					break;
				default:
					text = _tpsRm.GetString("OPTGAP_EVTUNDEF");
					break;
			}

			if (!_taskLink.State.Running)
				text = _tpsRm.GetString("OPTGAP_PMNOTRUNNING");

			return text;
		}

		#region UpdateGUI

		/// <summary>
		/// Takes one snapshot of both shared values so a change from another thread cannot mix old
		/// and new data within one redraw. Every light is reset to gray first and then at most one
		/// is set. Only WaitOrder and Abort set noImageReset, because they blink.
		/// </summary>
		private void UpdateGUI()
		{
			bool noImageReset = false;
			string procRunning = SafeProcRunning;
			int loopIndex = SafeLoopIndex;

			_lblProcessInfo.Text = GetExecutingText(loopIndex);

			// Empty text is cleared only when _clearDelay > 2. After a non-empty text the counter
			// is 1, 2 and 3 on the following empty ticks, so the label clears on the third, about
			// 1.5 s later.
			if (string.IsNullOrEmpty(procRunning))
			{
				//don't erase process text too fast, let it stay for a few timer ticks
				if (_clearDelay > 2)
					_lblProcRunning.Text = string.Empty;
			}
			else
			{
				_lblProcRunning.Text = procRunning;
				_clearDelay = 0;
			}
			
			_picBoxWaitOrder.Image = _grayCircleImage;
			_picBoxPrePartEvt.Image = _grayCircleImage;
			_picBoxPart.Image = _grayCircleImage;
			_picBoxPostPartEvt.Image = _grayCircleImage;
			_picBoxPreMenuEvt.Image = _grayCircleImage;
			_picBoxMenu.Image = _grayCircleImage;
			_picBoxPostMenuEvt.Image = _grayCircleImage;
			_picBoxAbort.Image = _grayCircleImage;

			switch ((ProductionsLoopIndex)loopIndex)
			{
				//wait order
				case ProductionsLoopIndex.WaitOrder:
					noImageReset = true;
					if (_blink)
						_picBoxWaitOrder.Image = _greenCircleImage;
					break;

				//pre-part events
				case ProductionsLoopIndex.CycleStart:
				case ProductionsLoopIndex.PreProd:
				case ProductionsLoopIndex.CloseJig:
				case ProductionsLoopIndex.Index:
				case ProductionsLoopIndex.PrePart:
					noImageReset = false;
					_picBoxPrePartEvt.Image = _greenCircleImage;
					break;

				//part
                case ProductionsLoopIndex.ProducingPart:
					noImageReset = false;
					_picBoxPart.Image = _greenCircleImage;
					break;

				//post-part event
				case ProductionsLoopIndex.PostPart:
				case ProductionsLoopIndex.OpenJig:
				case ProductionsLoopIndex.Service:
				case ProductionsLoopIndex.PostProd:
					noImageReset = false;
					_picBoxPostPartEvt.Image = _greenCircleImage;
					break;

				//pre-menu
				case ProductionsLoopIndex.ProcStart:
					noImageReset = false;
					_picBoxPreMenuEvt.Image = _greenCircleImage;
					break;

				//post-menu
				case ProductionsLoopIndex.PostProc:
					noImageReset = false;
					_picBoxPostMenuEvt.Image = _greenCircleImage;
					break;

				//menu
                case ProductionsLoopIndex.RunningMenu:
					noImageReset = false;
					_picBoxMenu.Image = _greenCircleImage;
					break;

				//Abort
				case ProductionsLoopIndex.Abort:
					noImageReset = true;
					if (_blink)
						_picBoxAbort.Image = _redCircleImage;
					break;

				case ProductionsLoopIndex.Undefined:
				case ProductionsLoopIndex.StartEvent:
					noImageReset = false;
					break;
			}

			//keep timer running only while a light blinks or a process text waits to be cleared
			SetTimerEnabled((noImageReset || (string.IsNullOrEmpty(procRunning) && _lblProcRunning.Text.Length > 0)) && _activated);
		}

		#endregion UpdateGUI

		/// <summary>
		/// Refreshes the loop index from the controller, then queues the list update with
		/// BeginInvoke, because list items may only be changed on the GUI thread.
		/// </summary>
		void _taskLink_StateChanged(TaskLink sender)
		{
			UpdateLoopIndex();
			BeginInvoke(new EventHandler(_taskLink_StateChanged_Gui), new object[] { sender, EventArgs.Empty });
		}

		/// <summary>
		/// Image index 1 is the "on" signal image and 0 the "off" one. A station row is on when
		/// State.Station equals its bit, e.g. station 3 has Tag 4. The timer is restarted so
		/// UpdateGUI also refreshes the running-dependent text.
		/// </summary>
		void _taskLink_StateChanged_Gui(object sender, EventArgs e)
		{
			_liRunning.ImageIndex = BoolToInt(_taskLink.State.Running);
			_liReady.ImageIndex = BoolToInt(_taskLink.State.Ready);
			_liAtSafe.ImageIndex = BoolToInt(_taskLink.State.AtSafe);
			_liAtService.ImageIndex = BoolToInt(_taskLink.State.AtService);

			foreach (ListViewItem lit in _aListAtStnItems)
			{
				lit.ImageIndex = BoolToInt(_taskLink.State.Station == (byte)lit.Tag);
			}

			_listViewStateSignals.Invalidate();

			if (_activated)
				SetTimerEnabled(true);
		}

		private void _miClose_Click(object sender, EventArgs e)
		{
			if (Closed != null)
				Closed(this, EventArgs.Empty);
		}

		/// <summary>
		/// Re-posts itself to the GUI thread when called from another thread; ObjectEventArgs
		/// carries the wanted bool.
		/// </summary>
		private void UpdateTimerEnabledState_gui(object sender, ObjectEventArgs e)
		{
			if (this.InvokeRequired)
			{
				BeginInvoke(new EventHandler<ObjectEventArgs>(UpdateTimerEnabledState_gui), new object[] { sender, e });
				return;
			}

			bool timerEnabled = (bool)e.Object;
			SetTimerEnabled(timerEnabled);
		}

		/// <summary>
		/// Sets the WinForms timer and its mirror flag together; must run on the GUI thread.
		/// </summary>
		private void SetTimerEnabled(bool enabled)
		{
			_timer.Enabled = enabled;
			_timerEnabled = enabled;
		}

		/// <summary>
		/// Parses the value's string form. Any failure, such as a non-integer text like "3.5", sets
		/// Undefined, which also starts the timer if the index changed.
		/// </summary>
		private void UpdateLoopIndex()
		{
			try
			{
				SafeLoopIndex = int.Parse(_loopIndexRapidData.Value.ToString());
			}
			catch (Exception)
			{
				SafeLoopIndex = (int)ProductionsLoopIndex.Undefined;
			}
		}

		/// <summary>
		/// Adds four fixed rows and then one row per station from 1 to 8 whose bit is set. The tag
		/// is 2^(i-1), e.g. i = 3 gives 4. Needs _listViewStateSignals, so it must follow
		/// InitializeComponent.
		/// </summary>
		private void AddSignalsToList()
		{
			_liRunning = new ListViewItem();
			_liRunning.Text = _tpsRm.GetString("OPTGAP_RUNNING");
			_liRunning.ImageIndex = BoolToInt(_taskLink.State.Running);
			_listViewStateSignals.Items.Add(_liRunning);

			_liReady = new ListViewItem();
			_liReady.Text = _tpsRm.GetString("OPTGAP_READY");
			_liReady.ImageIndex = BoolToInt(_taskLink.State.Ready);
			_listViewStateSignals.Items.Add(_liReady);

			_liAtSafe = new ListViewItem();
			_liAtSafe.Text = _tpsRm.GetString("OPTGAP_ATSAFE");
			_liAtSafe.ImageIndex = BoolToInt(_taskLink.State.AtSafe);
			_listViewStateSignals.Items.Add(_liAtSafe);

			_liAtService = new ListViewItem();
			_liAtService.Text = _tpsRm.GetString("OPTGAP_ATSERVICE");
			_liAtService.ImageIndex = BoolToInt(_taskLink.State.AtService);
			_listViewStateSignals.Items.Add(_liAtService);

			ListViewItem lvi = null;
			for (int i = 1; i <= 8; i++)
			{
				if (!StationExist(_stnsBitMask, i))
					continue;

				lvi = new ListViewItem();
				lvi.Text = _tpsRm.GetString("OPTGAP_ATSTATION2") + " " + i.ToString();
				lvi.Tag = Convert.ToByte(Math.Pow(2, (i - 1)));
				lvi.ImageIndex = BoolToInt(_taskLink.State.Station == (byte)lvi.Tag);
				_aListAtStnItems.Add(lvi);
				_listViewStateSignals.Items.Add(lvi);
			}
		}

		/// <summary>
		/// A BitArray built from one byte has index 0 as the least significant bit, so station 1
		/// maps to 0x01 and station 8 to 0x80. A stationNr outside 1 to 8 throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private bool StationExist(byte stnBitMask, int stationNr)
		{
			BitArray ba = new BitArray(new byte[] { stnBitMask });
			return ba[stationNr - 1] == true;
		}

		/// <summary>
		/// Gives 0 or 1, used as an index into _imageListLarge.
		/// </summary>
		private int BoolToInt(bool value)
		{
			if (value)
				return 1;
			return 0;
		}

		#endregion
		#region draw text

		/// <summary>
		/// Left docking ends the text 10 px left of rect; right docking starts it 10 px right of
		/// rect; both sit 3 px below its top. For example, X = 200 and Width = 20 put right text at
		/// x = 230.
		/// </summary>
		private void DrawText(Graphics graphics, Rectangle rect, string text, Docking docking)
		{
			int xPos = 0;

			SizeF sizeF = graphics.MeasureString(text, TpsFont.Font8b);
			int stringWidth = (int)sizeF.Width;

			if (docking == Docking.Left)
				xPos = rect.X - stringWidth - 10;

			if (docking == Docking.Right)
				xPos = rect.X + rect.Width + 10;

			using (SolidBrush sb = new SolidBrush(Color.Black))
			{
				graphics.DrawString(text, TpsFont.Font8b, sb, xPos, rect.Y + 3);
			}
		}

		#endregion draw text

		#region GUI initialize

		/// <summary>
		/// The LED rectangles are in group-box coordinates, while the labels are painted into the
		/// background bitmap. Each text rectangle is therefore shifted by the picture box location
		/// before drawing. With a group box 340 wide, xCenterPos is 170: the right LEDs sit at x
		/// 200, the left ones at 120 and WaitOrder at 160. The LED picture boxes are added after
		/// the background and brought to front so they lie over it.
		/// </summary>
		private void InitializeComponent()
		{
			_clmNameControl = new ColumnHeader();
			_clmNameControl.Width = 260;
			_clmNameControl.Text = "State signals";
			_clmNameControl.TextAlign = HorizontalAlignment.Left;

			_imageListLarge = new ImageList();
			_imageListLarge.ImageSize = new Size(33, 30);
			_imageListLarge.Images.Add(_tpsRm.GetImage("GapDigitalSignal_0.gif"));
			_imageListLarge.Images.Add(_tpsRm.GetImage("GapDigitalSignal_1.gif"));
			_imageListLarge.Images.Add(_tpsRm.GetImage("GapErrorSignal.gif"));

			_listViewStateSignals = new ListView();
			_listViewStateSignals.Location = new Point(0, 0);
			_listViewStateSignals.Size = new Size(260, 285);
			_listViewStateSignals.View = View.Details;
			_listViewStateSignals.Font = TpsFont.Font13;
			_listViewStateSignals.ShowSelection = false;
			_listViewStateSignals.Scrollable = true;
			_listViewStateSignals.Columns.Add(_clmNameControl);
			_listViewStateSignals.ItemHeigth = 34;
			_listViewStateSignals.SmallImageList = _imageListLarge;

			_groupboxStateSignals = new GroupBox();
			_groupboxStateSignals.Size = new Size(260, 285);
			_groupboxStateSignals.Location = new Point(10, 10);
			_groupboxStateSignals.Title = _tpsRm.GetString("OPTGAP_STATESIG");
			_groupboxStateSignals.Controls.Add(_listViewStateSignals);
			Controls.Add(_groupboxStateSignals);

			_lblProcessInfo = new System.Windows.Forms.Label();
			_lblProcessInfo.Text = "";
			_lblProcessInfo.Location = new System.Drawing.Point(10, 30);
			_lblProcessInfo.Font = TpsFont.Font11b;
			_lblProcessInfo.Size = new Size(320, 20);

			_lblProcRunning = new Label();
			_lblProcRunning.Text = "";
			_lblProcRunning.Bounds = new Rectangle(20, 50, 300, 20);
			_lblProcRunning.Font = TpsFont.Font9;
			_lblProcRunning.ForeColor = Color.Blue;

			_groupboxProcessInfo = new GroupBox();
			_groupboxProcessInfo.BackColor = Color.White;
			_groupboxProcessInfo.Size = new Size(340, 80);
			_groupboxProcessInfo.Location = new Point(290, 10);
			_groupboxProcessInfo.Title = _tpsRm.GetString("OPTGAP_CURREXEC");
			_groupboxProcessInfo.Controls.Add(_lblProcessInfo);
			_groupboxProcessInfo.Controls.Add(_lblProcRunning);
			Controls.Add(_groupboxProcessInfo);

			_groupboxLoop = new GroupBox();
			_groupboxLoop.BackColor = Color.White;
			_groupboxLoop.Size = new Size(340, 205);
			_groupboxLoop.Location = new Point(290, 90);
			_groupboxLoop.Title = _tpsRm.GetString("OPTGAP_PLOOP");

			Controls.Add(_groupboxLoop);

			Image progressLoopImage = _tpsRm.GetImage("GapProdLoop.gif");

			_bmpLoopBackground = new Bitmap(334, progressLoopImage.Height + 10);
			using (Graphics g = Graphics.FromImage(_bmpLoopBackground))
			{
				g.Clear(Color.White);
				g.DrawImage(progressLoopImage, 37, 0);
			}

			_redCircleImage = _tpsRm.GetImage("GapProdLoopCircleRed.gif");
			_greenCircleImage = _tpsRm.GetImage("GapProdLoopCircleGreen.gif");
			_grayCircleImage = _tpsRm.GetImage("GapProdLoopCircleGray.gif");

			int ledRectWidth = 20;
			int ledRectHeight = 20;

			int xCenterPos = _groupboxLoop.Width / 2;
			int yOffset = 20;
			int yGap = 40;

			int innerLoopRectWidth = 80;
			int innerLoopRectHeight = 105;

			_innerLoopRectB = new Rectangle(xCenterPos - innerLoopRectWidth / 2, yOffset + yGap, innerLoopRectWidth, innerLoopRectHeight);
			_innerLoopRectW = new Rectangle(_innerLoopRectB.X + 1, _innerLoopRectB.Y + 1, _innerLoopRectB.Width - 2, _innerLoopRectB.Height - 2);

			Rectangle rectWaitOrder = new Rectangle(xCenterPos - ledRectWidth / 2, yOffset + 15, ledRectWidth, ledRectHeight);
			Rectangle rectPrePartEvt = new Rectangle(xCenterPos + innerLoopRectWidth / 2 - ledRectWidth / 2, 75, ledRectWidth, ledRectHeight);
			Rectangle rectPart = new Rectangle(xCenterPos + innerLoopRectWidth / 2 - ledRectWidth / 2, 105, ledRectWidth, ledRectHeight);
			Rectangle rectPostPartEvt = new Rectangle(xCenterPos + innerLoopRectWidth / 2 - ledRectWidth / 2, 135, ledRectWidth, ledRectHeight);
			Rectangle rectPreMenuEvt = new Rectangle(xCenterPos - innerLoopRectWidth / 2 - ledRectWidth / 2, 75, ledRectWidth, ledRectHeight);
			Rectangle rectMenu = new Rectangle(xCenterPos - innerLoopRectWidth / 2 - ledRectWidth / 2, 105, ledRectWidth, ledRectHeight);
			Rectangle rectPostMenuEvt = new Rectangle(xCenterPos - innerLoopRectWidth / 2 - ledRectWidth / 2, 135, ledRectWidth, ledRectHeight);
			Rectangle rectAbort = new Rectangle(new Point(xCenterPos + innerLoopRectWidth / 2 - ledRectWidth / 2, 175), new Size(ledRectWidth, ledRectHeight));

			_picBoxBgLoop = new PictureBox();
			_picBoxBgLoop.Image = _bmpLoopBackground;
			_picBoxBgLoop.Size = _bmpLoopBackground.Size;
			_picBoxBgLoop.Location = new Point(3, _groupboxLoop.Height / 2 - _bmpLoopBackground.Height / 2 + 10);
			_groupboxLoop.Controls.Add(_picBoxBgLoop);

			Rectangle textRectWaitOrder = rectWaitOrder;
			Rectangle textRectAbort = rectAbort;
			Rectangle textRectPart = rectPart;
			Rectangle textRectPrePartEvt = rectPrePartEvt;
			Rectangle textRectPreMenuEvt = rectPreMenuEvt;
			Rectangle textRectMenu = rectMenu;
			Rectangle textRectPostMenuEvt = rectPostMenuEvt;
			Rectangle textRectPostPartEvt = rectPostPartEvt;

			textRectWaitOrder.Offset(-_picBoxBgLoop.Location.X, -_picBoxBgLoop.Location.Y);
			textRectAbort.Offset(-_picBoxBgLoop.Location.X, -_picBoxBgLoop.Location.Y);
			textRectPart.Offset(-_picBoxBgLoop.Location.X, -_picBoxBgLoop.Location.Y);
			textRectPrePartEvt.Offset(-_picBoxBgLoop.Location.X, -_picBoxBgLoop.Location.Y);
			textRectPreMenuEvt.Offset(-_picBoxBgLoop.Location.X, -_picBoxBgLoop.Location.Y);
			textRectMenu.Offset(-_picBoxBgLoop.Location.X, -_picBoxBgLoop.Location.Y);
			textRectPostMenuEvt.Offset(-_picBoxBgLoop.Location.X, -_picBoxBgLoop.Location.Y);
			textRectPostPartEvt.Offset(-_picBoxBgLoop.Location.X, -_picBoxBgLoop.Location.Y);

			using (Graphics gr = Graphics.FromImage(_bmpLoopBackground))
			{
				DrawText(gr, textRectWaitOrder, _tpsRm.GetString("OPTGAP_EVTWAITINGFORORDER"), Docking.Right);
				DrawText(gr, textRectPrePartEvt, _tpsRm.GetString("OPTGAP_PREPARTEVENTS"), Docking.Right);
				DrawText(gr, textRectPart, _tpsRm.GetString("OPTGAP_PART"), Docking.Right);
				DrawText(gr, textRectPostPartEvt, _tpsRm.GetString("OPTGAP_POSTPARTEVENTS"), Docking.Right);
				DrawText(gr, textRectPreMenuEvt, _tpsRm.GetString("OPTGAP_PREMENUEVENTS"), Docking.Left);
				DrawText(gr, textRectMenu, _tpsRm.GetString("OPTGAP_MENU"), Docking.Left);
				DrawText(gr, textRectPostMenuEvt, _tpsRm.GetString("OPTGAP_POSTMENUEVENTS"), Docking.Left);
				DrawText(gr, textRectAbort, _tpsRm.GetString("OPTGAP_EVTABORT"), Docking.Right);
			}

			_picBoxWaitOrder = new PictureBox();
			_picBoxWaitOrder.Image = _grayCircleImage;
			_picBoxWaitOrder.Size = _grayCircleImage.Size;
			_picBoxWaitOrder.Location = new Point(rectWaitOrder.X, rectWaitOrder.Y);
			_groupboxLoop.Controls.Add(_picBoxWaitOrder);
			_picBoxWaitOrder.BringToFront();

			_picBoxPrePartEvt = new PictureBox();
			_picBoxPrePartEvt.Image = _grayCircleImage;
			_picBoxPrePartEvt.Size = _grayCircleImage.Size;
			_picBoxPrePartEvt.Location = new Point(rectPrePartEvt.X, rectPrePartEvt.Y);
			_groupboxLoop.Controls.Add(_picBoxPrePartEvt);
			_picBoxPrePartEvt.BringToFront();

			_picBoxPart = new PictureBox();
			_picBoxPart.Image = _grayCircleImage;
			_picBoxPart.Size = _grayCircleImage.Size;
			_picBoxPart.Location = new Point(rectPart.X, rectPart.Y);
			_groupboxLoop.Controls.Add(_picBoxPart);
			_picBoxPart.BringToFront();

			_picBoxPostPartEvt = new PictureBox();
			_picBoxPostPartEvt.Image = _grayCircleImage;
			_picBoxPostPartEvt.Size = _grayCircleImage.Size;
			_picBoxPostPartEvt.Location = new Point(rectPostPartEvt.X, rectPostPartEvt.Y);
			_groupboxLoop.Controls.Add(_picBoxPostPartEvt);
			_picBoxPostPartEvt.BringToFront();

			_picBoxPreMenuEvt = new PictureBox();
			_picBoxPreMenuEvt.Image = _grayCircleImage;
			_picBoxPreMenuEvt.Size = _grayCircleImage.Size;
			_picBoxPreMenuEvt.Location = new Point(rectPreMenuEvt.X, rectPreMenuEvt.Y);
			_groupboxLoop.Controls.Add(_picBoxPreMenuEvt);
			_picBoxPreMenuEvt.BringToFront();

			_picBoxMenu = new PictureBox();
			_picBoxMenu.Image = _grayCircleImage;
			_picBoxMenu.Size = _grayCircleImage.Size;
			_picBoxMenu.Location = new Point(rectMenu.X, rectMenu.Y);
			_groupboxLoop.Controls.Add(_picBoxMenu);
			_picBoxMenu.BringToFront();

			_picBoxPostMenuEvt = new PictureBox();
			_picBoxPostMenuEvt.Image = _grayCircleImage;
			_picBoxPostMenuEvt.Size = _grayCircleImage.Size;
			_picBoxPostMenuEvt.Location = new Point(rectPostMenuEvt.X, rectPostMenuEvt.Y);
			_groupboxLoop.Controls.Add(_picBoxPostMenuEvt);
			_picBoxPostMenuEvt.BringToFront();

			_picBoxAbort = new PictureBox();
			_picBoxAbort.Image = _grayCircleImage;
			_picBoxAbort.Size = _grayCircleImage.Size;
			_picBoxAbort.Location = rectAbort.Location;
			_groupboxLoop.Controls.Add(_picBoxAbort);
			_picBoxAbort.BringToFront();

			//'setting main menu bar', 'Exit button'
			_menu = new MainMenu();
			_miClose = new MenuItem(string.Empty);
			_miClose.Text = _tpsRm.GetString("OPTGAP_CLOSE");
			_miClose.DockToRight = true;
			_miClose.Enabled = true;
			_miClose.Click += new EventHandler(_miClose_Click);
			_menu.MenuItems.Add(_miClose);

			_cmdBar = new CommandBar();
			_cmdBar.Menu = _menu;

			Controls.Add(_cmdBar);
		}

		#endregion GUI initialize
	}
}
