/*
 * Shows a production view for one RAPID task: three group output signals carry the task's GAP
 * state, current station and next station, and their changes drive labels for station, part in
 * process and part cycle time. A list view shows logged messages, filtered by a per-task menu
 * built from the cell configuration. The constructor builds the controller objects and the
 * controls, but Init(taskName) must run afterwards, because it binds the task, the part data
 * array, the signal subscriptions and the filter menu that most handlers rely on. Signal,
 * execution and logger events reach the controls only through Invoke or BeginInvoke. A 500 ms
 * timer counts the running cycle time while a part executes. The command bar can also reset
 * program pointers after confirmation and open a status window that receives forwarded task menu
 * calls.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Text;
using System.Globalization;
using System.Resources;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl.Rapid.Tpx;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.GTPU.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using Controller = DRAVEVIO.Robotics.Controllers.Controller;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;

namespace DRAVEVIO.Robotics.Processes.Gap
{
    public class ProductionWindow : TpsControl, ITaskMenuActivation
    {
        /// <summary>
        /// Filter menu; AddFilterItems adds one sub-item per task that has a common name, and their
        /// check marks decide which tasks' log messages are listed.
        /// </summary>
        private MenuItem miFilter;
        /// <summary>
        /// Enabled only while the active task is not running, as set by UpdateCmdBar.
        /// </summary>
        private MenuItem miMovePP;
        private MenuItem miStatusInfo;
        private MenuItem miClose;
        /// <summary>
        /// Address and array handle for GapNextPart in the task; UpdateActivePartName reads one
        /// element of it by task index and next station.
        /// </summary>
        private RapidDataInfo _rdiGapNextPart;
        private RapidArrayData _radGapNextPart;
        private Label _lblAtStation;
        private Label _lblPartCycleTime;
        private Label _lblPartCycleTimeVal;
        private Label _lblPartCycleTimePrevVal;
        private Label _lblPart;
        private CommandBar _cmdBar;
        private MainMenu _menu;
        private ListView _logListView;
        private TpxMsgLogger _msgLogger;
        private CellConfig _cellConfig;
        private Controller _controller;
        private TpsResourceManager _tpsRM;
        private ArrayList _alTasks;
        /// <summary>
        /// Task names whose log messages are listed; both log paths test each message's TaskName
        /// against it. It stays null until Init reaches AddFilterItems or a filter item is pressed.
        /// </summary>
        private ArrayList _allLogFromTasks;
        /// <summary>
        /// Maps the common name shown on a filter item to its task name, so a checked item's text
        /// can be turned back into a task name.
        /// </summary>
        private Hashtable _htTaskNameMapping;
        private Rapid _rapid;
        private Task _activeTask;
        private RapidDataBrowser _rdBrowser;
        private IOSystem _ioSystem;
        private System.Windows.Forms.Timer _timer;
        /// <summary>
        /// Start of the current part; UpdateTempCycleTime shows the seconds elapsed since it.
        /// </summary>
        private DateTime _cycleStartDateTime;
        /// <summary>
        /// Last GAP state, the rounded signal value compared against GapState members.
        /// </summary>
        private int _stateVal;
        /// <summary>
        /// Used as given for the part array index and minus one for the signal name suffix, e.g.
        /// index 2 selects signals ending in 1.
        /// </summary>
        private int _taskIndex;
        /// <summary>
        /// Station numbers are the group signal value plus one, so a raw value of 0 is shown as
        /// station 1.
        /// </summary>
        private int _atStation;
        private int _nextStation;
        /// <summary>
        /// Set when execution stops while the cycle timer runs, so a later ExecPart resumes the
        /// running count instead of restarting it; only the Ready state clears it.
        /// </summary>
        private bool _partPaused;
        private GroupSignal _gapStateGroupSignal;
        private GroupSignal _gapStationGroupSignal;
        private GroupSignal _gapNextStnGroupSignal;
        /// <summary>
        /// Status window opened from the command bar, if any; task menu calls are forwarded to it.
        /// </summary>
        private TpsControl _activeView;

        /// <summary>
        /// Raised by the Close menu item; the control does not close itself.
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// When true the Close item is left out and a disabled blank item takes its slot, so the
        /// menu keeps the same number of slots.
        /// </summary>
        private bool _prodScreenMode;

        /// <summary>
        /// Normal mode, with a Close item.
        /// </summary>
        public ProductionWindow() : this(false) { }

        public ProductionWindow(bool prodScreenMode)
        {
            // Any exception here is only written to the console, so a partly built window can
            // still be returned.
            try
            {
                // initialize view
                _prodScreenMode = prodScreenMode;
                // Must exist before InitializeComponent, which reads the menu, column and label
                // texts from it.
                _tpsRM = new TpsResourceManager("DRAVEVIO.Robotics.Processes.Gap.Resources.strings", TafAssembly.Load("ProdMgrTexts.dll"));
                _cellConfig = new CellConfig();
                _controller = new Controller();
                _rdBrowser = new RapidDataBrowser();
                _rapid = new Rapid();
                // Source of the GAP group signals looked up in SubscribeToSignals.
                _ioSystem = _controller.IOSystem;
                // Its MessageArrived event is hooked only once the control has a parent, in
                // OnParentChanged.
                _msgLogger = new TpxMsgLogger();

                // A Windows Forms timer ticks on the UI thread, so its handler can write label
                // text directly; it starts disabled and only the ExecPart branch of
                // UpdateUiGapState enables it.
                _timer = new System.Windows.Forms.Timer();
                _timer.Interval = 500;
                _timer.Enabled = false;
                _timer.Tick += new EventHandler(_timer_Tick);

                // Runs last, so the resource manager and the other fields above are ready when the
                // controls are built.
                InitializeComponent();
            }
            catch (Exception e)
            {
                DclConsole.WriteLine("[ProductionManager] ProductionWindow:Contructor. Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Guarded by IsDisposed so the cleanup runs once. Each event source has its handler
        /// removed before it is disposed, so no late event reaches a disposed window, and every
        /// field is nulled after release.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                if (null != _msgLogger)
                {
                    _msgLogger.MessageArrived -= new TpxMsgLoggerEventHandler(_msgLogger_MsgLogged);
                    _msgLogger.Dispose();
                    _msgLogger = null;
                }

                if (null != _cellConfig)
                {
                    _cellConfig.Dispose();
                    _cellConfig = null;
                }

                if (null != _rdBrowser)
                {
                    _rdBrowser.Dispose();
                    _rdBrowser = null;
                }

                if (null != _controller)
                {
                    _controller.Dispose();
                    _controller = null;
                }

                if (null != _rapid)
                {
                    _rapid.Dispose();
                    _rapid = null;
                }

                if (null != _activeTask)
                {
                    // A new delegate instance removes the handler added in Init, because delegate
                    // equality compares target and method.
                    _activeTask.ExecutionStateChange -= new Task.ExecutionStateChangeHandler(_rapid_ExecutionChange);
                    _activeTask.Dispose();
                    _activeTask = null;
                }

                if (null != _radGapNextPart)
                {
                    ((DclBase)_radGapNextPart).Dispose();
                    _radGapNextPart = null;
                }

                // clear HashTable
                if (_htTaskNameMapping != null)
                {
                    _htTaskNameMapping.Clear();
                    _htTaskNameMapping = null;
                }

                // clear all ArrayList objects
                if (_alTasks != null)
                {
                    _alTasks.Clear();
                    _alTasks = null;
                }
                if (_allLogFromTasks != null)
                {
                    _allLogFromTasks.Clear();
                    _allLogFromTasks = null;
                }

                if (null != _gapStateGroupSignal)
                {
                    _gapStateGroupSignal.Changed -= new SignalChangedEventHandler(soGAP_STATE_SignalChanged);
                    _gapStateGroupSignal.Dispose();
                    _gapStateGroupSignal = null;
                }
                if (null != _gapStationGroupSignal)
                {
                    _gapStationGroupSignal.Changed -= new SignalChangedEventHandler(soGAP_STATION_SignalChanged);
                    _gapStationGroupSignal.Dispose();
                    _gapStationGroupSignal = null;
                }
                if (null != _gapNextStnGroupSignal)
                {
                    _gapNextStnGroupSignal.Changed -= new SignalChangedEventHandler(soGAP_NEXTSTN_SignalChanged);
                    _gapNextStnGroupSignal.Dispose();
                    _gapNextStnGroupSignal = null;
                }

                if (_timer != null)
                {
                    // Stopped before the handler is removed so no tick runs during disposal.
                    _timer.Enabled = false;
                    _timer.Tick -= new EventHandler(_timer_Tick);
                    _timer.Dispose();
                    _timer = null;
                }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Runs on every parent change; only when a parent is set are the listed messages rebuilt
        /// and live messages subscribed.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            try
            {
                base.OnParentChanged(e);

                if (base.Parent != null)
                {
                    // The list is filled from the logger's buffer before live messages are hooked.
                    // This reads _allLogFromTasks, so Init is expected to have run; otherwise
                    // UpdateLogMessages catches and reports the error.
                    UpdateLogMessages();
                    _msgLogger.MessageArrived += new TpxMsgLoggerEventHandler(_msgLogger_MsgLogged);
                }
            }
            catch (Exception ex)
            {
                DclConsole.WriteLine("[ProductionManager] ProductionWindow:OnParentChanged. Exception: " + ex.Message);
            }
        }

        private string _taskName = "";
        /// <summary>
        /// Order matters: the task and its index come first because the data address, signal names
        /// and menu depend on them. Any exception ends the setup silently, so later steps such as
        /// the filter menu are skipped.
        /// </summary>
        public void Init(string taskName)
        {
            try
            {
                this._taskName = taskName;
                _htTaskNameMapping = new Hashtable();
                // Changes of the task's execution state re-enable or disable the Move PP item
                // through UpdateCmdBar.
                _activeTask = new Task(new TaskInfo(_taskName));
                _activeTask.ExecutionStateChange += new Task.ExecutionStateChangeHandler(_rapid_ExecutionChange);
                _taskIndex = RapidUtilities.Instance.GetTaskIndex(_taskName);
                // For a task named T_ROB1 the address is "RAPID/T_ROB1/GAP_USER/GapNextPart".
                _rdiGapNextPart = RapidDataInfo.CreateFromUrl("RAPID/" + _taskName + "/GAP_USER/GapNextPart");
                _radGapNextPart = new RapidArrayData(_rdiGapNextPart);

                // Default value, before the signals fill in the state they are in
                _lblAtStation.Text = string.Format(_tpsRM.GetString("OPTGAP_ATSTATION"), "");
                // Placeholder until UpdateActivePartName finds a part name during ExecPart.
                _lblPart.Text = string.Format(_tpsRM.GetString("OPTGAP_PROCESSINGPART"), "   -");

                // Reads the current signal values, so the labels show the present state before any
                // change arrives.
                SubscribeToSignals();

                // Add menu items to filter menu.
                AddFilterItems(miFilter);
                // Sets the first Move PP enabled state from the task's execution state.
                UpdateCmdBar();
            }
            catch (Exception)
            {
                // If an exception occurs during initialization, don't show it to the user
            }
        }

        /// <summary>
        /// Builds the command bar and log list first and then the labels at fixed positions;
        /// OnResize later moves the bar and list to the bottom of the window.
        /// </summary>
        private void InitializeComponent()
        {
            _initCmdBar();

            _initListview();

            _lblAtStation = new Label();
            _lblAtStation.Size = new Size(300, 40);
            _lblAtStation.Location = new Point(20, 30);
            _lblAtStation.Font = TpsFont.Font12b;
            Controls.Add(_lblAtStation);

            _lblPart = new Label();
            _lblPart.Size = new Size(600, 40);
            _lblPart.Location = new Point(20, 80);
            _lblPart.Font = TpsFont.Font12b;
            Controls.Add(_lblPart);

            _lblPartCycleTime = new Label();
            _lblPartCycleTime.Location = new Point(350, 30);
            _lblPartCycleTime.Size = new Size(200, 40);
            _lblPartCycleTime.Font = TpsFont.Font12b;
            _lblPartCycleTime.Text = string.Format(_tpsRM.GetString("OPTGAP_CYCLETIME"), "");
            Controls.Add(_lblPartCycleTime);

            _lblPartCycleTimeVal = new Label();
            _lblPartCycleTimeVal.Location = new Point(570, 30);
            _lblPartCycleTimeVal.Size = new Size(50, 20);
            _lblPartCycleTimeVal.Font = TpsFont.Font12b;
            _lblPartCycleTimeVal.Text = "-";
            _lblPartCycleTimeVal.TextAlign = ContentAlignment.TopRight;
            Controls.Add(_lblPartCycleTimeVal);

            _lblPartCycleTimePrevVal = new Label();
            _lblPartCycleTimePrevVal.Location = new Point(570, 50);
            _lblPartCycleTimePrevVal.Size = new Size(50, 20);
            _lblPartCycleTimePrevVal.Font = TpsFont.Font12b;
            _lblPartCycleTimePrevVal.ForeColor = Color.Blue;
            _lblPartCycleTimePrevVal.Text = "";
            _lblPartCycleTimePrevVal.TextAlign = ContentAlignment.TopRight;
            Controls.Add(_lblPartCycleTimePrevVal);
        }

        /// <summary>
        /// Stacks the command bar at the bottom and the list directly above it; e.g. height 400
        /// with a 40-high bar puts the bar at y 360 and the 190-high list at y 170.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            try
            {
                _cmdBar.Location = new Point(0, this.Height - _cmdBar.Height);
                _logListView.Location = new Point(0, this.Height - _cmdBar.Height - _logListView.Height);

                base.OnResize(e);
            }
            catch (Exception ex)
            {
                DclConsole.WriteLine("[ProductionManager] ProductionWindow:OnResize. Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Details view with two columns whose widths, 200 and 440, add up to the 640-pixel list
        /// width.
        /// </summary>
        private void _initListview()
        {
            try
            {
                _logListView = new ListView();
                _logListView.View = View.Details;
                _logListView.ShowSelection = false;
                _logListView.ShowNumberOfItems = true;
                _logListView.ForeColor = System.Drawing.Color.Green;

                _logListView.Size = new Size(640, 190);

                ColumnHeader colTime = new ColumnHeader();
                colTime.Width = 200;
                colTime.Text = _tpsRM.GetString("OPTGAP_TIME");
                _logListView.Columns.Add(colTime);

                ColumnHeader colMessage = new ColumnHeader();
                colMessage.Width = 440;
                colMessage.Text = _tpsRM.GetString("OPTGAP_MESSAGE");
                _logListView.Columns.Add(colMessage);

                this.Controls.Add(_logListView);
            }
            catch (Exception ex)
            {
                DclConsole.WriteLine("[ProductionManager] ProductionWindow:_initListview Exception: " + ex.Message);
                ExceptionHelp.HandleException(this, "_initListview", ex);
                return;
            }
        }

        /// <summary>
        /// Menu slots are filled in a fixed order: Filter at index 0, Move PP, Status Info, a
        /// disabled blank, then Close or another blank. AddFilterItems relies on Filter being at
        /// index 0.
        /// </summary>
        private void _initCmdBar()
        {
            try
            {
                // Create new menus for the command bar.
                _menu = new MainMenu();
                miFilter = new MenuItem();
                miFilter.Text = _tpsRM.GetString("OPTGAP_TASKFILTER");
                miFilter.Enabled = true;
                _menu.MenuItems.Add(miFilter);

                miMovePP = new MenuItem(string.Empty);
                miMovePP.Text = _tpsRM.GetString("OPTGAP_MOVEPP");
                miMovePP.Enabled = true;
                miMovePP.Click += new EventHandler(MovePPToMain_Clicked);
                _menu.MenuItems.Add(miMovePP);

                miStatusInfo = new MenuItem(string.Empty);
                miStatusInfo.Text = "Status Info";
                miStatusInfo.Enabled = true;
                miStatusInfo.Click += new EventHandler(StatusInfo_Clicked);
                _menu.MenuItems.Add(miStatusInfo);

                // Disabled blank item that only occupies a slot.
                MenuItem miDummy = new MenuItem(string.Empty);
                miDummy.Enabled = false;
                _menu.MenuItems.Add(miDummy);

                // Don't add Close Menu Item if we are working in ProdScreenMode
                if (!_prodScreenMode)
                {
                    miClose = new MenuItem(string.Empty);
                    miClose.Text = _tpsRM.GetString("COMMON_TXT_CLOSE");
                    miClose.Enabled = true;
                    miClose.Click += new EventHandler(CloseItem_Click);
                    _menu.MenuItems.Add(miClose);
                }
                else
                {
                    miDummy = new MenuItem(string.Empty);
                    miDummy.Enabled = false;
                    _menu.MenuItems.Add(miDummy);
                }

                // Create a new command bar.
                _cmdBar = new CommandBar();
                _cmdBar.Menu = _menu;

                // Add the command bar to the Controls collection.
                Controls.Add(_cmdBar);
            }
            catch (Exception ex)
            {
                DclConsole.WriteLine("[ProductionManager] ProductionWindow:_initCmdBar Exception: " + ex.Message);
                ExceptionHelp.HandleException(this, "_initCmdBar", ex);
                return;
            }
        }

        // Fills the Filter menu with one item per RAPID task.
        private void AddFilterItems(MenuItem cmdItem)
        {
            // Rebuilds the name map and the filter set; only the item for Init's task starts
            // checked, so at first the log shows only that task's messages.
            _htTaskNameMapping.Clear();
            _allLogFromTasks = new ArrayList();

            // add new menu items to the Filter menu based on the RAPID tasks connected
            string[] arrayOfSortedTaskNames = _cellConfig.GetSortedTaskNames;
            for (int i = 0; i < arrayOfSortedTaskNames.Length; i++)
            {
                string taskCommonName = _cellConfig.GetCommonTaskName(arrayOfSortedTaskNames[i]);
                // Tasks without a common name get no item and are never listed in the log.
                if (taskCommonName != null)
                {
                    // Hashtable.Add throws if two tasks share a common name; Init's catch then
                    // ends the setup.
                    _htTaskNameMapping.Add(taskCommonName, arrayOfSortedTaskNames[i]);
                    MenuItem newItem = new MenuItem(taskCommonName);
                    newItem.Checked = (_taskName == arrayOfSortedTaskNames[i]);
                    if (newItem.Checked)
                    {
                        _allLogFromTasks.Add(arrayOfSortedTaskNames[i]);
                    }
                    cmdItem.MenuItems.Add(newItem);
                }
            }

            // Add event handler
            foreach (MenuItem miNew in cmdItem.MenuItems)
            {
                // Every filter item shares one handler that toggles the pressed item.
                miNew.Click += new EventHandler(_onMenuItemPressed);
            }

            // Disable the Filter menu if there is not enough tasks connected
            if (cmdItem.MenuItems.Count <= 1)
            {
                // With zero or one task item, slot 0 is replaced by a disabled blank item so the
                // Filter menu is hidden; the command bar already exists because the constructor
                // built it.
                MenuItem itemUpdated = new MenuItem(string.Empty);
                itemUpdated.Enabled = false;
                _cmdBar.Menu.MenuItems[0] = itemUpdated;
            }
        }

        /// <summary>
        /// Looks up the three group signals by name and reads their current values before hooking
        /// Changed, then applies the current state once. A missing signal makes the cast or read
        /// fail; the catch logs it and the remaining steps, including the state update, are
        /// skipped.
        /// </summary>
        private void SubscribeToSignals()
        {
            try
            {
                int index = _taskIndex - 1;
                _gapStateGroupSignal = (GroupSignal)_ioSystem.GetSignal("sgoGAP_STATE" + index.ToString());
                _gapStationGroupSignal = (GroupSignal)_ioSystem.GetSignal("sgoGAP_STATION" + index.ToString());
                _gapNextStnGroupSignal = (GroupSignal)_ioSystem.GetSignal("sgoGAP_NEXTSTN" + index.ToString());
                // One is added to the raw values, as in the signal handlers.
                _atStation = (int)_gapStationGroupSignal.GroupValue + 1;
                _nextStation = (int)_gapNextStnGroupSignal.GroupValue + 1;

                // Stored before UpdateUiGapState runs, so the first call sees no state change and,
                // in ExecPart, shows "-" instead of starting the timer.
                _stateVal = (int)_gapStateGroupSignal.GroupValue;

                _gapStateGroupSignal.Changed += new SignalChangedEventHandler(soGAP_STATE_SignalChanged);
                _gapStationGroupSignal.Changed += new SignalChangedEventHandler(soGAP_STATION_SignalChanged);
                _gapNextStnGroupSignal.Changed += new SignalChangedEventHandler(soGAP_NEXTSTN_SignalChanged);

                UpdateUiGapState(_stateVal);

                DclConsole.WriteLine("[ProductionManager] ProductionWindow: Finished subscribing to signals");
            }
            catch (Exception e)
            {
                DclConsole.WriteLine("[ProductionManager] ProductionWindow:SubscribeToSignals Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Works only in ExecPart. It reads the GapNextPart element for this task and the next
        /// station, not the current one, takes the record's second sub-value, splits it into
        /// fields, strips quotes and brackets, and shows the PartData's PathProcName.
        /// </summary>
        private void UpdateActivePartName()
        {
            // Update the part name the robot is working on.
            if (_stateVal == (int)GapState.ExecPart)
            {
                try
                {
                    DclConsole.WriteLine("[ProductionManager] ProductionWindow:UpdateActivePartName getting part name.....");

                    int[] index = new int[2] { _taskIndex, _nextStation };
                    // Both indices are 1-based: the task index as obtained and the next station
                    // after its plus one.
                    string sGapNextPart = _radGapNextPart.Read(RapidData.ValueType.Value, index);

                    ArrayList myStrings = RapidDataConverter.GetSubValues2(sGapNextPart, false);
                    string[] subParts;
                    // A value with fewer than two sub-values throws here and is reported by the
                    // catch.
                    StringHelper.GetSubValues(myStrings[1].ToString(), out subParts);
                    // remove any surrounding quote marks
                    subParts = StringHelper.TrimArrayQuotes(subParts);
                    //remove brackets [ and ]
                    subParts = RemoveBrackets(subParts);

                    PartData nextPart = new PartData(_taskName, subParts);
                    _lblPart.Text = string.Format(_tpsRM.GetString("OPTGAP_PROCESSINGPART"), nextPart.PathProcName);
                }
                catch (Exception e)
                {
                    DclConsole.WriteLine("[ProductionManager] ProductionWindow:UpdateActivePartName Exception: " + e.Message);
                    ExceptionHelp.HandleException(this, "UpdateActivePartName", e);
                }
            }
        }

        /// <summary>
        /// Changes the given array in place and returns the same reference; e.g. "[1,2]" becomes
        /// "1,2". A null element throws.
        /// </summary>
        private string[] RemoveBrackets(string[] inArr)
        {
            for (int i = 0; i < inArr.Length; i++)
            {
                string part = inArr[i];
                inArr[i] = part.Replace("[", "");
                inArr[i] = inArr[i].Replace("]", "");
            }
            return inArr;
        }

        /// <summary>
        /// Rebuilds the whole list from the logger's buffer. Each kept entry is inserted at index
        /// 0, so the last buffer entry ends up on top. The time uses the "u" pattern yyyy-MM-dd
        /// HH:mm:ssZ with the Z removed.
        /// </summary>
        private void UpdateLogMessages()
        {
            try
            {
                TpxEventArgs[] instrArr = _msgLogger.MsgBuffer;
                DateTime time;
                string message = string.Empty;
                string strTime;
                lock (_logListView)
                {
                    _logListView.SuspendLayout();
                    _logListView.Items.Clear();
                    foreach (TpxEventArgs instr in instrArr)
                    {
                        if (_allLogFromTasks.Contains(instr.TaskName))
                        {
                            ListViewItem lvItem;
                            time = instr.Time;
                            strTime = time.ToString("u").Replace("Z", "");
                            if (instr.UIData != null)
                            {
                                // Entries with UI data show its Header instead of their text.
                                message = instr.UIData.Header;
                            }
                            else
                            {
                                // Entries without <UIData> node are logged with quotes
                                message = instr.Text.Trim(new char[] { ' ', '\"' });
                                if (message == null || message == string.Empty)
                                {
                                    // An entry whose text is empty or only quotes and spaces is
                                    // not listed; the later buffer entries still are.
                                    continue;
                                }
                            }

                            lvItem = new ListViewItem(strTime);
                            lvItem.SubItems.Add(message);
                            _logListView.Items.Insert(0, lvItem);
                        }
                    }
                    _logListView.ResumeLayout();
                }  // lock (_logListView)
            }
            catch (Exception e)
            {
                DclConsole.WriteLine("[ProductionManager] ProductionWindow:UpdateLogMessages Exception: " + e.Message);
                ExceptionHelp.HandleException(this, "UpdateLogMessages", e);
            }
        }

        private void _msgLogger_MsgLogged(object sender, TpxMsgLoggerEventArgs e)
        {
            // The logger may raise its event on another thread; Invoke runs the update on the UI
            // thread and waits for it.
            Invoke(new EventHandler(UpdateUIOnMsgLoggedEvent),
                 new object[] { sender, e });
        }

        DateTime _recentMessageTimestamp = DateTime.MinValue;

        /// <summary>
        /// Adds one live message to the top of the list and drops the bottom row when the count
        /// passes the logger's MaxLoggedMessages; e.g. with a limit of 100, the 101st insert
        /// removes the oldest row. Unlike the rebuild, this path keeps the text untrimmed and keeps
        /// empty messages.
        /// </summary>
        private void UpdateUIOnMsgLoggedEvent(object sender, EventArgs e)
        {
            try
            {
                // Arguments of another type give null here, and the next line's exception is
                // caught below.
                TpxMsgLoggerEventArgs eArg = e as TpxMsgLoggerEventArgs;
                TpxEventArgs instr = eArg.Instr;
                if (_allLogFromTasks.Contains(instr.TaskName))
                {
                    DateTime time = instr.Time;
                    string message = string.Empty;
                    bool msgFound = false;
                    if (instr.UIData != null)
                    {
                        message = instr.UIData.Header;
                        msgFound = true;
                    }
                    else
                    {
                        message = instr.Text;
                        msgFound = true;
                    }

                    if (msgFound)
                    {
                        //Add log message to the UI list view
                        string strTime = time.ToString("u").Replace("Z", "");
                        ListViewItem lvItem = new ListViewItem(strTime);
                        lvItem.SubItems.Add(message);
                        lock (_logListView)
                        {
                            _logListView.SuspendLayout();
                            _logListView.Items.Insert(0, lvItem);
                            if (_logListView.Items.Count > _msgLogger.MaxLoggedMessages)
                            {
                                _logListView.Items.RemoveAt(_logListView.Items.Count - 1);
                            }
                            _logListView.ResumeLayout();
                        }   // lock (_logListView)
                    }
                }
            }
            catch (Exception ex)
            {
                DclConsole.WriteLine("[ProductionManager] ProductionWindow: UpdateUIOnMsgLoggedEvent Exception: " + ex.Message);
                ExceptionHelp.HandleException(this, "ProductionManager:UpdateUIOnMsgLoggedEvent", ex);
            }

        }

        ///-----------------------------------------------------
        /// <summary>
        /// Event handler for when 'Close' menu item in Command bar is pressed.
        ///</summary>
        private void CloseItem_Click(object sender, EventArgs e)
        {
            //Ask Parent to close
            if (Closed != null)
            {
                // Nothing happens when no handler is attached.
                Closed(this, EventArgs.Empty);
            }
        }

        ///-----------------------------------------------------------
        /// <summary>
        /// Event handler for when "Move production pointer" menu is pressed.
        /// </summary>

        private void MovePPToMain_Clicked(object sender, EventArgs e)
        {
            // Warn user that he is about to reset production pointer.
            string message;
            // With more than one GAP task the warning says all pointers will be reset, which
            // matches MovePPToMain resetting every normal task.
            if (_cellConfig.NrOfGapTasks > 1)
            {
                message = _tpsRM.GetString("VIEWPROD_TXT_WARNRESETPPALL");
            }
            else
            {
                message = _tpsRM.GetString("VIEWPROD_TXT_WARNRESETPP");
            }

            // Returns without waiting; the user's answer arrives in Warning_MovePPToMain_Click.
            GTPUMessageBox.Show(null, new MessageBoxEventHandler(Warning_MovePPToMain_Click), message, _tpsRM.GetString("VIEWPROD_TXT_RESETPCPCAPTION"), MessageBoxIcon.Warning, MessageBoxButtons.YesNo);
        }

        // Event handler for MessageBox result 
        private void Warning_MovePPToMain_Click(object sender, MessageBoxEventArgs e)
        {
            // If the user has pressed Yes, reset the program pointers
            if (e.DialogResult == DialogResult.Yes)
            {
                MovePPToMain();
            }
        }

        /// <summary>
        /// Refuses while RAPID is running. Otherwise it resets the program pointer of each
        /// Normal-type task one at a time, so one failure does not stop the rest, and lists the
        /// failed task names in one error box. The outer catch covers failures of the status check
        /// or the task lookup.
        /// </summary>
        private void MovePPToMain()
        {
            try
            {
                StringBuilder exceptionInvokingTaskNames = null;

                // Don't perform the reset if rapid is executing.
                if (_controller.Rapid.ExecutionStatus == Controllers.RapidDomain.ExecutionStatus.Running)
                {
                    GTPUMessageBox.Show(null, null, _tpsRM.GetString("VIEWPROD_TXT_TASKEXECUTING"), _tpsRM.GetString("VIEWPROD_TXT_RESETPCPCAPTION"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                    return;
                }
                
                // Reset the program pointer of each normal task.
                Controllers.RapidDomain.Task[] allTasks = _controller.Rapid.GetTasks();
                foreach (Controllers.RapidDomain.Task task in allTasks)
                {
                    try
                    {
                        if (task.TaskType == Controllers.RapidDomain.TaskType.Normal)
                        {
                            task.ResetProgramPointer();
                        }
                    }
                    catch
                    {
                        // The first failure creates the builder and later ones add a separator
                        // first; failures in A and B give "A, B".
                        if (exceptionInvokingTaskNames == null)
                        {
                            exceptionInvokingTaskNames = new StringBuilder();
                        }
                        else
                        {
                            exceptionInvokingTaskNames.Append(", ");
                        }

                        exceptionInvokingTaskNames.Append(task.Name);
                    }

                    // Each task object is disposed, whether or not it was normal and whether or
                    // not its reset failed.
                    task.Dispose();
                }

                // If any task could not be moved to the main routine, display this to user.
                if (exceptionInvokingTaskNames != null)
                {
                    string message = _tpsRM.GetString("OPTGAP_UNABLETORESETPP");
                    string title = _tpsRM.GetString("OPTGAP_RESETPP");
                    message = string.Format("{0}\n\nTask(s): {1}", message, exceptionInvokingTaskNames);

                    GTPUMessageBox.Show(null, null, message, title, MessageBoxIcon.Error, MessageBoxButtons.OK);
                }
            }
            catch
            {
                GTPUMessageBox.Show(null, null, _tpsRM.GetString("OPTGAP_UNABLETORESETPP"), _tpsRM.GetString("OPTGAP_RESETPP"), MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
        }

        ///-----------------------------------------------------------
        /// <summary>
        /// Event handler for when "Status Info" menu is pressed.
        /// </summary>
        private void StatusInfo_Clicked(object sender, EventArgs e)
        {
            // Each click creates a new status window sized to cover this control and brought to
            // the front; it is remembered as _activeView so task menu calls reach it, and it is
            // disposed when it raises Closed.
            StatusInfoWindow sW = new StatusInfoWindow(_taskName);
            this.Controls.Add(sW);

            sW.Size = new Size(this.Width, this.Height);
            sW.Show();
            sW.BringToFront();
            sW.Closed += new EventHandler(statusInfoWindow_Close);

            _activeView = sW;
            // Activated at once because it is now the visible view.
            sW.TaskMenuActivate();
        }

        /// <summary>
        /// Disposing the child removes it from this control's Controls, and clearing _activeView
        /// stops forwarding task menu calls.
        /// </summary>
        private void statusInfoWindow_Close(object sender, EventArgs e)
        {
            ((StatusInfoWindow)sender).Dispose();
            sender = null;
            _activeView = null;
        }


        // Task Execution state event handling...
        private void _rapid_ExecutionChange(object sender, Task.ExecutionStateArgs args)
        {
            // Execution events arrive off the UI thread, so the command bar update is run through
            // Invoke.
            Invoke(new EventHandler(ExecutionChangedHandler),
                 new object[] { sender, args });
        }

        private void ExecutionChangedHandler(object sender, EventArgs e)
        {
            UpdateCmdBar();
        }

        /// <summary>
        /// Move PP is offered only when the active task is not running; Invalidate redraws the bar
        /// with the new state. Needs the task created in Init.
        /// </summary>
        private void UpdateCmdBar()
        {
            miMovePP.Enabled = (_activeTask.ExecutionState != ExecutionState.Running);
            _cmdBar.Invalidate();
        }

        private void _onMenuItemPressed(object sender, EventArgs e)
        {
            if (_allLogFromTasks == null)
            {
                _allLogFromTasks = new ArrayList();
            }

            // The filter set is rebuilt from every checked item after toggling the pressed one, and
            // the shown log is then rebuilt from the buffer, so both follow the menu check marks.
            _allLogFromTasks.Clear();

            MenuItem selectedMI = (MenuItem)sender;
            selectedMI.Checked = !selectedMI.Checked;

            foreach (MenuItem m in miFilter.MenuItems)
            {
                if (m.Checked)
                {
                    // A checked item's text is its common name, the key under which AddFilterItems
                    // stored the task name.
                    _allLogFromTasks.Add(_htTaskNameMapping[m.Text]);
                }
            }

            // Redraws the log from the buffer so it matches the new filter at once.
            UpdateLogMessages();
        }

        /// <summary>
        /// Runs on the signal's thread; it logs the value and passes the update to the UI thread.
        /// Any exception here is dropped.
        /// </summary>
        private void soGAP_STATION_SignalChanged(object sender, SignalChangedEventArgs e)
        {
            try
            {
                DclConsole.WriteLine("[ProductionManager] ProductionWindow : soGAP_STATION_SignalChanged to: " +
                    e.NewSignalState.Value.ToString());

                Invoke(new SignalChangedEventHandler(UpdateUI_soGAP_STATION_SignalChanged),
                                        new object[] { this, e });
            }
            catch (Exception)
            {
            }
        }

        private void UpdateUI_soGAP_STATION_SignalChanged(object sender, SignalChangedEventArgs e)
        {
            try
            {
                // The float signal value is rounded before use; e.g. 1.9999 becomes 2, shown as
                // station 3.
                int signalValue = (int)Math.Round(e.NewSignalState.Value);
                //Add 1 for indexing base
                _atStation = signalValue + 1;
                // Both the station text and the part name depend on the station, so both are
                // refreshed.
                UpdateStationText();
                UpdateActivePartName();
            }
            catch (Exception ex)
            {
                DclConsole.WriteLine("[ProductionManager] ProductionWindow : soGAP_STATE_SignalChanged Exception: " + ex.Message);
                ExceptionHelp.HandleException(this, "soGAP_STATE_SignalChanged", ex);
            }
        }

        private void soGAP_NEXTSTN_SignalChanged(object sender, SignalChangedEventArgs e)
        {
            try
            {
                DclConsole.WriteLine("[ProductionManager] ProductionWindow : soGAP_NEXTSTN_SignalChanged to: " +
                    e.NewSignalState.Value.ToString());

                Invoke(new SignalChangedEventHandler(UpdateUI_soGAP_NEXTSTN_SignalChanged),
                    new object[] { this, e });
            }
            catch (Exception)
            {
            }
        }

        private void UpdateUI_soGAP_NEXTSTN_SignalChanged(object sender, SignalChangedEventArgs e)
        {
            try
            {
                int signalValue = (int)Math.Round(e.NewSignalState.Value);
                //Add 1 for indexing base
                _nextStation = signalValue + 1;
                UpdateStationText();
                UpdateActivePartName();
            }
            catch (Exception ex)
            {
                DclConsole.WriteLine("[ProductionManager] ProductionWindow : UpdateUI_soGAP_NEXTSTN_SignalChanged Exception: " + ex.Message);
                ExceptionHelp.HandleException(this, "soGAP_STATE_SignalChanged", ex);
            }
        }

        /// <summary>
        /// During ExecPart, differing stations mean the robot is indexing: e.g. at station 2 with
        /// next station 3, the OPTGAP_INDEXING text filled with "3" is placed inside the
        /// OPTGAP_ATSTATION text. Otherwise the current station number is shown.
        /// </summary>
        private void UpdateStationText()
        {
            if (_atStation != _nextStation && _stateVal == (int)GapState.ExecPart)
            {
                string tempText = string.Format(_tpsRM.GetString("OPTGAP_INDEXING"), _nextStation.ToString());
                _lblAtStation.Text = string.Format(_tpsRM.GetString("OPTGAP_ATSTATION"), tempText);
            }
            else
            {
                _lblAtStation.Text = string.Format(_tpsRM.GetString("OPTGAP_ATSTATION"), _atStation.ToString());
            }
        }

        private void soGAP_STATE_SignalChanged(object sender, SignalChangedEventArgs e)
        {
            try
            {
                DclConsole.WriteLine("[ProductionManager] ProductionWindow : soGAP_STATE_SignalChanged to: " +
                    e.NewSignalState.Value.ToString());

                // BeginInvoke queues the update and returns at once, unlike the station handlers'
                // Invoke.
                BeginInvoke(new SignalChangedEventHandler(UpdateUI_soGAP_STATE_SignalChanged),
                    new object[] { this, e });
            }
            catch (Exception)
            {
            }
        }

        private void UpdateUI_soGAP_STATE_SignalChanged(object sender, SignalChangedEventArgs e)
        {
            UpdateUiGapState(e.NewSignalState.Value);
        }

        /// <summary>
        /// The part label is reset first, and only the ExecPart branch sets it again. The rounded
        /// value is compared with the previous state to tell a new part from a resumed one. Ready
        /// to ExecPart shows the last cycle time, restarts the clock and starts the timer. ExecPart
        /// to NotExecuting with the timer on marks the part paused, and a later ExecPart resumes
        /// counting from the original start, so the stopped time is included. A start without a
        /// pause or change shows "-".
        /// </summary>
        private void UpdateUiGapState(float gapStateValue)
        {
            try
            {
                _lblPart.Text = string.Format(_tpsRM.GetString("OPTGAP_PROCESSINGPART"), "   -");

                int oldState = _stateVal;
                _stateVal = (int)Math.Round(gapStateValue);

                switch (_stateVal)
                {
                    case (int)GapState.NotExecuting:
                        if (_timer.Enabled)
                        {
                            // Only a stop during a running count counts as a pause.
                            _partPaused = true;
                        }
                        _timer.Enabled = false;
                        break;

                    case (int)GapState.Ready:
                        _partPaused = false;
                        _timer.Enabled = false;
                        // At Ready the label shows the final part cycle time read from the task
                        // instead of the local count.
                        UpdateCycleTime();
                        UpdatePreviousCycleTime();
                        break;

                    case (int)GapState.ExecSetupRoutine:
                        break;

                    case (int)GapState.ExecPart:
                        UpdateStationText();
                        UpdateActivePartName();
                        UpdatePreviousCycleTime();
                        // Starts or resumes the count only on a real state change that is not a
                        // plain start from NotExecuting, or when a paused part continues.
                        if (oldState != _stateVal && (oldState != (int)GapState.NotExecuting || _partPaused))
                        {
                            if (_partPaused)
                            {
                                // Start time is kept, so the shown value includes the time spent
                                // paused.
                                UpdateTempCycleTime();
                            }
                            else
                            {
                                UpdateCycleTime();
                                _cycleStartDateTime = DateTime.Now;
                            }
                            if (_timer != null)
                            {
                                _timer.Enabled = true;
                            }
                        }
                        else
                        {
                            _lblPartCycleTimeVal.Text = "-";
                        }
                        break;

                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                DclConsole.WriteLine("[ProductionManager] ProductionWindow : soGAP_STATE_SignalChanged Exception: " + e.Message);
                ExceptionHelp.HandleException(this, "soGAP_STATE_SignalChanged", e);
            }
        }

        /// <summary>
        /// Reads nGapPartCycTime from the task's RAPID data, parses its text with the invariant
        /// culture and shows one decimal; e.g. 12.34 is shown as "12.3". The RapidData handle is
        /// disposed as soon as the value is read.
        /// </summary>
        private void UpdateCycleTime()
        {
            DRAVEVIO.Robotics.Controllers.RapidDomain.Num cycleTime;
            using (DRAVEVIO.Robotics.Controllers.RapidDomain.RapidData rdCycleTime = _controller.Rapid.GetRapidData(_taskName + "/#SYS", "nGapPartCycTime"))
            {
                cycleTime = (DRAVEVIO.Robotics.Controllers.RapidDomain.Num)rdCycleTime.Value;
            }

            _lblPartCycleTimeVal.Text = float.Parse(cycleTime.ToString(), CultureInfo.InvariantCulture).ToString("f01", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Same as UpdateCycleTime for nGapPartCycTimePrev, but a value that rounds to "0.0" leaves
        /// the label blank instead; e.g. 0.04 shows nothing.
        /// </summary>
        private void UpdatePreviousCycleTime()
        {
            DRAVEVIO.Robotics.Controllers.RapidDomain.Num cycleTime;
            using (DRAVEVIO.Robotics.Controllers.RapidDomain.RapidData rdCycleTime = _controller.Rapid.GetRapidData(_taskName + "/#SYS", "nGapPartCycTimePrev"))
            {
                cycleTime = (DRAVEVIO.Robotics.Controllers.RapidDomain.Num)rdCycleTime.Value;
            }
            string cycletimeStr = float.Parse(cycleTime.ToString(), CultureInfo.InvariantCulture).ToString("f01", CultureInfo.InvariantCulture);
            if (cycletimeStr != "0.0")
            {
                _lblPartCycleTimePrevVal.Text = cycletimeStr;
            }
            else
            {
                _lblPartCycleTimePrevVal.Text = "";
            }
        }

        private void _timer_Tick(object sender, System.EventArgs e)
        {
            // Every 500 ms while a part runs, the elapsed time is refreshed.
            UpdateTempCycleTime();
        }

        private void UpdateTempCycleTime()
        {
            // Milliseconds are scaled to seconds; e.g. 83,420 ms is shown as "83.4".
            float diff = ((float)(DateTime.Now - this._cycleStartDateTime).TotalMilliseconds) * 0.001f;
            _lblPartCycleTimeVal.Text = diff.ToString("F1", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Forwards activation to the open status window, if any; with none open nothing happens.
        /// </summary>
        public void TaskMenuActivate()
        {
            ITaskMenuActivation statusInfoWnd = _activeView as ITaskMenuActivation;
            if (statusInfoWnd != null)
                statusInfoWnd.TaskMenuActivate();
        }

        /// <summary>
        /// Forwards deactivation the same way as TaskMenuActivate.
        /// </summary>
        public void TaskMenuDeactivate()
        {
            ITaskMenuActivation statusInfoWnd = _activeView as ITaskMenuActivation;
            if (statusInfoWnd != null)
                statusInfoWnd.TaskMenuDeactivate();
        }
    }
}
