/*
 * Shows the controller's part data for one station of one task in a list view, so the operator can
 * pick a part, create, edit or delete one, open its program, or run it as a test. On construction,
 * Init loads the part records from the task, files each one under the stations its station bitmask
 * names, and fills the list for this station. UpdateCmdBar then enables commands from the
 * operating mode, the task's run state, the signal read from _gapStateGroupSignal and the selected
 * item, and it runs again after every selection, reload and controller event. OK and Cancel store
 * Result and raise Closed, and the owner then reads SelectedPart, CrossCheckResult and
 * TaskListIsValid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using Controller = DRAVEVIO.Robotics.Controllers.Controller;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Processes.ProductionManager;
using Module=DRAVEVIO.Robotics.Dcl.Rapid.Module;
using MenuItem=DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using MainMenu=DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using ContextMenu=DRAVEVIO.Robotics.Tps.Windows.Forms.ContextMenu;
using ListView=DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem=DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader=DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using PictureBox=DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox;
using Label=System.Windows.Forms.Label;

namespace DRAVEVIO.Robotics.Processes.Gap
{
	/// <summary>
	/// A control hosted inside a parent view; its message boxes are parented four levels up the
	/// Parent chain, so it needs that nesting in place before any command is used.
	/// </summary>
	public class SelectPartDialog : TpsControl, ITaskMenuActivation
	{
		/// <summary>
		/// Supplies every caption and image shown here, loaded from the strings resources of
		/// ProdMgrTexts.dll.
		/// </summary>
		private TpsResourceManager _tpsRm = new TpsResourceManager("DRAVEVIO.Robotics.Processes.Gap.Resources.strings", TafAssembly.Load("ProdMgrTexts.dll"));

		#region		Implementation of IDisposable pattern

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if(!IsDisposed)
				{
					if(disposing)
					{
						_activeTask.ExecutionStateChange -= new DRAVEVIO.Robotics.Dcl.Rapid.Task.ExecutionStateChangeHandler(_rapid_ExecutionChange);
						_listView.TapAndHold -= new System.EventHandler(this._listView_TapAndHold);

						//null object references
						if(null != _rdBrowser)
							_rdBrowser = null;
						if(_taskLink != null)
							_taskLink =null;	
						if(null != _commandBar)
						{
							_commandBar.Dispose();
							_commandBar = null;
						}
						if(null != _mainMenu)    //component
						{
							_mainMenu = null;
						}
						if(null != _listView)
						{
							_listView.Dispose();
							_listView = null;
						}
						if(_headerLabel != null)
						{
							_headerLabel.Dispose();
							_headerLabel=null;
						}

						if(_crossCheckResult != null)
							_crossCheckResult=null;

						if(_previewPartPictureBox != null)
						{
							_previewPartPictureBox.Dispose();
							_previewPartPictureBox=null;
						}
						
					}
					if(null != _editPartDataDialog)
					{
						_editPartDataDialog.Dispose();
						_editPartDataDialog = null;
					}

					if( null != _controller)
					{
						_controller.OperatingModeChanged -=new OperatingModeChangedEventHandler(_controller_OpModeChange);
						_controller = null;
					}
					if( null != _activeTask)
					{
						_activeTask.Dispose();
						_activeTask = null;
					}
					if(null != _radGapNextProc)
					{
						_radGapNextProc.Dispose();
						_radGapNextProc = null;
					}
					if(null != _radCurrTaskList)
					{
						_radCurrTaskList.Dispose();
						_radCurrTaskList = null;
					}
					if(null != _gapStateGroupSignal)
					{
						_gapStateGroupSignal.Dispose();
						_gapStateGroupSignal = null;
					}
					if(null != doGAP_ERR)
					{
						doGAP_ERR.Dispose();
						doGAP_ERR = null;
					}
					if(null != doGAP_GO)
					{
						doGAP_GO.Dispose();
						doGAP_GO = null;
					}
					if(null != doGAP_EXTCMD)
					{
						doGAP_EXTCMD.Dispose();
						doGAP_EXTCMD = null;
					}
					base.Dispose(disposing);
				}
			}
			catch (Exception exc)
			{	
				ExceptionHelp.TraceHandledSystemExceptions(this,  "Dispose", exc );
			}
		}

		#endregion
		
		#region	Private data members
		/// <summary>
		/// Compared with the HResult of a GeneralException in RemoveData; a match turns a failed
		/// removal into an offer to force it.
		/// </summary>
		private const int DataVariableUsedCode = -1073442805;
		/// <summary>
		/// Starts as OK and is changed only by the OK and Cancel paths just before Closed is
		/// raised.
		/// </summary>
		private DialogResult _dialogResult = DialogResult.OK;
		private Controller _controller = null;
		private RapidDataBrowser _rdBrowser = null;
		private CommandBar _commandBar = null;
		private TaskLink _taskLink = null;

		private MenuItem _testPartMenuItem = null;
		private MenuItem _newMenuItem = null;
		private MenuItem _okMenuItem = null;
		private MenuItem _cancelMenuItem = null;
		private MenuItem _editMenuItem = null;
		private MenuItem _changeValueMenuItem = null;
		private MenuItem _deleteMenuItem = null;
		private EventHandler _closed;
		private MainMenu _mainMenu = null;
		private string _taskName = "";
		/// <summary>
		/// One-based task number given by the caller; Init subtracts one to build the I/O signal
		/// names.
		/// </summary>
		private int _taskIndex = -1;
		private int _stationNo = -1;
		private Task _activeTask = null;
		private ListView _listView = null;
		/// <summary>
		/// The item tapped last. _listView_ItemClick compares it with the current selection, so a
		/// second tap on the same item opens the value editor.
		/// </summary>
		private ListViewItem _selectedItem = null;
		private ContextMenu _contextMenu = null;
		/// <summary>
		/// Part captured on tap-and-hold so that OnEditProgramClick still works on that part if the
		/// selection changes before the menu item is clicked.
		/// </summary>
		private PartData _pdPartDataContextMenuCache = null;

		private RapidDataInfo	_rdiTaskIndex = null;
		private ColumnHeader _partColumnHeader = null;
		private ColumnHeader _descriptionColumnHeader = null;
		private CrossCheckList _crossCheckResult = null;

		private PictureBox _headerPictureBox = null;
		private MyPictureBox _previewPartPictureBox = null;
		private Label _headerLabel = null;
		private TpsLabel _stationLabel = null;

		private EventHandler _invokeOpModeChangeEventHandler;
		private ITpsViewLaunchServices _tpsSite;

		/// <summary>
		/// Active part for each station, keyed by station number; compared by URL after an edit to
		/// decide whether the next-part array must be rewritten.
		/// </summary>
		private Hashtable _htActiveParts;	
		private RapidArrayData _radGapNextPart = null;
		/// <summary>
		/// Items whose procedure is missing from the task. OK and the edit-program menu item are
		/// disabled while one of them is selected.
		/// </summary>
		private List<ListViewItem> _brokenPartList = new List<ListViewItem>();

		private RapidDataInfo  _rdiGapNextProc = null;
		private RapidArrayData _radGapNextProc = null;

		private RapidDataInfo  _rdiCurrTaskList = null;
		private RapidArrayData _radCurrTaskList = null;

		private DigitalSignal doGAP_ERR = null;
		private DigitalSignal doGAP_EXTCMD = null;
		private DigitalSignal doGAP_GO = null;
		private GroupSignal _gapStateGroupSignal = null;
		/// <summary>
		/// Nine slots so that stations 1 to 8 can be used as direct indexes;
		/// SplitPartdataIntoStations fills slots 1 to 8 and leaves slot 0 as an empty list.
		/// </summary>
		private object[] _stationsWithParts = new object[9];

		private bool _taskListIsValid = true;
		private EditPartDataDialog _editPartDataDialog = null;
		#endregion
		#region Constructors

		/// <summary>
		/// Stores the caller's objects before InitializeComponent, since InitializeComponent reads
		/// _stationNo for the station caption. Init(false) then creates the task, signals and
		/// arrays and loads the list.
		/// </summary>
		public SelectPartDialog(ITpsViewLaunchServices tpsSite, string taskName, TaskLink taskLink, 
			int taskIndex, int stationNo, RapidDataBrowser rdBrowser, Controller controller, RapidArrayData radGapNextPart, Hashtable htActiveParts)
		{
			_tpsSite = tpsSite;
			_taskName = taskName;
			_taskLink = taskLink;
			_taskIndex = taskIndex;
			_stationNo = stationNo;
			_rdBrowser = rdBrowser;
			_controller = controller;
			_radGapNextPart = radGapNextPart;
			_htActiveParts = htActiveParts;

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Code added by programmer
			Init(false);
		}

		#endregion
	
		#region Public properties
		public event EventHandler Closed
		{
			add { _closed += value; }
			remove { _closed -= value; }
		}

		public DialogResult Result
		{
			get {return _dialogResult;}
		}
		
		/// <summary>
		/// The getter returns null when nothing is selected. The setter looks for an item whose
		/// part has the same data name, selects it, scrolls it into view and refreshes the preview
		/// and commands. Any failed comparison, a null value included, is traced and that item is
		/// skipped.
		/// </summary>
		public PartData SelectedPart
		{
			get
			{
				return (null == _listView.SelectedItem) ? null : (PartData)_listView.SelectedItem.Tag;
			}
			set
			{
				int index;
				foreach (ListViewItem item in _listView.Items)
				{
					try
					{
						if(((PartData)item.Tag).RapidDataInfo.Name == value.RapidDataInfo.Name)
						{
							index = _listView.Items.IndexOf(item);
							_listView.SelectedIndex = index;
							// Scrolling to the top first means the following call only moves down
							// as far as needed to show the item.
							_listView.EnsureVisible(0);
							_listView.EnsureVisible(index);
							_selectedItem = _listView.Items[index];

							UpdatePreviewPicture();
							UpdateCmdBar();
							break;
						}
					}
					catch(Exception exc)
					{	
						ExceptionHelp.TraceHandledSystemExceptions(this,  "PreSelectedPart", exc );
					}
				}
			}
		}

		/// <summary>
		/// Filled by CrossCheckProc when OK is pressed; it is null until then.
		/// </summary>
		public CrossCheckList CrossCheckResult
		{
			get {return _crossCheckResult;}
		}
		public bool TaskListIsValid
		{
			get {return _taskListIsValid;}
		}
		#endregion
	
		#region Private helper functions
		/// <summary>
		/// Builds the command bar, with Edit as a submenu holding Change value, a separator and
		/// Delete, together with the two-column list, the context menu, the labels and the
		/// pictures. Positions are set later by OnResize.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// _commandBar
			// 
			this._commandBar=new CommandBar();
			this._commandBar.Font=TpsFont.CommandBarFont;
			this._commandBar.Size=new Size(640, 43);

			// 
			// _mainMenu
			// 
			this._mainMenu=new MainMenu();

			//commandBarItem
			this._commandBar.Menu=this._mainMenu;

			// 
			// _testPartMenuItem
			// 
			this._testPartMenuItem=new MenuItem();
			this._testPartMenuItem.Text=_tpsRm.GetString("OPTGAP_TESTPART");
			this._testPartMenuItem.Width=128;
			this._testPartMenuItem.Click+=new System.EventHandler(this.cmdBarItemTestPart_Click);
			// 
			// _newMenuItem
			// 
			this._newMenuItem=new MenuItem();
			this._newMenuItem.Text=_tpsRm.GetString("OPTGAP_NEW");
			this._newMenuItem.Width=128;
			this._newMenuItem.Click+=new System.EventHandler(this.cmdBarItemNew_Click);	
			// 
			// _editMenuItem
			// 
			this._editMenuItem=new MenuItem();
			this._editMenuItem.Text=_tpsRm.GetString("OPTGAP_EDITVALUE");
			this._editMenuItem.DockToRight=true;
			this._editMenuItem.Width=128;
			this._editMenuItem.Enabled=false;
			// 
			// _changeValueMenuItem
			// 
			this._changeValueMenuItem=new MenuItem();
			this._changeValueMenuItem.Text=_tpsRm.GetString("OPTGAP_CHANGEVALUE");
			this._changeValueMenuItem.Width=128;
			this._changeValueMenuItem.Enabled=false;
			this._changeValueMenuItem.Click+=new System.EventHandler(this.cmdBarItemChangeValue_Click);
			// 
			// _deleteMenuItem
			// 
			this._deleteMenuItem=new MenuItem();
			this._deleteMenuItem.Text=_tpsRm.GetString("OPTGAP_DELETE");
			this._deleteMenuItem.Width=128;
			this._deleteMenuItem.Enabled=false;
			this._deleteMenuItem.Click+=new System.EventHandler(this.cmdBarItemDelete_Click);
			// 
			// _cancelMenuItem
			// 
			this._cancelMenuItem=new MenuItem();
			this._cancelMenuItem.Text=_tpsRm.GetString("COMMON_TXT_CANCEL");
			this._cancelMenuItem.Width=128;
			this._cancelMenuItem.DockToRight=true;
			this._cancelMenuItem.Click+=new System.EventHandler(this.cmdBarItemCancel_Click);
			// 
			// _okMenuItem
			// 
			this._okMenuItem=new MenuItem();
			this._okMenuItem.Text=_tpsRm.GetString("COMMON_TXT_OK");
			this._okMenuItem.DockToRight=true;
			this._okMenuItem.Width=128;
			this._okMenuItem.Click+=new System.EventHandler(this.cmdBarItemOk_Click);

			//adding a separator
			MenuItem separator = new MenuItem("-");

			//adding them to the menu
			this._editMenuItem.MenuItems.Add(_changeValueMenuItem);
			this._editMenuItem.MenuItems.Add(separator);
			this._editMenuItem.MenuItems.Add(_deleteMenuItem);
		
			this._mainMenu.MenuItems.Add(_testPartMenuItem);
			this._mainMenu.MenuItems.Add(_newMenuItem);
			this._mainMenu.MenuItems.Add(_editMenuItem);
			this._mainMenu.MenuItems.Add(_okMenuItem);
			this._mainMenu.MenuItems.Add(_cancelMenuItem);

			//initializes columns
			this._partColumnHeader=new ColumnHeader();
			this._partColumnHeader.Width = 140;
			this._partColumnHeader.Text = _tpsRm.GetString("OPTGAP_PART");
			this._descriptionColumnHeader=new ColumnHeader();
			this._descriptionColumnHeader.Width = 320;
			this._descriptionColumnHeader.Text = _tpsRm.GetString("OPTGAP_DESCRIPTION");
			this._listView=new ListView();
			this._listView.Columns.Add(this._partColumnHeader);
			this._listView.Columns.Add(this._descriptionColumnHeader);

			this._listView.ForeColor = Color.Black;
			this._listView.View=View.Details;
			this._listView.Font=TpsFont.Font13;
			this._listView.Size=new Size(440, 200);
			this._listView.BringToFront();
			this._listView.ShowSelection = true;
			this._listView.ItemActivate += new System.EventHandler(_listView_ItemClick);
			this._listView.TapAndHold += new System.EventHandler(_listView_TapAndHold);
			this._listView.Sorting = DRAVEVIO.Robotics.Tps.Windows.Forms.SortOrder.None;
			
			this._contextMenu = new ContextMenu();
			this._contextMenu.PopUp += new EventHandler(_contextMenu_PopUp);

			MenuItem editItem = new MenuItem();
			editItem.Text = this._tpsRm.GetString("OPTGAP_EDITPROGRAM");
			editItem.Enabled = true;
			editItem.Click += new EventHandler(OnEditProgramClick);
			this._contextMenu.MenuItems.Add(editItem);

			this._listView.ContextMenu = this._contextMenu;

			//Create & initialize the header Label
			this._headerLabel = new Label();
			this._headerLabel.Text = _tpsRm.GetString("OPTGAP_SELECTPARTFROMLISTORCREATENEW");
			this._headerLabel.Size = new Size(490,25);
			this._headerLabel.Font=TpsFont.Font14b;
			// 
			// _stationLabel
			// 
			this._stationLabel=new TpsLabel();
			this._stationLabel.Text=String.Format(_tpsRm.GetString("OPTGAP_STATION"), _stationNo);
			this._stationLabel.Font=TpsFont.CaptionFont;
			this._stationLabel.ForeColor=Color.Green;
			this._stationLabel.Size=new Size(490, 20);

			//Creating preview picture
			this._previewPartPictureBox=new MyPictureBox();
			this._previewPartPictureBox.Size=new Size(640-this._listView.Width, this._listView.Height);
			this._previewPartPictureBox.SizeMode=PictureBoxSizeMode.StretchImage;
			this._previewPartPictureBox.Text = _tpsRm.GetString("OPTGAP_NOPREVIEWPIC");

			//Creating a picture box to insert in the header
			this._headerPictureBox = new DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox();
			this._headerPictureBox.Image = _tpsRm.GetImage("GapPartSelectSymbol.gif");
			int width = this._headerPictureBox.Image.Width;
			int height = this._headerPictureBox.Image.Height;
			this._headerPictureBox.Bounds =  new Rectangle(620-width, 40-height/2, width, height);

			this.Controls.Add(this._headerPictureBox);
			
			// 
			// SelectPartDialog
			// 
			this.Controls.Add(this._commandBar);
			this.Controls.Add(this._listView);
			this.Controls.Add(this._headerLabel);
			this.Controls.Add(this._stationLabel);
			this.Controls.Add(this._previewPartPictureBox);

			this.BackColor = Color.White;
		}    

		/// <summary>
		/// Clearing _selectedItem before the context menu opens makes the next tap count as a new
		/// selection, so it cannot open the value editor by mistake.
		/// </summary>
		private void _contextMenu_PopUp(object sender, EventArgs e)
		{
			_selectedItem = null;
			UpdateCmdBar();
			UpdatePreviewPicture();
		}


		/// <summary>
		/// Stacks the command bar at the bottom, the list right above it and the preview to the
		/// right of the list at the same height. The header image is centred in the space above the
		/// list. Example: Height 390, list 200 and bar 43 put the list at y 147 and the image's
		/// centre at y 73.5.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			//Relocating controls when resized
			this._commandBar.Location=new Point(0, Height - _commandBar.Height);
			this._listView.Location=new Point(0, Height - _listView.Height - _commandBar.Height);
			this._headerPictureBox.Top = (int) (0.5 * (Height - this._listView.Height - _commandBar.Height) - 0.5 * this._headerPictureBox.Height);
			this._headerLabel.Location=new Point(20, _listView.Location.Y - _headerLabel.Height - 30);
			this._stationLabel.Location=new Point(5, 5);
			this._previewPartPictureBox.Location=new Point(this._listView.Width, Height - _listView.Height - _commandBar.Height);
		}
		
		/// <summary>
		/// With reInitialization false it sets up the task, the arrays and the per-task I/O
		/// signals, and subscribes to operating mode changes. With true it only reloads the parts
		/// and the list and refreshes the command bar and preview, so it can be called after any
		/// edit, delete or task menu activation.
		/// </summary>
		private void Init(bool reInitialization)
		{
			if(false == reInitialization)
			{
				if(null == _controller)
					_controller = new Controller();
				if(null == _rdBrowser)
					_rdBrowser = new RapidDataBrowser();

				//Create task info for the active task
				_activeTask = new Task(new TaskInfo(_taskName));
				_activeTask.ExecutionStateChange += new DRAVEVIO.Robotics.Dcl.Rapid.Task.ExecutionStateChangeHandler(_rapid_ExecutionChange);

				//Create Raid data info for GapNextProc
				_rdiGapNextProc = RapidDataInfo.CreateFromUrl("RAPID/GapNextProc");
				//Create Raid data array for GapNextProc
				_radGapNextProc = new RapidArrayData(_rdiGapNextProc);

				//Create Raid data info for GapCurrTaskList
				_rdiCurrTaskList = RapidDataInfo.CreateFromUrl("RAPID/GapCurrTaskList");
				//Create Raid data array for GapCurrTaskList
				_radCurrTaskList = new RapidArrayData(_rdiCurrTaskList);  

				// Signal names carry a zero-based suffix: task index 1 reads sgoGAP_STATE0,
				// soGAP_ERR0 and so on.
				int taskNoInSignal = _taskIndex - 1;

				//Getting signal GAP_STATE
				if(null != _gapStateGroupSignal)
				{
					_gapStateGroupSignal.Dispose();
					_gapStateGroupSignal = null;
				}
				_gapStateGroupSignal = (GroupSignal)_controller.IOSystem.GetSignal("sgoGAP_STATE"+taskNoInSignal);

				//Getting DO signals
				if(null != doGAP_ERR)
				{
					doGAP_ERR.Dispose();
					doGAP_ERR = null;
				}
				doGAP_ERR  = (DigitalSignal)_controller.IOSystem.GetSignal("soGAP_ERR"+taskNoInSignal);

				if(null != doGAP_EXTCMD)
				{
					doGAP_EXTCMD.Dispose();
					doGAP_EXTCMD = null;
				}
				doGAP_EXTCMD  = (DigitalSignal)_controller.IOSystem.GetSignal("soGAP_EXTCMD"+taskNoInSignal);

				if(null != doGAP_GO)
				{
					doGAP_GO.Dispose();
					doGAP_GO = null;
				}
				doGAP_GO  = (DigitalSignal)_controller.IOSystem.GetSignal("soGAP_GO"+taskNoInSignal);
			}

			// The station lists must be rebuilt before InitListView reads the list for _stationNo.
			SplitPartdataIntoStations();
			//Init listview
			InitListView();

			UpdateCmdBar();
			UpdatePreviewPicture();

			// Subscribes only after the first UpdateCmdBar, and only once, so reloads do not add
			// duplicate handlers.
			if(false == reInitialization)
			{
				_invokeOpModeChangeEventHandler = new EventHandler(InvokeOpModeChange);
				_controller.OperatingModeChanged += new OperatingModeChangedEventHandler(_controller_OpModeChange);
			}
		}

		/// <summary>
		/// The controller may raise the event off the UI thread; Invoke runs the command bar update
		/// on the control's thread and waits for it.
		/// </summary>
		private void _controller_OpModeChange(object sender, OperatingModeChangedEventArgs e)
		{
			//Retrieve new opmode in but invoke this method synchronusly
			this.Invoke(_invokeOpModeChangeEventHandler, new Object[] {sender, e});
		}

		private void InvokeOpModeChange(object sender, EventArgs e)
		{
			UpdateCmdBar();
		}

		/// <summary>
		/// Updates cmd bar menu item 
		/// </summary>
		private void UpdateCmdBar()
		{
			// modeIsInit is true only when the controller reports the Init operating mode.
			bool modeIsInit = (_controller.OperatingMode == ControllerOperatingMode.Init);

			// When the task is not running, editing is allowed outside Init mode for a selected
			// part that is not built in, and Test is always off. When it runs, editing is off and
			// Test needs the Ready state, a selected part with a procedure name and the station
			// check.
			if(ExecutionState.Running != _activeTask.ExecutionState)
			{
				bool modifyEnable;
				try
				{
					// A missing selection or a Tag that is not a PartData counts as not modifiable
					// instead of throwing.
					modifyEnable = (null !=_listView.SelectedItem && !((PartData)_listView.SelectedItem.Tag).RapidDataInfo.IsBuiltIn);
				}
				catch
				{
					modifyEnable = false;
				}
				this._newMenuItem.Enabled = !modeIsInit;
				this._editMenuItem.Enabled = modeIsInit ? false : modifyEnable;
				this._changeValueMenuItem.Enabled = modeIsInit ? false : modifyEnable;
				this._deleteMenuItem.Enabled = modeIsInit ? false : modifyEnable;
				this._testPartMenuItem.Enabled = false;  
			}
			else  // Task is running
			{
				// Disable NEW, MODIFY and DELETE during execution 
				this._editMenuItem.Enabled = false; 
				this._newMenuItem.Enabled = false; 
				this._changeValueMenuItem.Enabled = false; 
				this._deleteMenuItem.Enabled = false;

				byte stationMask = Utilities.GetStationMask(_stationNo);

				// Enable TEST only in single GAP mode, splitted GAP will not allow when some station is running leaving part in the other station
				this._testPartMenuItem.Enabled = false;
				if(_gapStateGroupSignal.GroupValue == (int)GapState.Ready && null != _listView.SelectedItem && ((PartData)_listView.SelectedItem.Tag).PathProcName != "")
				{
					// Off WinCE testing is always allowed. On WinCE it is allowed only when
					// modeIsInit is false.
					bool testAllowed = (Environment.OSVersion.Platform != PlatformID.WinCE) || !modeIsInit;
					// Passes only when every bit set in the task link's Station is also set in
					// this station's mask; a Station of zero passes.
					this._testPartMenuItem.Enabled = testAllowed && ((_taskLink.State.Station & stationMask) == _taskLink.State.Station);
				}
			}
			// OK needs a selection that is not in the broken list.
			this._okMenuItem.Enabled = !(null == _listView.SelectedItem || _brokenPartList.Contains(_listView.SelectedItem));

			this._commandBar.Invalidate();
		}

		/// <summary>
		/// Return the task index for the active task
		/// </summary>
		private int GetActiveTaskIndex()
		{
			// Get active task from RAPID in IRC5
			_rdiTaskIndex = RapidDataInfo.CreateFromUrl("RAPID/" + _taskName + "/#SYS/GAP_TASK_NO");
			// Convert.ToInt32 throws when the value read is not a whole number.
			string strIndex = _rdBrowser.ReadCurrentValue(_rdiTaskIndex);
			return Convert.ToInt32(strIndex);
		}

		/// <summary>
		/// Lists partdata declarations in the task and turns each current value into a PartData.
		/// Each value is split into fields, and their quotes and brackets are stripped. Any symbol
		/// that fails to read or parse is skipped, so the result can be shorter than the symbol
		/// list or empty.
		/// </summary>
		private List<PartData> GetParts()
		{
			List<PartData> parts = new List<PartData>();
			string path = _controller.Name + "/RAPID/" + _taskName + "/#SYS";
			RapidDataInfoCollection partdataSymbols = _rdBrowser.GetRapidData(path, "partdata", true, true, SymbolSearchMethod.InModuleDeclaration);

			foreach (RapidDataInfo partdataSymbol in partdataSymbols)
			{
				try
				{
					string[] aryUrl = partdataSymbol.Url.Split('/');
					// Keeps data declarations whose URL splits into at most four slash-separated
					// parts, and always keeps pdEMPTY, which gets the resource text for no part as
					// its description.
					bool include = ((partdataSymbol.SymbolType == SymbolType.DataDeclaration && aryUrl.Length <= 4) || partdataSymbol.Name == "pdEMPTY");
					DclConsole.WriteLine("Symbol " + partdataSymbol.Name + " ,include = " + include.ToString());
					if ( include )
					{
						string val = _rdBrowser.ReadCurrentValue(partdataSymbol);
						string[] subValues;
						StringHelper.GetSubValues(val, out subValues);
						subValues = StringHelper.TrimArrayQuotes(subValues);
						subValues = RemoveBrackets(subValues);
						PartData pd = new PartData(_taskName, subValues);

						if (partdataSymbol.Name == "pdEMPTY")
						{
							pd.Description = _tpsRm.GetString("OPTGAP_NO_PART_DESCRIPTION");
						}

						pd.RapidDataInfo = partdataSymbol;
						parts.Add(pd);
					}
				}
				catch(Exception)
				{
				}
			}
			return parts;
		}

		#region Splitted Gap

		/// <summary>
		/// Each bit of ValidStation puts the part under one station: bit value 1 goes to list 1,
		/// and bit value 128 goes to list 8. Example: ValidStation 5 (bits 1 and 4) puts the part
		/// in lists 1 and 3. The lists are cleared first so that a reload cannot duplicate entries.
		/// </summary>
		private void SplitPartdataIntoStations()
		{
			byte station1 = 1;
			byte station2 = 2;
			byte station3 = 4;
			byte station4 = 8;
			byte station5 = 16;
			byte station6 = 32;
			byte station7 = 64;
			byte station8 = 128;


			for(int i=0; i<=_stationsWithParts.Length-1; i++)
			{
				if (_stationsWithParts[i] != null)
				{
					((ArrayList)_stationsWithParts[i]).Clear();
				}
				else
				{
					ArrayList list = new ArrayList();
					_stationsWithParts[i] = list;
				}
			}

			foreach(PartData part in GetParts())
			{
				if ((part.ValidStation & station1) == station1)  
				{
					((ArrayList)_stationsWithParts[1]).Add(part); 
				}
				if ((part.ValidStation & station2) == station2) 
				{
					((ArrayList)_stationsWithParts[2]).Add(part); 
				}
				if ((part.ValidStation & station3) == station3)  
				{
					((ArrayList)_stationsWithParts[3]).Add(part); 
				}
				if ((part.ValidStation & station4) == station4) 
				{
					((ArrayList)_stationsWithParts[4]).Add(part); 
				}
				if ((part.ValidStation & station5) == station5) 
				{
					((ArrayList)_stationsWithParts[5]).Add(part); 
				}
				if ((part.ValidStation & station6) == station6) 
				{
					((ArrayList)_stationsWithParts[6]).Add(part); 
				}
				if ((part.ValidStation & station7) == station7)  
				{
					((ArrayList)_stationsWithParts[7]).Add(part); 
				}
				if ((part.ValidStation & station8) == station8) 
				{
					((ArrayList)_stationsWithParts[8]).Add(part); 
				}
			}
		}

		/// <summary>
		///  Initializing the list view with available parts
		/// </summary>
		private void InitListView()
		{
			//Creating a string array to store subitems for each listviewitem
			ListViewItem item = null;
			string missingStr = "<" + _tpsRm.GetString("OPTGAP_MISSINGPROC") +">";
			string noPartStr = " <" + _tpsRm.GetString("OPTGAP_EMPTY") +">";
			_brokenPartList.Clear();
			string selectedPartName = null;
			ListViewItem newSelectedItem = null;
			if(null != _listView.SelectedItem)
			{
				selectedPartName = ((PartData)_listView.SelectedItem.Tag).RapidDataInfo.Name;
			}
			_listView.SuspendLayout();
			_listView.Items.Clear();

			// _stationNo must lie between 0 and 8, or the index is out of range.
			ArrayList partsWithStation = ((ArrayList)_stationsWithParts[_stationNo]);
			foreach(PartData partData in partsWithStation)
			{
				item = new ListViewItem(partData.ProcTitle);
				if(item.Text == String.Empty)
				{
					item.Text = noPartStr;
				}
				// A named procedure that is not dynamic and not found in the task marks the part
				// as broken; its description column shows the missing marker in place of the
				// description.
				if((partData.PathProcName != "") && !partData.IsDynamic && !RapidUtilities.Instance.ProcedureExistsInTask(_taskName, partData.PathProcName))
				{
					item.SubItems.Add(missingStr);
					_brokenPartList.Add(item);
				}
				else if(partData.Description != "")
				{
					item.SubItems.Add(partData.Description);
				}
				else
				{
					item.SubItems.Add("-");
				}
				item.Tag = partData;
				this._listView.Items.Add(item);
				
				if(selectedPartName != null && selectedPartName == partData.RapidDataInfo.Name)
				{
					newSelectedItem = item;
				}
			}

			// Sorting is set to None in InitializeComponent, so the order stays as loaded.
			_listView.Sort();
			this._listView.ResumeLayout();
			// When the previous part is no longer listed, _selectedItem becomes null.
			_selectedItem = newSelectedItem;
			this._listView.SelectedIndex = _listView.Items.IndexOf(_selectedItem);

			this._listView.EnsureVisible(0);
			this._listView.EnsureVisible(_listView.SelectedIndex);

			this._listView.Invalidate();
		}

		/// <summary>
		/// Changes the given array in place and returns the same array. Example: "[1", "2]" becomes
		/// "1", "2".
		/// </summary>
		public static string[] RemoveBrackets(string[] inArr)
		{	
			for(int i=0; i<=inArr.Length-1; i++)
			{
				string cell = inArr[i];
				inArr[i] = cell.Replace("[", "");
				inArr[i] = inArr[i].Replace("]", "");
			}
			return inArr;
		}

		#endregion 

		/// <summary>
		/// Loads the part's image file from the controller, or the built-in empty-part picture when
		/// none is set. With no selection, or if loading fails, the picture is cleared, and the box
		/// is always repainted.
		/// </summary>
		private void UpdatePreviewPicture()
		{
			try
			{
				//check t see if the part has a picture
				PartData partData = (PartData)_listView.SelectedItem.Tag;
				if(partData != null && partData.ImageRapidFileName != "")
				{
					this._previewPartPictureBox.Image = FileUtilities.Instance.GetImage(FileUtilities.Instance.ConvertRapidFilePathToControllerFilePath(partData.ImageRapidFileName));
				}
				else
				{
					this._previewPartPictureBox.Image = _tpsRm.GetImage("GapEmptyPart200.gif");
				}
			}
			catch
			{
				this._previewPartPictureBox.Image = null;
			}
			finally
			{
				this._previewPartPictureBox.Invalidate();
			}
		}

		/// <summary>
		/// Removes the part and its procedure, then reloads the list. If RemoveDataAndProc returns
		/// false, a message names the task list and data type before the reload.
		/// </summary>
		private void RemoveData(IProductionManagerData data, bool force)
		{
			try
			{
				if(!RapidUtilities.Instance.RemoveDataAndProc(data, force))
				{
					GTPUMessageBox messageBox = GTPUMessageBox.Show(Parent.Parent.Parent.Parent, null, String.Format(_tpsRm.GetString("OPTGAP_MSGPROCNOTDELETED"), data.TaskList, data.RapidDataInfo.DataType), _tpsRm.GetString("VIEWRCO_TXT_ERRREMOVEROUTCAPTION"), MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
				}
				Init(true);
			}
			catch(GeneralException exc)
			{
				ReturnCodeRobAPI retCode = (ReturnCodeRobAPI)exc.HResult;
				// This code shows a confirmation whose OK calls RemoveData again with force set,
				// through ForceRemoveData_MessageBoxEventHandler. The list is not reloaded on this
				// path until then.
				if((int)retCode == DataVariableUsedCode)
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMessageBox.Show(Parent.Parent.Parent.Parent, new MessageBoxEventHandler(ForceRemoveData_MessageBoxEventHandler), _tpsRm.GetString("RAPIDEDIT_TXT_PPWILLBELOST"), _tpsRm.GetString("VIEWRCO_TXT_ERRREMOVEROUTCAPTION"), MessageBoxIcon.Exclamation, MessageBoxButtons.OKCancel, data);
				}
			}
		}

		/// <summary>
		/// Callback of the delete confirmation; the part travels in the message box state and is
		/// removed without force first.
		/// </summary>
		private void RemoveData_MessageBoxEventHandler(object sender, MessageBoxEventArgs e)
		{
			try
			{
				if(e.DialogResult == DialogResult.OK)
				{
					PartData pd = (e.State as PartData);
					if(pd != null)
					{
						RemoveData(pd, false);
					}
				}
			}
			catch (Exception exc)
			{	
				ExceptionHelp.HandleException(this, "RemovePartMessageBoxEventHandler", exc);
			}
		}

		/// <summary>
		/// Second confirmation after a removal refused with DataVariableUsedCode; OK repeats the
		/// removal with force.
		/// </summary>
		private void ForceRemoveData_MessageBoxEventHandler(object sender, MessageBoxEventArgs args)
		{
			try
			{
				if(args.DialogResult == DialogResult.OK)
				{
					//args.State should be of type IProductionManagerData
					RemoveData((IProductionManagerData)args.State, true/*force*/);
					return;
				}
			}
			catch(GeneralException exc) 
			{
				ExceptionHelp.HandleException(this, "ForceRemoveRoutineHandler", exc);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "ForceRemoveRoutineHandler", exc); 
			}
		}
        /// <summary>
        /// Updates member variable, so that task gapNextPart() match parameter in task gapMain
        /// </summary>
        internal void UpdateGapNextPartArray(PartData part)
        {
            // The value goes to position [task index, station] of the next-part array, written
            // under mastership, which MastershipHelper holds only for the using block.
            int[] index = new int[2];
            string pdName = "";
            string[] pd = new string[2];

            try
            {
                using (MastershipHelper helper = new MastershipHelper(true))
                {
                    index[0] = _taskIndex;
                    index[1] = _stationNo;
                    //ugly but I don't know how else to treat "pdEMPTY" the right way, it must have citation marks, but since the array is
                    //of type PartData, I can't write it that way.
                    pd[0] = "\"" + part.RapidDataInfo.Name + "\"";
                    pd[1] = part.ToString();

                    pdName = RapidDataConverter.CreateValues(pd);

                    _radGapNextPart.Write(pdName, RapidData.ValueType.Undefined, index);
                }
            }
            catch (Exception exc)
            {
                // A failed write is only logged, so the caller is not told about it.
                DclConsole.WriteLine("Exception e = " + exc.ToString());
            }
        }
		#endregion

		#region "Events"
		//occurs when CommandBarItem "Cancel" is clicked
		private void cmdBarItemCancel_Click(object sender, System.EventArgs e)
		{
			// Without a Closed subscriber, Cancel does nothing.
			if(_closed != null)
			{
                _dialogResult = DialogResult.Cancel;
				_closed.Invoke(this, e);
			}
		}

		//occurs when CommandBarItem "OK" is clicked
		private void cmdBarItemOk_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(null !=_listView.SelectedItem )
				{
					//update member variable
					_taskListIsValid = RapidUtilities.Instance.CrossCheckProc(_taskName, (PartData)_listView.SelectedItem.Tag, out _crossCheckResult);
					// When the check fails, Closed is raised only if the operator accepts the
					// warning through CmdBarItemOK_Callback.
					if(_taskListIsValid == false)
					{
						// If this task's procedure was found, the operator may still accept with OK.
						// Otherwise only a notice is shown and the dialog stays open.
						if(_crossCheckResult.Contains(_taskName) && _crossCheckResult[_taskName].ProcExists)
						{
							//This is the procedure existense message
							GTPUMessageBox messageBox = GTPUMessageBox.Show(this.Parent.Parent.Parent.Parent, new MessageBoxEventHandler(this.CmdBarItemOK_Callback), String.Format(_tpsRm.GetString("OPTGAP_MSGPROCNAMENOTINALLTASKS"), ((PartData)_listView.SelectedItem.Tag).RapidDataInfo.Name), _tpsRm.GetString("OPTGAP_ERROR"), MessageBoxIcon.Hand, MessageBoxButtons.OKCancel);
						}
						else
						{
							//This is the procedure existense message for just the active task
							GTPUMessageBox messageBox = GTPUMessageBox.Show(this.Parent.Parent.Parent.Parent, null, String.Format(_tpsRm.GetString("OPTGAP_MSGPROCNAMENOTINTHISTASK"), ((PartData)_listView.SelectedItem.Tag).RapidDataInfo.Name), _tpsRm.GetString("OPTGAP_ERROR"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
						}
					}
					else
					{
						if(_closed != null)
						{
							_dialogResult = DialogResult.OK;
							_closed.Invoke(this, e);
						}
					}
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.HandleException(this, "cmdBarItemOk_Click", exc);
			}
		}

		/// <summary>
		/// Closes with OK after the operator accepts a part whose procedure is not in every task.
		/// </summary>
		private void CmdBarItemOK_Callback(object sender, MessageBoxEventArgs e)
		{
			if(e.DialogResult == DialogResult.OK)
			{
				//update member variable
				_dialogResult = DialogResult.OK;
				if(_closed != null)
				{
					_closed.Invoke(this,e);
				}
			}
		}

		/// <summary>
		/// Repeats the station check from UpdateCmdBar, then asks for confirmation before the
		/// selected part is run in ConfirmTestPart.
		/// </summary>
		private void cmdBarItemTestPart_Click(object sender, System.EventArgs e)
		{
            byte stationMask = Utilities.GetStationMask(_stationNo);
		    if( (_taskLink.State.Station & stationMask) == _taskLink.State.Station)
            { 
				GTPUMessageBox messageBox = GTPUMessageBox.Show(Parent.Parent.Parent.Parent, new MessageBoxEventHandler(ConfirmTestPart), _tpsRm.GetString("OPTGAP_TESTPARTWARN"), _tpsRm.GetString("OPTGAP_WARNING"), MessageBoxIcon.Warning, MessageBoxButtons.OKCancel);
			}
			else
			{
				GTPUMessageBox.Show(Parent.Parent.Parent.Parent, null, String.Format(_tpsRm.GetString("OPTGAP_DBGPARTINVALIDSTN"), _taskName, _stationNo.ToString()), _tpsRm.GetString("COMMON_TXT_WARNING"), MessageBoxIcon.Warning, MessageBoxButtons.OK, null);
			}
		}

		private void ConfirmTestPart(object sender, MessageBoxEventArgs e)
		{
			if(e.DialogResult == DialogResult.OK)
			{
				try
				{
					//Exectute pp-rou
					if(_listView.SelectedItem != null)
					{
						PartData part = (PartData) _listView.SelectedItem.Tag;
						ControllerUtilities.Instance.ExecuteTestPart(part, _taskName);
					}
				}
				catch
				{
					// A failed test run is reported by setting the error output signal.
					if(null != doGAP_ERR)
					{
						doGAP_ERR.Set();
					}
				}
			}
		}

		/// <summary>
		/// Needs the edit-parts grant and stopped execution. Any earlier edit dialog is disposed,
		/// and a new, empty one is hosted as a child of the same size on top of this list.
		/// </summary>
		private void cmdBarItemNew_Click(object sender, System.EventArgs e)
		{
			bool hasAppGrant = ControllerUtilities.Instance.CheckAppGrant(PMAppGrants.PM_EDIT_PARTS);
			if(!hasAppGrant)
			{
				string strError = String.Format(_tpsRm.GetString("OPTGAP_ACCDEN"), _tpsRm.GetString("OPTGAP_UAS_EDITPARTS"));
				DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMessageBox messageBox = DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMessageBox.Show(Parent.Parent.Parent.Parent, null, strError, _tpsRm.GetString("OPTGAP_UAS"), MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
				return;
			}
			try
			{
				//Create a new DataDeclaration form
				using(Rapid rapid = new Rapid())
				{
					if(rapid.Execution == ExecutionStatus.Stopped)
					{
						if(null != _editPartDataDialog)
						{
							_editPartDataDialog.Dispose();
							_editPartDataDialog = null;
						}
						_editPartDataDialog = new EditPartDataDialog();
						_editPartDataDialog.Closed += new EventHandler(_editPartDataDialog_Closed);
						_editPartDataDialog.Init(null, this._taskName, this._stationNo);

						_editPartDataDialog.Size = this.Size;
						this.Controls.Add(_editPartDataDialog);
						_editPartDataDialog.Show();
						_editPartDataDialog.BringToFront();
					}
					else
					{
						GTPUMessageBox messageBox = GTPUMessageBox.Show(Parent.Parent.Parent.Parent, null, _tpsRm.GetString("OPTGAP_MSGNOTALLOWEDCREATENEW"), _tpsRm.GetString("OPTGAP_ERROR"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
					}
				}
			}
			catch(NoModulesFoundException exc)
			{
				GTPUMessageBox messageBox = GTPUMessageBox.Show(Parent.Parent.Parent.Parent, null, _tpsRm.GetString(exc.Message), _tpsRm.GetString("OPTGAP_ERROR"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
				if(null != _editPartDataDialog)
				{
					_editPartDataDialog.Dispose();
					_editPartDataDialog = null;
				}
			}
			catch(Exception exc)
			{
				GTPUMessageBox messageBox = GTPUMessageBox.Show(Parent.Parent.Parent.Parent, null, _tpsRm.GetString("OPTGAP_MSGUNABLETOCREATENEWPD"), _tpsRm.GetString("OPTGAP_ERROR"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
				
				ExceptionHelp.HandleException(this,"PartHandlerSelectPart.cmdBarItemNew_Click", exc);
			}
		}

		/// <summary>
		/// The next-part array is rewritten only for an accepted edit of an existing part whose URL
		/// matches this station's active part. The list is then reloaded, and errors are ignored.
		/// The dialog is always disposed in finally, so later task menu calls come back to this
		/// control.
		/// </summary>
		private void _editPartDataDialog_Closed(object sender, EventArgs e)
		{
            try
            {
                try
                {
                    //The part adjusted was the active tasks part
                    if (_editPartDataDialog.DialogResult == DialogResult.OK && !_editPartDataDialog.IsNewDeclaration
                            && _editPartDataDialog.PartData.RapidDataInfo.Url == ((PartData)_htActiveParts[_stationNo]).RapidDataInfo.Url)
                    {
                        UpdateGapNextPartArray(_editPartDataDialog.PartData);
                    }
                    //Call private Init to reinitialize dialog
                    Init(true);
                    UpdatePreviewPicture();
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                if(null != _editPartDataDialog)
                {
                    _editPartDataDialog.Dispose();
                    _editPartDataDialog = null;
                }
            }
		}

		/// <summary>
		/// A tap on a new item selects it and refreshes the preview and commands. A second tap on
		/// the same item opens the value editor when Edit is enabled.
		/// </summary>
		private void _listView_ItemClick(object sender, System.EventArgs e)
		{
			if(((PartData)	_listView.SelectedItem.Tag) != null)
			{
				if(_selectedItem == _listView.SelectedItem)
				{
					if(this._editMenuItem.Enabled == true)
					{
						//If the user already selected an item and selects the same item again, open the dialog
						cmdBarItemChangeValue_Click(null, EventArgs.Empty);
						return;
					}
				}
				else
				{
					_selectedItem = _listView.SelectedItem;
					UpdatePreviewPicture();
					UpdateCmdBar();
				}
			}
		}

		/// <summary>
		/// Needs the edit-parts grant. Built-in parts are refused with a warning, and other parts
		/// open in a new edit dialog, which replaces any earlier one.
		/// </summary>
		private void cmdBarItemChangeValue_Click(object sender, System.EventArgs e)
		{
			//Put TpsEditPartDialog on top
			bool hasAppGrant = ControllerUtilities.Instance.CheckAppGrant(PMAppGrants.PM_EDIT_PARTS);
			if(!hasAppGrant)
			{
				string strError = String.Format(_tpsRm.GetString("OPTGAP_ACCDEN"), _tpsRm.GetString("OPTGAP_UAS_EDITPARTS"));
				DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMessageBox messageBox = DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMessageBox.Show(Parent.Parent.Parent.Parent, null, strError, _tpsRm.GetString("OPTGAP_UAS"), MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
				return;
			}

			if(this._listView.SelectedItem != null)
			{
				PartData selectedPartData = (PartData) this._listView.SelectedItem.Tag;
                if (selectedPartData.RapidDataInfo.IsBuiltIn)
                {
                    string editError = _tpsRm.GetString("OPTGAP_EDITBUILTIN");
                    GTPUMessageBox messageBox = GTPUMessageBox.Show(this.Parent.Parent.Parent.Parent, null, editError, _tpsRm.GetString("COMMON_TXT_WARNING"), MessageBoxIcon.Exclamation, MessageBoxButtons.OK);
                }
                else
                {
                    if (null != _editPartDataDialog)
                    {
                        _editPartDataDialog.Dispose();
                        _editPartDataDialog = null;
                    }
                    _editPartDataDialog = new EditPartDataDialog();
                    _editPartDataDialog.Closed += new EventHandler(_editPartDataDialog_Closed);
                    _editPartDataDialog.Init(selectedPartData, this._taskName, this._stationNo);

                    _editPartDataDialog.Size = this.Size;
                    this.Controls.Add(_editPartDataDialog);
                    _editPartDataDialog.Show();
                    _editPartDataDialog.BringToFront();
                }
			}
		}

		/// <summary>
		/// Needs the edit-parts grant and refuses built-in parts. The confirmation names the other
		/// tasks when the part's task list differs from this task's name, and it passes the part on
		/// to RemoveData_MessageBoxEventHandler.
		/// </summary>
		private void cmdBarItemDelete_Click(object sender, System.EventArgs e)
		{
			bool hasAppGrant = ControllerUtilities.Instance.CheckAppGrant(PMAppGrants.PM_EDIT_PARTS);
			if(!hasAppGrant)
			{
				string strError = String.Format(_tpsRm.GetString("OPTGAP_ACCDEN"), _tpsRm.GetString("OPTGAP_UAS_EDITPARTS"));
				DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMessageBox messageBox = DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMessageBox.Show(Parent.Parent.Parent.Parent, null, strError, _tpsRm.GetString("OPTGAP_UAS"), MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
				return;
			}
            if (this._listView.SelectedItem != null)
			{
				try
				{
					PartData partData = (PartData) this._listView.SelectedItem.Tag;
					if(partData!=null)
					{
                        if (partData.RapidDataInfo.IsBuiltIn)
                        {
                            GTPUMessageBox messageBox = GTPUMessageBox.Show(this.Parent.Parent.Parent.Parent, null, _tpsRm.GetString("OPTGAP_DELBUILTIN"), _tpsRm.GetString("COMMON_TXT_WARNING"), MessageBoxIcon.Exclamation, MessageBoxButtons.OK, null);
                        }
                        else
                        {
                            string message = "";
                            if (partData.TaskList == _taskName)
                            {
                                message = String.Format(_tpsRm.GetString("OPTGAP_PARTWILLBEREMOVED"), partData.ProcTitle);
                            }
                            else
                            {
                                message = String.Format(_tpsRm.GetString("OPTGAP_PARTWILLBEREMOVEDINTASKS"), partData.ProcTitle , partData.TaskList);
                            }
                            GTPUMessageBox messageBox = GTPUMessageBox.Show(this.Parent.Parent.Parent.Parent, new MessageBoxEventHandler(RemoveData_MessageBoxEventHandler), message, _tpsRm.GetString("COMMON_TXT_WARNING"), MessageBoxIcon.Warning, MessageBoxButtons.OKCancel, partData);
                        }
					}
				}
				catch(Exception exc)
				{
					ExceptionHelp.HandleException(this, "cmdBarItemDelete_Click", exc);
				}
			}
		}

		/// <summary>
		/// Runs before the context menu is used. It enables Edit program only for a selected part
		/// that is not built in, not dynamic and not broken.
		/// </summary>
		private void _listView_TapAndHold(object sender, System.EventArgs e)
		{
			// Without a selected item there is no part whose program could be edited.
			if (this._listView.SelectedItem == null)
			{
				_contextMenu.MenuItems[0].Enabled = false;
				return;
			}

			_pdPartDataContextMenuCache = (PartData)this._listView.SelectedItem.Tag;

			if (_pdPartDataContextMenuCache.RapidDataInfo.IsBuiltIn
				|| _pdPartDataContextMenuCache.IsDynamic
				|| _brokenPartList.Contains( _listView.SelectedItem ) )
			{
				_contextMenu.MenuItems[0].Enabled = false;
			}
			else
			{
				_contextMenu.MenuItems[0].Enabled = true;
			}
		}

		/// <summary>
		/// Opens the module that declares the cached part, finds the routine named by its
		/// PathProcName and launches the program editor at StartRow plus one. If no routine
		/// matches, the editor is launched with null start data. The routine and module are always
		/// released.
		/// </summary>
		private void OnEditProgramClick(object sender, EventArgs args)
		{
			Module module = null;
			Routine rd = null;

			try
			{
				// Retrieve file path from _pdPartDataContextMenuCache instance
				string filePath = this._pdPartDataContextMenuCache.RapidDataInfo.ModuleUrl;
				filePath = DclBase.ControllerUrl + "/" + filePath;

				ModuleInfo modInfo = ModuleInfo.CreateFromUrl(filePath); 
			
				// Open the module.
				module = new Module(modInfo);

				// Extract information about the routine.
				foreach(RoutineInfo ri in module.Routines)
				{
					if(ri.Name == _pdPartDataContextMenuCache.PathProcName)
					{	
						rd = new Routine(ri, module);
						break;
					}
				}

				RapidEditorInitData editorInitData = null;
				if(rd != null)
				{
					editorInitData = new RapidEditorInitData(modInfo.TaskInfo.Name, modInfo.Name,rd.TextPos.StartRow+1);
				}

				object dummyResult;
				
				// Launch the program editor at the routine
				bool result = _tpsSite.LaunchView(FpStandardView.RapidEditor, editorInitData, true, out dummyResult);
				
				if(!result)
				{
					GTPUMessageBox messageBox = GTPUMessageBox.Show(this.Parent.Parent.Parent.Parent, null, _tpsRm.GetString("OPTGAP_UNABLETOEDITPRG"), _tpsRm.GetString("OPTGAP_ERROR"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
				}
			}
			catch(Exception exc)
			{
				DclConsole.WriteLine("[PartHandlerSelectPart] OnEditProgramClick failed with message '{0}'", exc.Message);
			}
			finally
			{
				// Release the routine and the module
				if( null != rd )
				{
					rd.Dispose();
					rd = null;
				}
				if( null != module )
				{
					module.Dispose();
					module = null;
				}
			}
		}
		
		/// <summary>
		/// Event handler on Rapid ExecutionChange.
		/// Enables/Disables buttons so that modifying is not allowed during execution  
		/// </summary>
		private void _rapid_ExecutionChange(object sender, Task.ExecutionStateArgs args)
		{
			// Marshals the task's execution change onto the UI thread and waits while the commands
			// are updated.
			this.Invoke(new EventHandler(ExecutionChangedHandler), new Object[] {sender, args });
		}

		private void ExecutionChangedHandler(object sender, EventArgs e)
		{
			UpdateCmdBar();
		}

		#region ITaskMenuActivation Members

		/// <summary>
		/// While an edit dialog is open, activation goes to it; otherwise the parts are reloaded so
		/// that changes made elsewhere appear.
		/// </summary>
		public void TaskMenuActivate()
		{
			if(_editPartDataDialog != null)
			{
				_editPartDataDialog.TaskMenuActivate();
			}
			else
			{
				this.Init(true);
			}
		}

		public void TaskMenuDeactivate()
		{
			if(_editPartDataDialog != null)
			{
				_editPartDataDialog.TaskMenuDeactivate();
			}
		}

		#endregion
		#endregion
	}
}
