/*
 * Provides an abstract touch-panel editor for one RAPID data declaration, shown as a name/value
 * list whose rows carry an ItemEditMode in their Tag. Subclasses supply the data and its fields
 * through the abstract members, and they call Init and InitLayout to load and list them.
 * Activating a row sets the current edit mode, and UpdateChildControls then opens the pad, panel
 * or dialog for that mode. Each of these has a close handler that writes the accepted value
 * through OnItemUpdated and restores the earlier mode. OK runs OnClosing, which creates or
 * rewrites the declaration and its procedures across the listed tasks, and cancels the close when
 * validation fails or a warning box still needs an answer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Processes.ProductionManager;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using PictureBox = DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox;
using TextBox = System.Windows.Forms.TextBox;

namespace DRAVEVIO.Robotics.Processes.Gap
{
	/// <summary>
	/// Base control for editing a RAPID data declaration.
	/// </summary>
	public abstract class EditDeclarationBase : TpsControl, ITaskMenuActivation
	{		
		#region Private Members

		/// <summary>
		/// Error codes compared with GeneralException.HResult. ReservedWordErrorCode is checked in
		/// IsValidName and WriteDataAndProc. The other two are checked only while
		/// CreateDynamicProcedure probes the target file and builds folders on a CE device.
		/// </summary>
		private const int ReservedWordErrorCode     = -1073442816;
		private const int PathNotFoundErrorCode     = -1073478141;
		private const int SharingViolationErrorCode = -1073438712;

		/// <summary>
		/// Set by the OK and Cancel menu handlers just before CloseMe. OnClosing skips every save
		/// step when it holds Cancel.
		/// </summary>
		private DialogResult _dialogResult = DialogResult.OK;
		/// <summary>
		/// Created first in the constructor. Every menu text, message, column header and the
		/// description image comes from it, so InitializeComponent must run after it.
		/// </summary>
		private TpsResourceManager _tpsResourceManager;

		/// <summary>
		/// The declaration loaded for this control's own task. Each InitLayout call disposes it and
		/// replaces it, and Dispose releases it. Own-task name checks use it as scope, and so does
		/// the own-task write in SaveData; the module panel's close handler repoints its ParentUrl.
		/// </summary>
		private RapidData _rapidData       = null;
		/// <summary>
		/// Type name given to every RapidData this control builds and to the symbol search in
		/// RapidDataExists. CreateDataAndProcInTaskList builds MenuData when it equals "menudata"
		/// and PartData for any other value.
		/// </summary>
		private string    _rapidDataType;

		/// <summary>
		/// First entry of the trim prefix list, or empty when the list is empty.
		/// GetRapidDataSymbolName prepends it to suggested names.
		/// </summary>
		private string    _defaultRapidDataSymbolNamePrefix;
		/// <summary>
		/// Prefixes that CreateRapidData strips from a new declaration's generated name. Only the
		/// first one that matches is removed.
		/// </summary>
		private string[]  _trimRapidDataSymbolNamePrefixes;

		/// <summary>
		/// _currentItemEditMode decides which editor UpdateChildControls shows.
		/// _restoreItemEditMode is the mode that a closing pad or panel falls back to. Activation
		/// stores only Bool, Image and Proc modes as restore modes, and every other mode restores
		/// to Normal.
		/// </summary>
		private ItemEditMode _currentItemEditMode = new ItemEditMode(EditMode.Normal);
		private ItemEditMode _restoreItemEditMode = new ItemEditMode(EditMode.Normal);

		/// <summary>
		/// The row whose Tag was read at the last activation. Close handlers write their results to
		/// this row, not to the current selection.
		/// </summary>
		private ListViewItem _activeListViewItem = null;

		/// <summary>
		/// Task of the declaration being edited. It is compared with task list entries to tell the
		/// own task from other tasks.
		/// </summary>
		private string    _taskName;
		/// <summary>
		/// Set by GetRapidData during InitLayout. True sends OnClosing down the create path, and
		/// false sends it down the modify path.
		/// </summary>
		private bool      _isNewDeclaration;

		// Controls
		private TpsLabel      _descriptionLabel;
		private PictureBox    _descriptionPictureBox;
		private CommandBar    _commandBar;
	    /// <summary>
	    /// Two columns, name and value. SubItems[1] holds the displayed value, and the pads, panels
	    /// and command bar read it as the current value.
	    /// </summary>
	    private MyListView    _listView;
		private TextBox       _numPadTextBox;
        
		/// <summary>
		/// Editors from here down are created on first use of their edit mode, kept for reuse and
		/// disposed in Dispose.
		/// </summary>
		private TpsCtrlNumPadWrapper _numPadWrapper;
		private AlphaPad      _alphaPad;
		private TaskListPanel _taskListPanel;
		private StationListPanel _stationListPanel;
		private ModuleListPanel _moduleListPanel;
		private ProcListPanel _procListPanel;
		private DynamicProcListPanel _dynamicProcListPanel;
		private AdvancedPartListPanel _advancedPartListPanel;
		private GTPUOpenFileDialog _imageFileDialog;
		private PosListPanel _posListPanel;

		// Save definitions.
		bool _ignoreMissingDataWarning   = false;
		/// <summary>
		/// Save flags, together with _ignoreMissingDataWarning above. ActionItem_Click clears all
		/// four. The missing data and missing procedure message box handlers set them and then call
		/// CloseMe again, so the next OnClosing pass skips an answered warning and may create what
		/// is missing.
		/// </summary>
		bool _createMissingDataIfNotExist = false;
		bool _ignoreMissingProcWarning   = false;
		bool _createMissingProcIfNotExist = false;

		/// <summary>
		/// Outcome of AreValidNamesInTasks. Ambigous means two names in scope match without regard
		/// to case. Invalid means a name failed the identifier or scope check. Unknown means the
		/// check threw.
		/// </summary>
		enum ValidNamesResult
		{
			Ok,
			Ambigous,
			Invalid,
			Unknown
		}

		#endregion Private Members


		#region Constructor & Destructor

		/// <summary>
		/// Because this base constructor runs before the derived constructor body,
		/// InitializeComponent reads the overridden DescriptionImageFileName before the subclass
		/// has finished its own setup. Any failure here goes to GenerateException.
		/// </summary>
		protected EditDeclarationBase()
		{
			try
			{
				_tpsResourceManager = new TpsResourceManager("DRAVEVIO.Robotics.Processes.Gap.Resources.strings",
								DRAVEVIO.Robotics.Taf.Base.TafAssembly.Load("ProdMgrTexts.dll"));

				InitializeComponent();				
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "EditDeclarationBase", ex);
			}
		}		

		
		#endregion Constructor & Destructor


		#region Public Properties

		/// <summary>
		/// Data supplies the values to save. RapidDataSymbolName, ModuleName and TaskList name the
		/// declaration and its scope for validation and creation. ValidStation and ValidPosition
		/// preselect the station and position panels. DescriptionText is copied to the label on
		/// every resize.
		/// </summary>
		protected   abstract IProductionManagerData Data           { get; }
		protected   abstract string DescriptionImageFileName       { get; }
		protected   abstract string DescriptionText                { get; }
		protected   abstract string RapidDataSymbolName            { get; }
		protected   abstract string ModuleName                     { get; }
		protected   abstract string[] TaskList                     { get; }
		protected   abstract byte ValidStation                     { get; }
		protected   abstract byte ValidPosition                    { get; }
		protected   abstract string Advanced                       { get; }

		/// <summary>
		/// Valid only after InitLayout has asked GetRapidData.
		/// </summary>
		public bool IsNewDeclaration		
		{
			get { return _isNewDeclaration; }
		}

		public string TaskName		
		{
			get { return _taskName; }
		}

		/// <summary>
		/// Result chosen by the last OK or Cancel press. It starts as OK.
		/// </summary>
		public System.Windows.Forms.DialogResult DialogResult
		{
			get { return _dialogResult;}
		}
		
		protected TpsResourceManager ResourceManager 		
		{
			get { return _tpsResourceManager; }
		}
		#endregion Public Properties

		#region Public Methods
		/// <summary>
		/// Stores the task, the data type and the trim prefixes. Example: { "pd_", "md_" } makes
		/// "pd_" the default name prefix. A null array throws at the Length check; the exception is
		/// traced, and the prefix fields are left unset.
		/// </summary>
		protected void Init(string taskName, string rapidDataType, string[] trimRapidDataSymbolNamePrefixes)
		{
			try
			{
				_taskName									= taskName;
				_rapidDataType						        = rapidDataType;

				if (trimRapidDataSymbolNamePrefixes.Length > 0)
				{
					_defaultRapidDataSymbolNamePrefix = trimRapidDataSymbolNamePrefixes[0];
				}
				else
				{
					_defaultRapidDataSymbolNamePrefix = string.Empty;
				}
				_trimRapidDataSymbolNamePrefixes     = trimRapidDataSymbolNamePrefixes;
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "Init", ex);
			}		
		}

		/// <summary>
		/// Reloads the declaration and rebuilds the list. The previous RapidData is disposed before
		/// GetRapidData replaces it, so only one is held at a time.
		/// </summary>
		protected void InitLayout()
		{
			try
			{
				// Dispose old.
				if (_rapidData != null)
				{
					_rapidData.Dispose();
					_rapidData = null;
				}
				// The subclass returns the data and whether it is a new declaration. This decides
				// the OnClosing path.
				GetRapidData(out _rapidData, out _isNewDeclaration);
				
				// Sync List with new content.
				// Remember selection before rebuilding the list.
				ListViewItem lviSelected = _listView.SelectedItem;

				// Layout is suspended so that clearing and refilling the rows does not relayout
				// after each change.
				_listView.SuspendLayout();
				// Clear --
				_listView.Items.Clear();

				// Fill
				ListView.ListViewItemCollection lvis = _listView.Items;
				// The subclass adds rows to the live collection. Each row's Tag should hold an
				// ItemEditMode, because activation and OnItemUpdated cast it.
				AddListViewItems(ref lvis);

				// IndexOf compares item objects. If AddListViewItems added new objects, the old
				// selection is not found and the index is -1.
				_listView.ResumeLayout();

				// Restore selection when rebuilding list.
				_listView.SelectedIndex = _listView.Items.IndexOf(lviSelected);

				// If nothing selected, we have to set to idle-mode.
				if (_listView.SelectedItem == null)
				{
					// Both modes return to Normal, so a later close handler cannot restore a mode
					// that belongs to a row that no longer exists.
					_currentItemEditMode = new ItemEditMode(EditMode.Normal);
					_restoreItemEditMode = _currentItemEditMode;
				}
				// Opens or closes editors to match the mode and redoes the layout.
				UpdateChildControls();
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "InitLayout", ex);
			}
		}

		/// <summary>
		/// AddListViewItems fills the rows. GetRapidData loads the declaration. OnSaving returning
		/// false vetoes the save. OnWritingDataAndProc runs before each write, once per task, and
		/// is also passed to CrossCheckProc.
		/// </summary>
		protected abstract void AddListViewItems(ref ListView.ListViewItemCollection items);
		protected abstract void GetRapidData(out RapidData rapidData, out bool newDeclaration);
		protected abstract bool OnSaving();
		protected abstract void OnWritingDataAndProc(string taskName, IProductionManagerData data);

		#endregion Public Methods


		#region Protected Events

		/// <summary>
		/// Raised at the end of OnClosing with the same CancelEventArgs, so subscribers see whether
		/// the checks cancelled and may cancel too. Closed follows only when no one cancelled.
		/// </summary>
		public	event			System.ComponentModel.CancelEventHandler Closing;
		public	event			EventHandler				             Closed;

		/// <summary>
		/// Validates and saves before the control closes. Setting ce.Cancel keeps it open. On
		/// Cancel the method returns at once, so the Closing event is not raised, ce stays
		/// uncancelled and CloseMe goes on to OnClosed.
		/// </summary>
		protected virtual void OnClosing(object sender, System.ComponentModel.CancelEventArgs ce)
		{
			bool saveSucceded = true;
			
			try
			{
				if (DialogResult == DialogResult.Cancel)
				{
					return;
				}

				// A new declaration needs its procedure and symbol names checked in every task
				// before anything is created.
				if (IsNewDeclaration)
				{			
					// Check that names are valid in scope.
					CheckRapidSymbolNames(Data.PathProcName, true, RapidDataSymbolName, ModuleName, TaskList, out saveSucceded);

					if (saveSucceded)
					{
						// A false result from the subclass vetoes the save and nothing is created.
						if (!OnSaving())
						{
							saveSucceded = false;
						}
						else
						{
							// Create new.
							CreateDataAndProcInTaskList(TaskList, ModuleName, RapidDataSymbolName, Data.ToString());
						}
					}
				}
				else
				{
					// Task names that SaveData found without the declaration, and task names found
					// without the procedure.
					List<string> missingData;
					List<string> missingProc;

					// Modify existing data.
					if (!SaveData(Data, _ignoreMissingDataWarning, _ignoreMissingProcWarning, 
						_createMissingDataIfNotExist, _createMissingProcIfNotExist, 
						out missingData, out missingProc))
					{
						// Ask if user want to create declaration in other tasks.
						if (!_ignoreMissingDataWarning && missingData.Count>0)
						{
							// Lists the missing tasks joined with ':', for example "T1:T2". Yes
							// creates the declaration there, No skips those tasks and Cancel keeps
							// editing.
							GTPUMessageBox.Show(Parent.Parent.Parent.Parent.Parent,
								new MessageBoxEventHandler(this.MissingData_MessageBoxEventHandler),
								string.Format(_tpsResourceManager.GetString("OPTGAP_MSGMISSINGDATA"), Data.RapidDataInfo.Name, string.Join(":", missingData.ToArray())),
								_tpsResourceManager.GetString("COMMON_TXT_WARNING"), 
								MessageBoxIcon.Warning,
								MessageBoxButtons.YesNoCancel);
							saveSucceded = false;
						}
						else if (!_ignoreMissingProcWarning && missingProc.Count>0)
						{
							GTPUMessageBox.Show(Parent.Parent.Parent.Parent.Parent,
								new MessageBoxEventHandler(this.MissingProc_MessageBoxEventHandler),
								string.Format(_tpsResourceManager.GetString("OPTGAP_MSGMISSINGPROC"), string.Join(":", missingProc.ToArray())),
								_tpsResourceManager.GetString("COMMON_TXT_WARNING"), 
								MessageBoxIcon.Warning,
								MessageBoxButtons.YesNoCancel);
							saveSucceded = false;
						}
						else
						{
							// Reached when OnSaving vetoed the save inside SaveData, because
							// answered warnings no longer make SaveData fail.
							saveSucceded = false;
						}
					}
					else
					{
						saveSucceded = true;
					}
				}

				if (!saveSucceded)
				{
					ce.Cancel = true;
				}
			}
			catch (Exception ex)
			{
				// Any exception, including those rethrown from SaveData, WriteDataAndProc or
				// CreateProcedure, keeps the control open and is reported. Closing is still raised
				// below.
				ce.Cancel = true;
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "OnClosing", ex);
			}
		
			// Raise public event
			if (Closing != null)
			{
				Closing(sender, ce);  
			}	
		}

		/// <summary>
		/// Raises Closed only. CloseMe calls it after OnClosing finished without cancelling.
		/// </summary>
		protected virtual void OnClosed(Object sender, EventArgs e)
		{
			if (Closed != null)
			{
				// Invokes the delegates. 
				Closed(sender, e);  
			}
		}
		
		/// <summary>
		/// Find datamodule in a task but skip the actual one beeing edited.
		/// </summary>
		/// <returns></returns>
		protected Dictionary<string, IProductionManagerData> GetOtherTaskData()
		{
			// Keyed by task name. Tasks where no matching declaration is found are left out, and
			// only the first match per task is kept.
			Dictionary<string, IProductionManagerData> modData = new Dictionary<string, IProductionManagerData>();

			if (Data != null)
			{
				RapidUtilities u = RapidUtilities.Instance;
				foreach (string taskName in Data.TaskListItems)
				{
					// The own task is skipped. Its data is already held in Data.
					if (taskName != TaskName)
					{
						// Get all modules in all tasks to be able to evaluate.
						IProductionManagerData[] prodManDataArr = u.GetProductionManagerData(taskName, Data.RapidDataInfo.Name, null, Data.RapidDataInfo.DataType);
						if (prodManDataArr.Length > 0)
						{
							modData.Add(taskName, prodManDataArr[0]);
						}
					}
				}
			}
			return modData;
		}

		/// <summary>
		/// Looks up rdi.Name in the module named by rdi.ModuleName within this control's own task,
		/// not rdi's task. It returns false for an empty module name, a missing module, no match or
		/// any exception.
		/// </summary>
		protected bool RapidDataExists(RapidDataInfo rdi)
		{
			DRAVEVIO.Robotics.Controllers.RapidDomain.RapidSymbol[] rapidSymbols = null;
			if (string.IsNullOrEmpty(rdi.ModuleName))
			{
				return false;
			}
			try
			{
				using (Controller controller = new Controller())
				{
					using (DRAVEVIO.Robotics.Controllers.RapidDomain.Task task = controller.Rapid.GetTask(TaskName))
					{
						using (DRAVEVIO.Robotics.Controllers.RapidDomain.Module module = task.GetModule(rdi.ModuleName))
						{
							if (module == null)
							{
								return false;
							}
							DRAVEVIO.Robotics.Controllers.RapidDomain.RapidSymbolSearchProperties searchProps = DRAVEVIO.Robotics.Controllers.RapidDomain.RapidSymbolSearchProperties.CreateDefault();
							// The search takes global constants, variables and persistents of
							// _rapidDataType, in use or not. It is recursive within the module's
							// scope and ignores local symbols.
							searchProps.GlobalRapidSymbol = true;
							searchProps.IsInUse = false;
							searchProps.LocalRapidSymbol = false;
							searchProps.Recursive = true;
							searchProps.SearchMethod = DRAVEVIO.Robotics.Controllers.RapidDomain.SymbolSearchMethod.Scope;
							searchProps.SymbolType = DRAVEVIO.Robotics.Controllers.RapidDomain.SymbolTypes.Constant
								| DRAVEVIO.Robotics.Controllers.RapidDomain.SymbolTypes.Variable
								| DRAVEVIO.Robotics.Controllers.RapidDomain.SymbolTypes.Persistent;
							rapidSymbols = module.SearchRapidSymbol(searchProps, _rapidDataType, rdi.Name);
							if (rapidSymbols.Length > 0)
							{
								// Every found symbol is disposed before returning, because only
								// the count is needed.
								for (int i = 0; i < rapidSymbols.Length; i++)
								{
									rapidSymbols[i].Dispose();
								}
								return true;
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Validates the procedure and symbol names in the given tasks and shows one error box when
		/// they fail. Example: a procedure "Part1" with a symbol named "part1" is Ambigous, because
		/// the compare ignores case. When the check itself throws, isValid becomes false and no box
		/// is shown.
		/// </summary>
		protected void CheckRapidSymbolNames(string pathProcName, bool checkPathProcName, string rapidSymbolName, string rapidSymbolModuleName, string[] taskNames, out bool isValid)
		{
			isValid = true;
			string url = null;
			string invalidName = null;
			string message = null;
			try
			{
				ValidNamesResult result = AreValidNamesInTasks(pathProcName, checkPathProcName, rapidSymbolName, rapidSymbolModuleName, taskNames, out url, out invalidName);
				if (result != ValidNamesResult.Ok)
				{
					// An ambiguous name reuses the "enter instance name" text, filled with the
					// clashing name.
					if (result == ValidNamesResult.Ambigous)
					{
						message = string.Format(ResourceManager.GetString("OPTGAP_MSGENTERINSTANCENAME"), invalidName);
					}
					else if (invalidName == string.Empty)
					{
						message = ResourceManager.GetString("OPTGAP_MSGENTERINSTANCENAME");
					}
					else if (!string.IsNullOrEmpty(url))
					{
						message = string.Format(ResourceManager.GetString("OPTGAP_MSGINVALIDNAMEINSCOPE"), invalidName, url);
					}
					else
					{
						message = string.Format(ResourceManager.GetString("OPTGAP_MSGINVALIDNAME"), invalidName);
					}
				}
				
				if (message != null)
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMessageBox.Show(Parent.Parent.Parent.Parent.Parent,
						null,
						message,
						ResourceManager.GetString("OPTGAP_ERROR"),
						MessageBoxIcon.Error,
						MessageBoxButtons.OK);
					isValid = false;
				}
			}
			catch (Exception)
			{
				isValid = false;
			}
		}

		/// <summary>
		/// Builds a new global, non-shared persistent of _rapidDataType under parentUrl. It returns
		/// null if the constructor throws, and a half-set object if a later step throws.
		/// </summary>
		protected RapidData CreateRapidData(string parentUrl)
		{
			RapidData rapidData = null;
			try
			{
				rapidData           = new RapidData(_rapidDataType, parentUrl);
				rapidData.Local     = false;
				rapidData.Shared    = false;
				rapidData.SymbolType= SymbolType.Pers;

				if (_trimRapidDataSymbolNamePrefixes != null)
				{
					// Removes only the first prefix that matches. Example: with { "pd_" }, a
					// generated name "pd_part" becomes "part", and a name without the prefix is
					// kept.
					foreach (string trimPrefix in _trimRapidDataSymbolNamePrefixes)
					{
						if (rapidData.Name.StartsWith(trimPrefix))
						{
							rapidData.Name = rapidData.Name.Substring(trimPrefix.Length);	
							break;
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return rapidData;
		}
		
		#endregion Protected Events

		#region Protected Event Handler
 		/// <summary>
 		/// Hook for subclasses. It runs when the alpha pad is about to close with OK. An override
 		/// may rewrite text through the ref parameter or set ce.Cancel to keep the pad open.
 		/// </summary>
 		protected virtual void OnItemUpdating(object sender, System.ComponentModel.CancelEventArgs ce, ref string text, object tag)
		{
		}
		
		/// <summary>
		/// Writes the accepted text into the value column, marks the row's ItemEditMode as Edited
		/// and refreshes the command bar. The tag argument is unused here and is meant for
		/// overrides. A sender that is not a ListViewItem, or a Tag that is not an ItemEditMode,
		/// throws; the exception is traced.
		/// </summary>
		protected virtual void OnItemUpdated(object sender, EventArgs e, string text, object tag)
		{
			try
			{
				// Update corresponding sub item with new value.
				ListViewItem lvi	= sender as ListViewItem;

				lvi.SubItems[1].Text    = text;
				// The Tag is read, changed and assigned back, so the change is stored on the row.
				ItemEditMode iem        =  (ItemEditMode)lvi.Tag;
				iem.Edited              = true;
				lvi.Tag                 = iem;

				// Update the commandbar content.
				UpdateCommandBar();
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "OnItemUpdated", ex);
			}
		}
		/// <summary>
		/// By default no limits are shown on the number pad. Overrides may set DisplayLimits with
		/// Min and Max for the row being edited.
		/// </summary>
		protected virtual void OnSetNumMode(object sender, NumModeEventArgs e)
		{
			try
			{
				e.DisplayLimits = false;
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "OnSetNumMode", ex);
			}			
		}
		#endregion Protected Event Handler

		#region Private Helper Methods
		/// <summary>
		/// Splits a data URL after its first "RAPID". Example: "ctrl/RAPID/T1/Mod1/data" gives task
		/// "T1" and module "Mod1". A URL without "RAPID" leaves both empty, and a URL with only one
		/// part after it leaves the module empty.
		/// </summary>
		protected void GetTaskAndModuleName(string url, out string taskName, out string moduleName)
		{
			taskName = moduleName = string.Empty;
			try
			{
				int ri = url.IndexOf("RAPID");
				if (ri != -1)
				{
					url = url.Substring(ri);
					string[] urlParts = url.Split('/');
					if (urlParts.Length > 1)
					{
						taskName = urlParts[1];
					}
					if (urlParts.Length > 2)
					{
						moduleName = urlParts[2];
					}
				}
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "GetTaskAndModuleName", ex);
			}
		}

		/// <summary>
		/// invalidName starts as the path name so that an early failure still reports something,
		/// and it is reassigned before each check. A procedure without a module qualifier is
		/// checked against rapidSymbolModuleName. Dynamic procedure paths skip the procedure
		/// checks, because their procedure lives in a file rather than in the tasks.
		/// </summary>
		private ValidNamesResult AreValidNamesInTasks(string pathProcName, bool checkPathProcName, string rapidSymbolName, string rapidSymbolModuleName, string[] taskNames, out string invalidUrl, out string invalidName)
		{
			invalidUrl = null;
			invalidName = pathProcName;
			try
			{
				// Check if the name is static (module|routine) or dyamic (module,routine).
				string moduleName;
				string procName;
				bool isDynamic = (ProductionManagerData.IsDynamicProcName(pathProcName, out moduleName, out procName));
				string localModuleName;
				if (!ProductionManagerData.IsLocalProcName(procName, out localModuleName, out procName))
				{
					localModuleName = rapidSymbolModuleName;
				}
				if (checkPathProcName && !isDynamic)
				{
					invalidName = procName;
					if(!IsValidNameInTasks(taskNames, localModuleName, procName, out invalidUrl))
					{
						return ValidNamesResult.Invalid;
					}
					// A procedure with the same name as its module, ignoring case, is rejected as
					// ambiguous even when both names are valid.
					if (string.Compare(procName, localModuleName, true) == 0)
					{
						return ValidNamesResult.Ambigous;
					}
				}
				// Null skips the symbol checks. The module name check calls this with a null
				// symbol.
				if (rapidSymbolName != null)
				{
					invalidName = rapidSymbolName;
					if(!IsValidNameInTasks(taskNames, rapidSymbolModuleName, rapidSymbolName, out invalidUrl))
					{
						return ValidNamesResult.Invalid;
					}
					// The symbol may not match the static procedure name or the module name, with
					// case ignored. Example: symbol "MOD1" in module "Mod1" is Ambigous.
					if ((!isDynamic && (string.Compare(procName, rapidSymbolName, true) == 0))
						|| (string.Compare(rapidSymbolName, localModuleName, true) == 0))
					{
						return ValidNamesResult.Ambigous;
					}
				}
			}
			catch (Exception)
			{
				return ValidNamesResult.Unknown;
			}
			return ValidNamesResult.Ok;
		}

		/// <summary>
		/// Checks a name against every task in the list. An empty list means an existing
		/// declaration, so only the loaded declaration's own scope is checked. The own task always
		/// uses _rapidData as scope, whatever moduleName is.
		/// </summary>
		private bool IsValidNameInTasks(string[] taskNames, string moduleName, string name, out string invalidUrl)
		{
			invalidUrl = null;
			try
			{
				if (taskNames.Length > 0) // New
				{
					for (int i = 0; i < taskNames.Length; i++)
					{
						if (taskNames[i] == this.TaskName)
						{
							// Our own.
							if (!IsValidName(this._rapidData, name, out invalidUrl))
							{
								return false;
							}
						}
						else
						{
							// For other tasks the scope is built as controller URL + "/RAPID/" +
							// task + "/" + module, for example ".../RAPID/T2/Mod1".
							string parentUrl = DRAVEVIO.Robotics.Dcl.DclBase.ControllerUrl + "/RAPID/" + taskNames[i] + "/" + moduleName;
							try
							{
								// Set before the lookup, so a failure in this task still reports
								// its URL.
								invalidUrl = parentUrl;
								using (Task task = new Task(new TaskInfo(taskNames[i])))
								{
									// If the module exists in that task, the name is checked
									// inside its scope with a temporary RapidData. If it does not
									// exist yet, only the identifier rule applies.
									if (task.ModuleExist(new ModuleInfo(moduleName, task.Info)))
									{
										// Name check on existing modules.
										using (RapidData rapidData = new RapidData(_rapidDataType, parentUrl))
										{
											rapidData.ParentUrl = parentUrl;
											if (!IsValidName(rapidData, name, out invalidUrl))
											{
												return false;
											}
										}
									}
									else
									{
										// Name chack on none existing modules.
										if (RapidUtilities.Instance.IsValidRapidIdentifier(name) != ValidIdentifierResult.OK)
										{
											return false;
										}
									}
								}
							}
							catch (Exception)
							{
								// Module do not exist.
								return false;
							}
						}
					}
				}
				else if (!IsValidName(this._rapidData, name, out invalidUrl)) // Existing
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "IsValidNameInTasks", ex);
				return false;
			}
			return true;
		}		

		/// <summary>
		/// Suggests a symbol name from the procedure name and the default prefix. It returns empty
		/// when the suggestion is not valid in the loaded declaration's scope. If the check throws,
		/// the trace is written and the unchecked suggestion is returned.
		/// </summary>
		protected string GetRapidDataSymbolName(string procName)
		{
			string result = string.Empty;
			try
			{
				result = SuggestRapidDataInstanceName(procName, _defaultRapidDataSymbolNamePrefix);
				string invalidUrl = null;
				if (!IsValidName(_rapidData, result, out invalidUrl))
				{
					result = string.Empty;
				}
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "GetRapidDataSymbolName", ex);
			}
			return result;
		}

		/// <summary>
		/// Creates "&lt;module&gt;.mod" in every listed task that lacks the module, with attribute
		/// type 0. The first exception ends the loop, so tasks after it are skipped; the exception
		/// is only traced.
		/// </summary>
		protected void CreateModules(string[] taskNames, string moduleName)
		{
			try
			{
				string controllerFilePath = moduleName + ".mod";
				// Create modules for tasklist.
				ModuleAttributeType type = 0;
				for (int i = 0; i < taskNames.Length; i++)
				{
					TaskInfo taskInfo = new TaskInfo(taskNames[i]);
					using (Task task = new Task(taskInfo))
					{
						if (task != null && !task.ModuleExist(new ModuleInfo(moduleName, taskInfo)))
						{
							task.NewModule(moduleName, controllerFilePath, type);
						}
					}
				}
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "CreateModules", ex);	
			}
		}

		/// <summary>
		/// Creates the declaration, with its value, in each listed task, together with any missing
		/// module and procedure. There is no catch here, so failures reach OnClosing, which cancels
		/// the close.
		/// </summary>
		protected void CreateDataAndProcInTaskList(string[] taskNames, string moduleName, string rapidDataSymbolName, string value)
		{
			// Create rapid data also.
			CreateModules(taskNames, moduleName);

			for (int i=0; i < taskNames.Length; i++)
			{
				string taskName = taskNames[i];
				string parentUrl = DRAVEVIO.Robotics.Dcl.DclBase.ControllerUrl + "/RAPID/" + taskName + "/" + moduleName;

				using (RapidData rdata = new RapidData(_rapidDataType, parentUrl))
				{
					rdata.ParentUrl = parentUrl;
					rdata.Name      = rapidDataSymbolName;

					// Make array aware and trim quotes.
					string[] data;
					// The value text is split into sub values, which keeps array parts together,
					// and quotes are trimmed. The resulting array builds a typed object bound to
					// this task.
					StringHelper.GetSubValues(value, out data);
					data = StringHelper.TrimArrayQuotes(data);

					IProductionManagerData mandat;
					if (_rapidDataType == "menudata")
					{
						mandat = new MenuData(taskNames[i], data);
					}
					else
					{
						mandat = new PartData(taskNames[i], data);
					}

					// Both create flags are true, so the value is written even if the data is not
					// declared yet, and a missing procedure is created.
					WriteDataAndProc(rdata, taskName, mandat, true, true);
				}
			}
		}

		
		#endregion Private Methods


		#region Control Methods
		/// <summary>
		/// Stacks the command bar at the bottom and the list directly above it. Most panels are
		/// right-aligned with their top at the list's top. Example: Height 400, bar 50, list 222
		/// puts the bar at y 350 and the list and those panels at y 128. The module and advanced
		/// panels sit against the control's bottom edge instead.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			// Commandbar
			_commandBar.Location = new Point(0, Height - _commandBar.Height);
			_commandBar.Width = _listView.Width;

			// ListView			
			if (_listView != null)
			{
				_listView.Location = new Point(0, Height - _commandBar.Height - _listView.Height);
			}

			if (this._taskListPanel != null)
			{
				_taskListPanel.Location = new Point(Width - _taskListPanel.Width,
					Height - _commandBar.Height - _listView.Height);
			}		

			if (this._procListPanel != null)
			{
				_procListPanel.Location = new Point(Width - _procListPanel.Width,
					Height - _commandBar.Height - _listView.Height);
			}

			if (this._dynamicProcListPanel != null)
			{
				_dynamicProcListPanel.Location = new Point(Width - _dynamicProcListPanel.Width,
					Height - _commandBar.Height - _listView.Height);
			}

			if (this._stationListPanel != null)
			{
				_stationListPanel.Location = new Point(Width - _stationListPanel.Width, 
					Height - _commandBar.Height - _listView.Height);
			}				

			if (this._moduleListPanel != null)
			{
				_moduleListPanel.Location = new Point(Width - _moduleListPanel.Width, 
					Height - _moduleListPanel.Height);
			}				

			if (this._advancedPartListPanel != null)
			{
				_advancedPartListPanel.Location = new Point(Width - _advancedPartListPanel.Width,
					Height - _advancedPartListPanel.Height);
			}

			if (this._descriptionLabel != null)
			{
				// The description text is refreshed on every layout pass, and UpdateChildControls
				// triggers one after each mode change.
				_descriptionLabel.Text = this.DescriptionText;
			}

			if (this._posListPanel != null)
			{
				this._posListPanel.Location = new Point(Width - _posListPanel.Width, 
					Height - _commandBar.Height - _listView.Height);
			}				
		}

		/// <summary>
		/// The loaded declaration is released whether or not disposing is true. Child controls are
		/// released only when disposing. The IsDisposed guard skips both steps on a repeated call,
		/// and base.Dispose still runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if(!base.IsDisposed)
				{
					if (_rapidData != null)
					{
						_rapidData.Dispose();
						_rapidData = null;
					}

					if(disposing)
					{
						if (_imageFileDialog != null)
						{
							_imageFileDialog.Dispose();
							_imageFileDialog = null;
						}
						if (_alphaPad != null)
						{
							_alphaPad.Dispose();
							_alphaPad = null;
						}
						if(_numPadTextBox != null) 
						{
							_numPadTextBox.Dispose();
							_numPadTextBox = null;
						}
						if(_numPadWrapper != null) 
						{ 
							_numPadWrapper.Dispose();
							_numPadWrapper = null;
						}
						if (this._stationListPanel != null)
						{
							this._stationListPanel.Dispose();
							_stationListPanel = null;
						}
						if (this._moduleListPanel != null)
						{
							this._moduleListPanel.Dispose();
							_moduleListPanel = null;
						}
						if (this._taskListPanel != null)
						{
							this._taskListPanel.Dispose();
							_taskListPanel = null;
						}
						if (this._procListPanel != null)
						{
							this._procListPanel.Dispose();
							_procListPanel = null;
						}
						if (this._dynamicProcListPanel != null)
						{
							this._dynamicProcListPanel.Dispose();
							_dynamicProcListPanel = null;
						}
						if (this._advancedPartListPanel != null)
						{
							this._advancedPartListPanel.Dispose();
							_advancedPartListPanel = null;
						}
						if (_imageFileDialog != null)
						{
							this._imageFileDialog.Dispose();
							_imageFileDialog = null;
						}
						if (_posListPanel != null)
						{
							this._posListPanel.Dispose();
							_posListPanel = null;
						}
						if (_descriptionLabel != null)
						{
							_descriptionLabel.Dispose();
							_descriptionLabel = null;
						}
						if(_listView != null) 
						{ 
							_listView.Dispose();
							_listView = null;
						}
						if (_commandBar != null)
						{
							_commandBar.Dispose();
							_commandBar = null;
						}
					}
				}
				base.Dispose (disposing);
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "Dispose", ex);
			}
		}

		/// <summary>
		/// Builds the fixed part of the control. The image is placed with its right edge at x 620
		/// and centred on y 40; a 48x48 image gets bounds (572, 16, 48, 48). Five menu items are
		/// added in an order that UpdateCommandBar relies on: indexes 0–2 are retitled per edit
		/// mode, 3 is OK and 4 is Cancel. The column widths, 200 + 440, fill the 640-wide list.
		/// </summary>
		private void InitializeComponent()
		{			
			try
			{
				// Instansiate
				_descriptionPictureBox	= new PictureBox();
				_descriptionLabel		= new TpsLabel();
				_commandBar				= new CommandBar();			
				_listView				= new MyListView();
				// Assign property(-ies)
				// Image
				_descriptionPictureBox.Image = _tpsResourceManager.GetImage(DescriptionImageFileName);
				int width  = _descriptionPictureBox.Image.Width;
				int height = _descriptionPictureBox.Image.Height;
				_descriptionPictureBox.Bounds = new Rectangle(620-width,40-height/2,width,height);

				// Label
				_descriptionLabel.Bounds	= new Rectangle(20,30,520,25);
				_descriptionLabel.Font      = TpsFont.Font14b;
				
				// Task, buttons
				MainMenu actionItems		= new MainMenu();
	            
				// Active buttons
				MenuItem itemNo1	= new MenuItem(_tpsResourceManager.GetString("OPTGAP_TRUE"));		// Yes
				itemNo1.Click		+= new EventHandler(this._itemNo1_Click);
				actionItems.MenuItems.Add(itemNo1);

				MenuItem itemNo2	= new MenuItem(_tpsResourceManager.GetString("OPTGAP_FALSE"));		// No
				itemNo2.Click		+= new EventHandler(this._itemNo2_Click);
				actionItems.MenuItems.Add(itemNo2);

				MenuItem itemNo3	= new MenuItem();
				itemNo3.Click		+= new EventHandler(this._itemNo3_Click);
				actionItems.MenuItems.Add(itemNo3);

				MenuItem okItem = new MenuItem(_tpsResourceManager.GetString("COMMON_TXT_OK"));				
				okItem.Click += new EventHandler(ActionItem_Click);
				actionItems.MenuItems.Add(okItem);

				MenuItem cancelItem = new MenuItem(_tpsResourceManager.GetString("COMMON_TXT_CANCEL"));
				cancelItem.Click += new EventHandler(CancelItem_Click);
				actionItems.MenuItems.Add(cancelItem);
				
				// Task, listview
				_commandBar.Menu		= actionItems;

				// Listview
				_listView.View				= View.Details;
				_listView.ShowSelection		= true;
				_listView.ShowNumberOfItems	= true;
				_listView.ForeColor			= Color.Green;
				// Set size to preserve word wrap setting.
				_listView.Size				= new Size(640,222);

			    _listView.ItemActivate		+= new EventHandler(_listView_ItemActivate);

				// Add columns
				_listView.ArrowColor         = Color.Green;
				DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader nameColumnHeader   = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
				nameColumnHeader.Width       = 200;
				nameColumnHeader.Text        = _tpsResourceManager.GetString("OPTGAP_CMNHDR_NAME");
				_listView.Columns.Add(nameColumnHeader);

				DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader valueColumnHeader  = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
				valueColumnHeader.Width      = 440;
				valueColumnHeader.Text       = _tpsResourceManager.GetString("OPTGAP_CMNHDR_VALUE");
				_listView.Columns.Add(valueColumnHeader);

				// Adding to control.
				Controls.Add(_descriptionPictureBox);
				Controls.Add(_descriptionLabel);              
				Controls.Add(_commandBar);					
				Controls.Add(_listView);
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "InitializeComponent", ex);
			}
		}

		#endregion Control Methods	
		
		#region Update Controls
		/// <summary>
		/// Called after every mode change. The command bar and pads come first. Each panel update
		/// shows its panel for its own mode and closes it otherwise. The final OnResize places any
		/// panel that was just created.
		/// </summary>
		private void UpdateChildControls()
		{
			try
			{
				this.UpdateCommandBar();
				this.UpdateAlphaPad();
				this.UpdateNumPadWrapper();

				this.UpdateTaskList();
				this.UpdateStationList();
				this.UpdateModuleList();
				this.UpdateProcList();
				this.UpdateDynamicProcList();
				this.UpdateAdvancedPartList();
				this.UpdateImageFileDialog();
				this.UpdatePosList();

				this.OnResize(EventArgs.Empty);
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "UpdateControls", ex);
			}			
		}
		#endregion Private methods

		#region Helper methods
		/// <summary>
		/// Rejects a bad identifier first, with no URL. It then reports the scope taken from
		/// ParentUrl after "RAPID/", so ".../RAPID/T1/Mod1" gives "T1/Mod1". Finally the
		/// declaration checks the name in that scope. A GeneralException carrying
		/// ReservedWordErrorCode returns true; every other exception propagates to the caller.
		/// </summary>
		private bool IsValidName(RapidData rapidDataScope, string name, out string invalidUrl)
		{
			invalidUrl = null;
			try
			{
				if (RapidUtilities.Instance.IsValidRapidIdentifier(name) != ValidIdentifierResult.OK)
				{
					return false;
				}
				invalidUrl = rapidDataScope.ParentUrl.Substring(rapidDataScope.ParentUrl.IndexOf("RAPID")+6);
				return rapidDataScope.CheckValidName(name);
			}
			catch (GeneralException ge)
			{
				int rc = ge.HResult;
				if (rc == ReservedWordErrorCode)
				{
					return true;
				}
				throw ge;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		
		/// <summary>
		/// Rewrites an existing declaration in every task of its task list. It returns false when
		/// OnSaving vetoes, with both lists empty, or when the cross-check finds missing data or
		/// procedures that are not ignored. Exceptions propagate so that OnClosing cancels. After
		/// the checks pass, the value is written to every task.
		/// </summary>
		protected bool SaveData(IProductionManagerData iProdManData, 
						  bool ignoreMissingDataWarning, 
						  bool ignoreMissingProcWarning, 
						  bool createMissingData, 
						  bool createMissingProc,
						  out List<string> missingData, 
						  out List<string> missingProc)
		{
			try
			{
				// Make data array aware instance with task names trimmed from quotes.
				string mandatAsString = iProdManData.ToString(); 
				string[] mandatAsArray;
				StringHelper.GetSubValues(mandatAsString, out mandatAsArray);
				mandatAsArray = StringHelper.TrimArrayQuotes(mandatAsArray);

				// Write to remaining tasks.
				string procName;
				string moduleName;
				string[] taskNames = iProdManData.TaskListItems;

				missingData = new List<string>();
				missingProc = new List<string>();

				// Check names.
				if (!OnSaving())
				{
					// Saving was vetoed, existing data in other tasks is left unchanged.
					return false;
				}

				// Do the cross check stuff.
				CrossCheckList crossCheckList;
				// CrossCheckProc receives OnWritingDataAndProc so the subclass can adjust data per
				// task. A false result is classified by item: no data puts the task in
				// missingData, and data without a procedure puts it in missingProc.
				if (!RapidUtilities.Instance.CrossCheckProc(iProdManData.RapidDataInfo.TaskName, iProdManData, 
					new OnDataModifier(OnWritingDataAndProc), out crossCheckList))
				{
					foreach (CrossCheckItem item in crossCheckList)
					{
						if (item.Data == null)
						{
							missingData.Add(item.TaskName);
						}
						else if( !item.ProcExists)
						{
							missingProc.Add(item.TaskName);
						}
					}

					// Returning here lets OnClosing raise the matching warning box. Once both
					// warnings are ignored, saving continues even with gaps.
					if ((!ignoreMissingDataWarning && missingData.Count > 0) ||
						(!ignoreMissingProcWarning && missingProc.Count > 0))
					{
						// Ask user if he/she wants to continue
						return false;
					}
				}

				// Do the update
				RapidData rapidData;
				// The own task is written through the loaded declaration with the caller's create
				// flags. Other tasks are looked up afresh.
				foreach (string modTaskName in taskNames)
				{
					if(this._taskName == modTaskName)
					{
						this.WriteDataAndProc(this._rapidData, modTaskName, iProdManData, createMissingData, createMissingProc);					
					}
					else
					{
						IProductionManagerData[] prodManDataArr = RapidUtilities.Instance.GetProductionManagerData(modTaskName, iProdManData.RapidDataInfo.Name, null, iProdManData.RapidDataInfo.DataType);
						// A task without the declaration gets one only when createMissingData is
						// set. It is then created with procedure creation enabled.
						if (prodManDataArr.Length == 0)
						{
							if (createMissingData)
							{
								this.CreateDataAndProcInTaskList(new string[]{modTaskName}, iProdManData.RapidDataInfo.ModuleName, iProdManData.RapidDataInfo.Name, mandatAsString);
							}
						}
						else
						{
							// Do modifications.
							IProductionManagerData modData = prodManDataArr[0];
							using (rapidData = new RapidData(modData.RapidDataInfo))
							{
								rapidData.Local      = false;
								rapidData.Shared     = true;
								rapidData.SymbolType = SymbolType.Data;
								// Only the first declaration found in the other task is updated.
								// Its own dynamic path is kept. Description, image, PLC code, task
								// list and station are always copied from the edited data.
								bool hasDynPath = ProductionManagerData.IsDynamicProcName(modData.PathProcName, out moduleName, out procName);
								// Modify
								modData.Description	 = iProdManData.Description;
								modData.ImageRapidFileName = iProdManData.ImageRapidFileName;
								if (!hasDynPath)
								{
									// Only other tasks can be updated, this task hold the current procedure.
									modData.PathProcName = iProdManData.PathProcName;
								}
								modData.PlcCode		 = iProdManData.PlcCode;
								modData.TaskListItems = iProdManData.TaskListItems;							
								modData.ValidStation = iProdManData.ValidStation;
								this.WriteDataAndProc(rapidData, modData.RapidDataInfo.TaskName, modData, createMissingData, createMissingProc);
							}
						}
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Writes one task's declaration and, when asked, creates its procedure. Before writing,
		/// the subclass gets OnWritingDataAndProc. It returns true whenever it returns at all,
		/// since every failure is thrown.
		/// </summary>
		private bool WriteDataAndProc(RapidData rapidData, string rapidDataTaskName, IProductionManagerData prodManData, bool createMissingData, bool createMissingProc)
		{
			// Global, shared, Data symbol type. These are set for each write, whatever
			// CreateRapidData set.
			rapidData.Local      = false;
			rapidData.Shared     = true;
			rapidData.SymbolType = SymbolType.Data;

			OnWritingDataAndProc(rapidDataTaskName, prodManData);
			try
			{
				// Mastership is held for both the write and the procedure creation, and is
				// released when the using block ends.
				using (new MastershipHelper(true))
				{
					// An undeclared symbol is written only if createMissingData allows its
					// creation.
					if (DclRapidDataWrapper.IsDataDeclared(rapidData.RapidDataInfo) || createMissingData)
					{
						rapidData.Write(prodManData.ToString(), RapidData.ValueType.Content);
					}

					RapidDataInfo rdi = rapidData.RapidDataInfo;
					if (createMissingProc)
					{
						// Write wait time, data is written.
						string procName;
						string moduleName;
						// Splits the path into module file and procedure name. A local form also
						// yields its module and is reduced to the bare procedure name.
						bool isDynamic = ProductionManagerData.IsDynamicProcName(prodManData.PathProcName, out moduleName, out procName);
						string localModuleName;
						bool isLocal = ProductionManagerData.IsLocalProcName(procName, out localModuleName, out procName);
						// A dynamic procedure is created as a new module file when none exists. If
						// that fails, a warning is shown and the exception makes OnClosing cancel.
						if (isDynamic)
						{
							if (!FileUtilities.Instance.DynamicProcExists(prodManData.PathProcName))
							{
								if (!CreateDynamicProcedure(moduleName, localModuleName, procName, isLocal))
								{
									DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMessageBox.Show(Parent.Parent.Parent.Parent.Parent,
										new MessageBoxEventHandler(this.NoSuchRapidSymbol_MessageBoxEventHandler),
										string.Format(_tpsResourceManager.GetString("OPTGAP_MSGDYNPROCNOTCREATED"), moduleName, procName),
										_tpsResourceManager.GetString("COMMON_TXT_WARNING"), 
										MessageBoxIcon.Warning, 
										MessageBoxButtons.OK);
									throw new ApplicationException("Dynamic proc was not created: " + prodManData.PathProcName);
								}
							}
						}
						else if (!RapidUtilities.Instance.ProcedureExistsInTask(rdi.TaskName, prodManData.PathProcName))
						{
							// A local procedure gets its own module, created when missing.
							// Otherwise the routine goes into the declaration's module.
							if (isLocal)
							{
								CreateModules(new string[]{rdi.TaskName}, localModuleName);
							}
							else
							{
								localModuleName = rdi.ModuleName;
							}
							CreateProcedure(rdi.TaskName, localModuleName, procName, isLocal);
						}
					}
				}
			}
			catch (GeneralException ge)
			{
				// For ReservedWordErrorCode, the user is told the data no longer exists, and Yes
				// reloads through InitLayout. The exception is rethrown in every case.
				int rc = ge.HResult;
				if (rc == ReservedWordErrorCode)
				{
					DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMessageBox.Show(Parent.Parent.Parent.Parent.Parent,
						new MessageBoxEventHandler(this.NoSuchRapidSymbol_MessageBoxEventHandler),
						string.Format(_tpsResourceManager.GetString("OPTGAP_MSGRAPIDDATANOLONGEREXIST"), rapidData.RapidDataInfo.Url),
						_tpsResourceManager.GetString("COMMON_TXT_WARNING"), 
						MessageBoxIcon.Warning, 
						MessageBoxButtons.YesNo);
				}
				throw ge;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return true;
		}
		#endregion Helper methods

		/// <summary>
		/// Create control to input string with number pad.
		/// </summary>
		private void InitNumPadWrapper()
		{
			try
			{
				// Created once. The hidden text box is the pad's target, so typed digits land
				// there. Sign and decimal point are disabled.
				if (_numPadWrapper == null) 
				{
					_numPadWrapper  = new TpsCtrlNumPadWrapper();
					_numPadTextBox  = new TextBox();

					_numPadTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
					_numPadTextBox.Font      = _listView.Font;
					// Enables limits text box
					_numPadWrapper.Target    = _numPadTextBox;

					// Hide sign and decimal point.
					_numPadWrapper.LimitFont =  TpsFont.Font11b;
					_numPadWrapper.EnableSign = false;
					_numPadWrapper.EnablePoint = false;

					// Add to list of controls so that it will gon when edit window is closed.					
					Controls.Add(_numPadWrapper);
					Controls.Add(_numPadTextBox);

					_numPadWrapper.Hide();
					_numPadTextBox.Hide();
					// Do layout.
					this.OnResize(EventArgs.Empty);
				}
			}
			catch (Exception ex)
			{
				 DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "InitNumPadWrapper", ex);
			}
		}

		/// <summary>
		/// Create task list control so that user can select NONE, ALL or several task from a list.
		/// </summary>
		private void InitTaskListPanel()
		{
			try
			{
				// Created once, with the close handler attached once. Init below runs on every
				// opening, so the panel reflects the current tasks.
				if(this._taskListPanel == null)
				{
					_taskListPanel = new TaskListPanel(this._taskName);

					// Register handler for close event.
					_taskListPanel.Closed += new EventHandler(this._taskListPanel_Closed);

					// Do layout.
					this.OnResize(EventArgs.Empty);
				}

				// Always update datasource.
				_taskListPanel.Init();
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "InitTaskListPanel", ex);
			}
		}

		private void InitStationListPanel()
		{
			try
			{
				if(this._stationListPanel == null)
				{
					// Created once for this task. Init refreshes the panel on every opening.
					_stationListPanel = new StationListPanel(this._taskName);

					// Register handler for close event.
					_stationListPanel.Closed += new EventHandler(this._stationListPanel_Closed);

					// Do layout.
					this.OnResize(EventArgs.Empty);
				}

				_stationListPanel.Init();
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "InitStationListPanel", ex);
			}
		}

		private void InitModuleListPanel()
		{
			try
			{
				if(this._moduleListPanel == null)
				{
					// Both alpha pad checks are attached at creation. The length check runs first,
					// and the ambiguity check returns early when the length check has already
					// cancelled.
					_moduleListPanel = new ModuleListPanel(this._taskName);

					_moduleListPanel.AlphaPadClosing += new System.ComponentModel.CancelEventHandler(this._alphaPad_Closing_RapidSymbolLengthCheck);
					_moduleListPanel.AlphaPadClosing += new System.ComponentModel.CancelEventHandler(this._alphaPad_Closing_CheckModuleNameAmbigous);

					// Register handler for close event.
					_moduleListPanel.Closed += new EventHandler(this._moduleListPanel_Closed);

					// Do layout.
					this.OnResize(EventArgs.Empty);
				}
				// The current module comes from the active row's value. TaskNames gives the panel
				// the tasks for its listing.
				_moduleListPanel.SelectedModule = this._activeListViewItem.SubItems[1].Text;
				_moduleListPanel.TaskNames = TaskList;

				_moduleListPanel.Init();
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "InitModuleListPanel", ex);
			}
		}

		private void InitProcListPanel()
		{
			try
			{
				if(this._procListPanel == null)
				{
					// Created once and laid out right away.
					_procListPanel = new ProcListPanel();

					// Register handler for close event.
					_procListPanel.Closed += new EventHandler(this._procListPanel_Closed);

					// Do layout.
					this.OnResize(EventArgs.Empty);
				}
				// A task stored in the edit mode overrides this control's task. The current
				// procedure comes from the selected row's value.
				string taskName = _currentItemEditMode.TaskName ?? this._taskName;
				_procListPanel.Init(taskName, this.ModuleName, _listView.SelectedItem.SubItems[1].Text);
			}
			catch (NoModulesFoundException ex)
			{
				// Rethrown to UpdateProcList. Its handler traces it, so the panel is not shown.
				throw ex;
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "InitProcListPanel", ex);
			}
		}

		private void InitDynamicProcListPanel()
		{
			try
			{
				if(this._dynamicProcListPanel == null)
				{
					_dynamicProcListPanel = new DynamicProcListPanel();

					// Register handler for close event.
					_dynamicProcListPanel.Closed += new EventHandler(this._dynamicProcListPanel_Closed);

					// Do layout.
					this.OnResize(EventArgs.Empty);
				}
				string moduleName = "";
				string procName = "";
				// Splits the selected row's dynamic path into module file and procedure name to
				// preselect the panel.
				ProductionManagerData.IsDynamicProcName(_listView.SelectedItem.SubItems[1].Text, out moduleName, out procName);
				string taskName = _currentItemEditMode.TaskName ?? this._taskName;
				_dynamicProcListPanel.Init(taskName, moduleName, procName);
			}
			catch (NoModulesFoundException ex)
			{
				throw ex;
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "InitDynamicProcListPanel", ex);
			}
		}

		private void InitAdvancedPartListPanel()
		{
			try
			{
				if(_advancedPartListPanel == null)
				{
					// Created once for this task. The length check on its alpha pad clips names
					// longer than 80 characters.
					_advancedPartListPanel = new AdvancedPartListPanel(this._taskName);

					_advancedPartListPanel.AlphaPadClosing += new System.ComponentModel.CancelEventHandler(this._alphaPad_Closing_RapidSymbolLengthCheck);

					// Register handler for close event.
					_advancedPartListPanel.Closed += new EventHandler(this._advancedPartListPanel_Closed);

					// Do layout.
					this.OnResize(EventArgs.Empty);
				}

				_advancedPartListPanel.Init();
				// The current selection is applied after Init, from the active row's value.
				_advancedPartListPanel.SelectedAdvancedPart = _activeListViewItem.SubItems[1].Text;
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "InitAdvPartListPanel", ex);
			}
		}

		private void InitImageFileDialog()
		{
			try
			{
				if(this._imageFileDialog == null)
				{
					// Created once. Unlike the panels, it needs no layout pass, because it opens
					// over the top-level owner.
					_imageFileDialog = new GTPUOpenFileDialog();
					_imageFileDialog.Filter = this.ResourceManager.GetString("OPTGAP_EDITOR_IMAGE_FILTER");

					// Register handler for close event.
					_imageFileDialog.Closed += new EventHandler(this.fileDialog_Closed);
				}
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "InitPosListPanel", ex);
			}			
		}

		private void InitPosListPanel()
		{
			try
			{
				// Created once. Init refreshes it on every opening, and UpdatePosList then
				// preselects ValidPosition.
				if(this._posListPanel == null)
				{
					_posListPanel = new PosListPanel();

					// Register handler for close event.
					_posListPanel.Closed += new EventHandler(this._posListPanel_Closed);

					// Do layout.
					this.OnResize(EventArgs.Empty);
				}
				_posListPanel.Init();
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "InitPosListPanel", ex);
			}			
		}

		private void UpdateNumPadWrapper()
		{
			try
			{
				// Num and Dnum rows share the number pad. The subclass decides through
				// OnSetNumMode whether to show limits and which ones.
				if((_currentItemEditMode.EditMode == EditMode.Num) || (_currentItemEditMode.EditMode == EditMode.Dnum))
				{
					InitNumPadWrapper();

					NumModeEventArgs e = new NumModeEventArgs();
					OnSetNumMode(_listView.SelectedItem, e);

					// Set the limit values.
					_numPadWrapper.DisplayLimits = e.DisplayLimits;
					if (_numPadWrapper.DisplayLimits)
					{
						_numPadWrapper.Min = e.Min;
						_numPadWrapper.Max = e.Max;
					}

					// Position at right side below all text.
					// OnResize creates space at the bottom size for the numpad.
					_numPadWrapper.Location = new Point(640-_numPadWrapper.Width, 390-_numPadWrapper.Height - _commandBar.Height + 5);

					OnResize(EventArgs.Empty);

					// Place in list to the right of th listbox
					_numPadTextBox.Bounds = new Rectangle(
						_listView.Columns[0].Width + 5, 
						_activeListViewItem.Bounds.Top + 87, 
						_listView.Columns[1].Width - _numPadWrapper.Width - 15,
						_activeListViewItem.Bounds.Height);

					// Copy content.
					_numPadTextBox.Text = _activeListViewItem.SubItems[1].Text;

					// Register handler for NumPad's close event.
					_numPadWrapper.Closed += new EventHandler(this._numPadWrapper_Closed);

					_numPadTextBox.BringToFront();
					_numPadTextBox.Focus();
					_numPadTextBox.Show();
					
					_numPadWrapper.BringToFront();
					// Show as on callback
					_numPadWrapper.Show();

					_numPadWrapper.Target.Focus();
					_numPadTextBox.SelectAll();

					// Loses cursor with WindowsForms_145 
					// Solvworks because we call focus above
					_numPadTextBox.Invalidate();

				}
				else
				{
					// Leaving the number modes hides both pad and text box. They are kept for
					// reuse.
					if (_numPadWrapper != null)
					{
						// Hide it
						_numPadWrapper.Closed -= new EventHandler(this._numPadWrapper_Closed);

						// Hide also displayvalue control
						_numPadTextBox.Hide();
						_numPadWrapper.Hide();

						// Backup for defect 385
						_numPadWrapper.Visible = _numPadTextBox.Visible = false;
					}
				}
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "_UpdateNumpad", ex);
			}
		}


		private void UpdateAlphaPad()
		{
			try
			{
				// Surrounding double quotes are stripped before editing, so a value shown as "abc"
				// opens as abc. The pad is shown over the top-level owner and is not hidden when
				// the mode changes.
				if (_currentItemEditMode.EditMode == EditMode.String)
				{
					if (_alphaPad == null)
					{
						_alphaPad = new AlphaPad();
						// The Closing handlers run in order: the length check first, then the
						// subclass hook. Each one returns early if an earlier handler cancelled.
						_alphaPad.Closing += new System.ComponentModel.CancelEventHandler(this._alphaPad_Closing_RapidSymbolLengthCheck);
						_alphaPad.Closing += new System.ComponentModel.CancelEventHandler(this._alphaPad_Closing);
						_alphaPad.Closed += new EventHandler(this._alphaPad_Closed);
					}
					_alphaPad.SelectedText = _activeListViewItem.SubItems[1].Text.Trim(new char[] {'"'});
					_alphaPad.ShowMe(this.Parent.Parent.Parent.Parent.Parent);
				}
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "UpdateAlphaPad", ex);
			}
		}

		private void UpdateCommandBar()
		{
			try
			{
				// In Bool mode the button whose text equals the current value is disabled. A row
				// already showing the Yes text can therefore only be changed to No.
				if(_currentItemEditMode.EditMode == EditMode.Bool)
				{
					_commandBar.MenuItems[0].Text    = ResourceManager.GetString("OPTGAP_YES");							
					_commandBar.MenuItems[1].Text    = ResourceManager.GetString("OPTGAP_NO");
					_commandBar.MenuItems[2].Text    = string.Empty;

					// Transform text to bool
					_commandBar.MenuItems[0].Enabled = (_listView.SelectedItem.SubItems[1].Text != _commandBar.MenuItems[0].Text);
					_commandBar.MenuItems[1].Enabled = (_listView.SelectedItem.SubItems[1].Text != _commandBar.MenuItems[1].Text);
					_commandBar.MenuItems[2].Enabled = false;
					_commandBar.MenuItems[3].Enabled = true;
					_commandBar.MenuItems[4].Enabled = true;
				}				
				else if (_currentItemEditMode.EditMode == EditMode.Image)
				{
					// In Image mode the buttons are browse and text entry. In Proc mode they are
					// select procedure, text entry and browse dynamic procedure. The click
					// handlers dispatch on the same modes.
					_commandBar.MenuItems[0].Text = ResourceManager.GetString("VIEWFPSYS_TXT_DP_BTBROWSEDOT");
					_commandBar.MenuItems[1].Text = ResourceManager.GetString("COMMON_TXT_FDLGABC");
					_commandBar.MenuItems[2].Text = string.Empty;
					// Enabled button etc.
					_commandBar.MenuItems[0].Enabled = true;
					_commandBar.MenuItems[1].Enabled = true;
					_commandBar.MenuItems[2].Enabled = false;
					_commandBar.MenuItems[3].Enabled = true;
					_commandBar.MenuItems[4].Enabled = true;
				}
				else if (_currentItemEditMode.EditMode == EditMode.Proc)
				{
					_commandBar.MenuItems[0].Text = ResourceManager.GetString("OPTGAP_TXT_SELECT_PROC");
					_commandBar.MenuItems[1].Text = ResourceManager.GetString("COMMON_TXT_FDLGABC");
					_commandBar.MenuItems[2].Text = ResourceManager.GetString("VIEWFPSYS_TXT_DP_BTBROWSEDOT");
					// Enabled button etc.
					_commandBar.MenuItems[0].Enabled = true;
					_commandBar.MenuItems[1].Enabled = true;
					_commandBar.MenuItems[2].Enabled = true;
					_commandBar.MenuItems[3].Enabled = true;
					_commandBar.MenuItems[4].Enabled = true;
				}
				else // No item selected.
				{
					// No items **needed** but text="" dosn't work.
					_commandBar.MenuItems[0].Text    = string.Empty;
					_commandBar.MenuItems[1].Text    = string.Empty;
					_commandBar.MenuItems[2].Text    = string.Empty;
					// Disable item 1,2,3 but not 4 and 5.
					_commandBar.MenuItems[0].Enabled = false;
					_commandBar.MenuItems[1].Enabled = false;
					_commandBar.MenuItems[2].Enabled = false;
					_commandBar.MenuItems[3].Enabled = true;
					_commandBar.MenuItems[4].Enabled = true;
				}
				_commandBar.Invalidate();
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "UpdateCommandBar", ex);
			}
		}

		private void UpdateTaskList()
		{
			try
			{
				// The panel opens preselected with the subclass's current task list. Any other
				// mode closes it if it exists.
				if (_currentItemEditMode.EditMode == EditMode.TaskList)
				{
					this.InitTaskListPanel();
					_taskListPanel.SelectedTaskNames = TaskList;
					_taskListPanel.ShowMe(this);
				}
				else if (this._taskListPanel != null)
				{
					_taskListPanel.CloseMe();
				}
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "UpdateTaskList", ex);
			}
		}

		private void UpdateStationList()
		{
			try
			{
				if (_currentItemEditMode.EditMode == EditMode.Station)
				{
					this.InitStationListPanel();
					// Preselects the station byte given by the subclass.
					_stationListPanel.SelectedStations = ValidStation;
					_stationListPanel.ShowMe(this);
				}
				else if (this._stationListPanel != null)
				{
					_stationListPanel.CloseMe();
				}
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "UpdateStationList", ex);
			}
		}

		private void UpdateModuleList()
		{
			try
			{
				if (_currentItemEditMode.EditMode == EditMode.Module)
				{
					this.InitModuleListPanel();
					_moduleListPanel.ShowMe(this);
				}
				else if (this._moduleListPanel != null)
				{	
					_moduleListPanel.CloseMe();
				}
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "UpdateModuleList", ex);
			}
		}

		private void UpdateProcList()
		{
			try
			{
				if (_currentItemEditMode.EditMode == EditMode.SelectProc)
				{
					this.InitProcListPanel();
					_procListPanel.ShowMe(this);
				}
				else if (this._procListPanel != null)
				{	
					_procListPanel.CloseMe();
				}
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "UpdateProcList", ex);
			}
		}

		private void UpdateDynamicProcList()
		{
			try
			{
				if (_currentItemEditMode.EditMode == EditMode.BrowseProc)
				{
					this.InitDynamicProcListPanel();
					_dynamicProcListPanel.ShowMe(this);
				}
				else if (this._dynamicProcListPanel != null)
				{	
					_dynamicProcListPanel.CloseMe();
				}
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "_UpdateDynamicProcList", ex);
			}
		}

		private void UpdateAdvancedPartList()
		{
			try
			{
				if (_currentItemEditMode.EditMode == EditMode.AdvPartMode)
				{
					this.InitAdvancedPartListPanel();
					_advancedPartListPanel.ShowMe(this);
				}
				else if (_advancedPartListPanel != null)
				{	
					_advancedPartListPanel.CloseMe();
				}
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "UpdateAdvancedPartList", ex);
			}
		}

		private void UpdateImageFileDialog()
		{
			try
			{
				// The dialog is only shown here. It is not closed when the mode changes, and its
				// close handler restores the mode.
				if (_currentItemEditMode.EditMode == EditMode.BrowseImage)
				{
					this.InitImageFileDialog();
					_imageFileDialog.ShowMe(this.Parent.Parent.Parent.Parent.Parent);
				}
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "UpdateImageField", ex);
			}
		}

		private void UpdatePosList()
		{
			try
			{
				if (_currentItemEditMode.EditMode == EditMode.PosListMode)
				{
					this.InitPosListPanel();
					this._posListPanel.SelectedPosition = this.ValidPosition;
					_posListPanel.ShowMe(this);
				}
				else if (_posListPanel != null)
				{	
					_posListPanel.CloseMe();
				}
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "UpdatePosList", ex);
			}
		}

		/// <summary>
		/// Calculates suggested dynamic procedure to HOME:/DynParts/<Tasknam>/<procName>Mod.mod
		/// </summary>
		/// <param name="procName"></param>
		/// <returns></returns>
		protected string SuggestDynamicDataPath(string taskName, string procName)
		{
			// Example: task "T1" and procedure "Part1" give the file
			// "HOME:/DynParts/T1/Part1Mod.mod". This is combined with the procedure name into a
			// dynamic path.
			string fileName = "HOME:/DynParts/" + taskName + "/" + procName + "Mod.mod";
			return ProductionManagerData.CreateDynamicProcName(fileName, procName);
		}

		/// <summary>
		/// Calculates a suggested name from a given text. It removes spaces and adds a prefix.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="prefix"></param>
		/// <returns></returns>
		private string SuggestRapidDataInstanceName(string name, string prefix)
		{
			// Spaces are removed, the prefix is added and the result is cut to 16 characters.
			// Example: "Front door left side" with "pd_" becomes "pd_Frontdoorleftside" (20) and
			// then "pd_Frontdoorleft".
			System.Text.StringBuilder sb = new System.Text.StringBuilder(name);
			sb.Replace(" ", "");
			sb.Insert(0, prefix);
			if (sb.Length>16)
			{
				sb.Remove(16, sb.Length-16);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Creates a new file with a new RAPID procedure.
		/// </summary>
		/// <param name="rapidModulePath">Is the actual file path to the module file in RAPID filepath format: /hd0a/proj_1/mod1.mod </param>
		/// <param name="moduleName">is a module name, taken from <paramref name="rapidModulePath"/> when empty.</param>
		/// <param name="procName"></param>
		/// <returns>True if created and false if the file already exists.</returns>
		private bool CreateDynamicProcedure(string rapidModulePath, string moduleName, string procName, bool local)
		{
			// Returns false when the target file already exists or any step fails, and true after
			// the file has been written. The embedded template gets module name, procedure name
			// and "LOCAL " or empty as format arguments 0, 1 and 2.
			try
			{
				// get asstemble which holds our template file
				string template = String.Empty;
				using (System.IO.StreamReader reader = new System.IO.StreamReader(
						System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(
						"TpsViewGapUI.res.DynPartTemplate.mod")))
				{
					template = reader.ReadToEnd();
				}

				// Create empty file.
				using (Controller controller = new Controller())
				{
					string modulePath = FileUtilities.Instance.ConvertRapidFilePathToControllerFilePath(rapidModulePath);
					string moduleFolder = modulePath.Substring(0, modulePath.LastIndexOf('/'));
					// An empty module name is taken from the file name.
					// "/hd0a/DynParts/T1/Part1Mod.mod" gives "Part1Mod".
					if (String.IsNullOrEmpty(moduleName))
					{
						moduleName = System.IO.Path.GetFileNameWithoutExtension(modulePath);
					}

					string localModulePath;
					
					// create temp filepath for ce-platforms, write in controller during verification, check below
					if (System.Environment.OSVersion.Platform == PlatformID.WinCE) // CE Controller Device
					{
						// On a CE device the file is written to a local temp file first and copied
						// to the controller afterwards.
						localModulePath = @"/temp/gapmodule.tmp";
						try
						{
							if (controller.FileSystem.Exists(modulePath))
							{
								return false;
							}
						}
						catch (GeneralException ge)
						{
							// PathNotFoundErrorCode here is passed over and creation goes on. Any
							// other code ends with false.
							if (ge.HResult != PathNotFoundErrorCode)
							{
								DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "CreateDynamicProcedure", ge);
								return false;
							}
						}

						// create Folder to modulePath
						// create subfolders recursively if path doesnot exist
						string[] foldersArray = modulePath.Split('/');
						System.Text.StringBuilder foldersPath = new System.Text.StringBuilder();
						
						// Get First Item
						int i = 0;
						// Leading empty parts from the initial slash are skipped.
						// "/hd0a/a/b/x.mod" splits into "", "hd0a", "a", "b", "x.mod", so the loop
						// creates "/hd0a/a" and then "/hd0a/a/b". The file name part is never made
						// a folder.
						while (foldersArray[i] == string.Empty)
						{
							i++; 
						}
						// assign hdXa
						foldersPath.Append(@"/");
						foldersPath.Append(foldersArray[i]); 
						for (int index = i+1; index < foldersArray.Length-1; index++)
						{
							if (foldersArray[index] != string.Empty)
							{
								foldersPath.Append(@"/");
								foldersPath.Append(foldersArray[index]);
								try
								{
									// Try Create Folder even if it is already exist. 
									controller.FileSystem.CreateDirectory(foldersPath.ToString());
								}
								catch (GeneralException ge)
								{
									// SharingViolationErrorCode is passed over and the loop moves
									// on to the next folder. Any other code ends with false.
									if (ge.HResult != SharingViolationErrorCode)
									{
										DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "CreateDynamicProcedure", ge);
										return false;
									}
								}
							}
						}
					}
					else // PC targets
					{
						// On other platforms the file is written directly, after the whole folder
						// path has been created.
						localModulePath = modulePath;

						if (System.IO.File.Exists(localModulePath))
						{
							return false;
						}

						// create directories recursively
						System.IO.Directory.CreateDirectory(moduleFolder);
					}

					// File.OpenWrite does not truncate an existing file. The finally block deletes
					// the CE temp file, so each run starts from a new one.
					System.IO.StreamWriter writer = new System.IO.StreamWriter(System.IO.File.OpenWrite(localModulePath));
					try
					{
						string localKeyword = string.Empty;
						if (local)
						{
							localKeyword = "LOCAL ";
						}
						writer.Write(string.Format(template, moduleName, procName, localKeyword));
					}
					finally
					{
						writer.Close();
					}

					if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
					{
						// Copies the finished temp file to its controller path.
						controller.FileSystem.PutFile(localModulePath, modulePath);
					}
				}
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "CreateDynamicProcedure", ex);
				return false;
			}
			finally
			{
				// Runs on every exit, including the early false returns.
				if (System.Environment.OSVersion.Platform == PlatformID.WinCE && System.IO.File.Exists(@"/temp/gapmodule.tmp"))
				{
					System.IO.File.Delete(@"/temp/gapmodule.tmp");
				}
			}
			return true;
		}

		//---------
		// Create RAPID procedure 
		//---------
		private void CreateProcedure( string taskName, string moduleName, string procName, bool local)
		{
			// Adds an empty routine to an existing module of the task while holding mastership.
			// The module must already exist; for a local procedure WriteDataAndProc creates it
			// first.
			try
			{
				using (new MastershipHelper(true))
				{
					using (Controller ctrl = new Controller()) 
					{
						using (DRAVEVIO.Robotics.Controllers.RapidDomain.Task rapidTask = ctrl.Rapid.GetTask( taskName )) 
						{
							using (DRAVEVIO.Robotics.Controllers.RapidDomain.Module rapidModule = rapidTask.GetModule( moduleName ))
							{
								rapidModule.CreateRoutine( procName, local );
							}
						}
					}
				}
			}
			catch (GeneralException ge)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "PartHandlerEditPartDecl.CreateRoutine", ge);
				// Rethrown so that OnClosing cancels the close: the data must not point to a
				// procedure that was not created.
				throw;
			}
			catch(Exception ex)
			{				
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "PartHandlerEditPartDecl.CreateRoutine", ex);
				throw;
			}
		}

		/// <summary>
		/// Closes form with selected reason, popup dialog is discarded
		/// and form is destroyed.
		/// </summary>
		private void CloseMe()
		{
			// Give one chance to cancel.
			System.ComponentModel.CancelEventArgs ce = new System.ComponentModel.CancelEventArgs();

			// Event capture
			OnClosing(this, ce);
			// A cancelled close leaves the control open. The message box handlers call CloseMe
			// again after the user has answered.
			if (ce.Cancel)
			{
				return;
			}
		
			// Closed event (can't cancel at this point).
			OnClosed(this, EventArgs.Empty);
		}

		#region Event Handlers

		private void ActionItem_Click(object sender, EventArgs e)
		{
			try
			{
				// Every OK press starts with all warnings active and nothing to create, so answers
				// given to an earlier attempt do not carry over.
				_ignoreMissingDataWarning   = false;
				_createMissingDataIfNotExist= false;
				_ignoreMissingProcWarning   = false;
				_createMissingProcIfNotExist= false;

				_dialogResult = DialogResult.OK;
				CloseMe();	
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "ActionItem_Click", ex);
			}
		}  

		private void CancelItem_Click(object sender, EventArgs e)
		{
			try
			{
				// With Cancel, OnClosing saves nothing and the close goes ahead.
				_dialogResult = DialogResult.Cancel;
				CloseMe();
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "CancelItem_Click", ex);
			}
		}  

		private void _itemNo1_Click(object sender,EventArgs e)
		{
			try
			{
				// In Bool mode the button's text becomes the value and true is the tag. In Image
				// mode this button opens the file dialog, and in Proc mode it opens the procedure
				// list.
				if(_currentItemEditMode.EditMode == EditMode.Bool)
				{
					OnItemUpdated(_listView.SelectedItem, e, (sender as MenuItem).Text, true);
				}
				else if (_currentItemEditMode.EditMode == EditMode.Image)
				{
					_currentItemEditMode.EditMode = EditMode.BrowseImage;
					UpdateChildControls();
				}				
				else if (_currentItemEditMode.EditMode == EditMode.Proc)
				{
					_currentItemEditMode.EditMode = EditMode.SelectProc;
					UpdateChildControls();
				}
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "_itemNo1_Click", ex);
			}
		}

		private void _itemNo2_Click(object sender,EventArgs e)
		{
			try
			{
				// In Bool mode false is written. For Image and Proc rows this button switches to
				// free text entry on the alpha pad.
				if(_currentItemEditMode.EditMode == EditMode.Bool)
				{
					OnItemUpdated(_listView.SelectedItem, e, (sender as MenuItem).Text, false);
				}				
				else if (_currentItemEditMode.EditMode == EditMode.Image || _currentItemEditMode.EditMode == EditMode.Proc)
				{
					_currentItemEditMode.EditMode = EditMode.String;
					UpdateChildControls();
				}
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "_itemNo2_Click", ex);
			}
		}

		private void _itemNo3_Click(object sender,EventArgs e)
		{
			try
			{
				// Only Proc rows use this button. It opens the dynamic procedure browser.
				if(_currentItemEditMode.EditMode == EditMode.Proc)
				{
					_currentItemEditMode.EditMode = EditMode.BrowseProc;
					UpdateChildControls();
				}
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "_itemNo2_Click", ex);
			}
		}

		private void _listView_ItemActivate(object sender,EventArgs e)
		{
			try
			{
				// Activating the row being edited again changes mode instead of reloading. The
				// procedure lists fall back to Proc, an Image row reopens the file dialog, and a
				// Proc row switches to text entry. Example: tapping a Proc row twice opens the
				// alpha pad.
				if((_activeListViewItem == _listView.SelectedItem)
					&& (_currentItemEditMode.EditMode != EditMode.Normal))
				{
					if((_currentItemEditMode.EditMode == EditMode.BrowseProc)
						|| (_currentItemEditMode.EditMode == EditMode.SelectProc))
					{
						_currentItemEditMode = _restoreItemEditMode;
					}
					else if (this._restoreItemEditMode.EditMode == EditMode.Image)
					{
						_currentItemEditMode.EditMode = EditMode.BrowseImage;
					}
					else  if (this._restoreItemEditMode.EditMode == EditMode.Proc)
					{
						_currentItemEditMode.EditMode = EditMode.String;
					}
					else
					{
						_currentItemEditMode = _restoreItemEditMode;
					}
				}
				else 
				{
					// Settings depends on EditMode.
					if(_listView.SelectedItem.Tag != null)
					{
						_currentItemEditMode    = (ItemEditMode)_listView.SelectedItem.Tag;
						// Store reference, sub item is not aloways updated.
						_activeListViewItem     = _listView.SelectedItem;
					}
					else 
					{
						_currentItemEditMode    = new ItemEditMode(EditMode.Normal);
					}

					// Save mode accessed including other than ItemEditMode.Normal.
					if (_currentItemEditMode.EditMode == EditMode.Bool
						|| _currentItemEditMode.EditMode == EditMode.Image
						|| _currentItemEditMode.EditMode == EditMode.Proc)
					{
						_restoreItemEditMode =_currentItemEditMode;
					}
					else
					{
						_restoreItemEditMode = new ItemEditMode(EditMode.Normal);
					}
				}

				// Synchronize controls.
				UpdateChildControls();
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "_listView_ItemActivate", ex);
			}
		}  

		/// <summary>
		/// On OK the typed text is written with its uint value as the tag, then the saved mode
		/// returns. The tag argument is parsed before the call, so a parse failure writes nothing
		/// and leaves the mode unchanged.
		/// </summary>
		private void _numPadWrapper_Closed(object sender, EventArgs e)
		{
			try
			{
				if((_currentItemEditMode.EditMode == EditMode.Num) || (_currentItemEditMode.EditMode == EditMode.Dnum))
				{
					// Accept value if pad was accepted
					if(_numPadWrapper.DialogResult == DialogResult.OK)
					{
						OnItemUpdated(_activeListViewItem, e, _numPadWrapper.Target.Text, uint.Parse(_numPadWrapper.Target.Text));
					}

					// Reset to EditMode.Normal
					_currentItemEditMode = _restoreItemEditMode;

					// Synchronize controls		
					UpdateChildControls();
				}
			}
			catch (OverflowException ofe)
			{
				// An out-of-range value such as "5000000000" (above 4294967295) or "-1" lands
				// here. The text box is reset to the current value with the caret at the end.
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "_numPadWrapper_Closed", ofe, "handle overflow exception");
				_numPadTextBox.Text = _activeListViewItem.SubItems[1].Text;
				_numPadTextBox.SelectionStart  = _numPadTextBox.Text.Length;
				_numPadTextBox.SelectionLength = 0;
				GTPUMessageBox.Show(Parent.Parent.Parent.Parent.Parent.Parent,
					null,
					this.ResourceManager.GetString("NPWRPR_TXT_VALOOR"));
			}
			catch (FormatException fe)
			{
				// A value that is not a number, such as an empty string, lands here. The same
				// reset and message follow.
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "_numPadWrapper_Closed", fe, "handle format exception");
				_numPadTextBox.Text = _activeListViewItem.SubItems[1].Text;
				_numPadTextBox.SelectionStart  = _numPadTextBox.Text.Length;
				_numPadTextBox.SelectionLength = 0;
				GTPUMessageBox.Show(Parent.Parent.Parent.Parent.Parent.Parent,
					null,
					this.ResourceManager.GetString("NPWRPR_TXT_INVALVAL"));
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "_numPadWrapper_Closed", ex);
			}
		}

		/// <summary>
		/// The subclass sees and may rewrite the text before the pad closes with OK. Exceptions are
		/// swallowed, so the close goes ahead.
		/// </summary>
		private void _alphaPad_Closing(object sender, System.ComponentModel.CancelEventArgs ce)
		{
			try
			{
				if (ce.Cancel)
				{
					return;
				}
				if (this._alphaPad.DialogResult == DialogResult.OK)
				{
					// Give inherited class a chance to spy on input.
					string t = _alphaPad.SelectedText;
					OnItemUpdating(_activeListViewItem, ce, ref t, null);
					_alphaPad.SelectedText = t;
				}
			}
			catch (Exception)
			{
			}
		}

		private void _alphaPad_Closing_RapidSymbolLengthCheck(object sender, System.ComponentModel.CancelEventArgs ce)
		{
			try
			{
				if (ce.Cancel)
				{
					return;
				}

				AlphaPad ap = sender as AlphaPad;
				// Text longer than 80 characters keeps the pad open and asks whether to clip. The
				// pad is passed as state so that the answer handler can shorten it; 95 characters
				// become the first 80.
				if ((ap.DialogResult == DialogResult.OK) && (ap.SelectedText.Length > 80))
				{
					// "{0} has more than 80 characters. Clip to first 80?              YESNO"
					GTPUMessageBox.Show(ap,
						new MessageBoxEventHandler(this.RapidSymbolTextLengthTooLong_MessageBoxEventHandler),
						string.Format(_tpsResourceManager.GetString("OPTGAP_MSGRAPIDSTRTOOLONG"), _activeListViewItem.Text),
						_tpsResourceManager.GetString("COMMON_TXT_WARNING"),
						MessageBoxIcon.Warning,
						MessageBoxButtons.YesNo,
						sender);
					ce.Cancel = true;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Checks a typed module name. The module name is passed as the symbol module with a null
		/// symbol name, so only the procedure name is checked within that module and against it.
		/// The error box comes from CheckRapidSymbolNames, and the pad stays open.
		/// </summary>
		private void _alphaPad_Closing_CheckModuleNameAmbigous(object sender, System.ComponentModel.CancelEventArgs ce)
		{
			try
			{
				if (ce.Cancel)
				{
					return;
				}

				AlphaPad ap = sender as AlphaPad;
				if (ap.DialogResult == DialogResult.OK)
				{
					bool isValid;
					// Check if name can be used.
					this.CheckRapidSymbolNames(this.Data.PathProcName, true, null, ap.SelectedText, TaskList, out isValid);
					if (!isValid)
					{
						ce.Cancel = true;
						ap.Focus();
					}
				}
			}
			catch (Exception)
			{
			}
		}
 
		private void _alphaPad_Closed(object sender, EventArgs e)
		{
			try
			{
				// Only acts when the pad was opened for String mode.
				if(_currentItemEditMode.EditMode == EditMode.String)
				{
					// Reset to EditMode.Normal
					_currentItemEditMode = _restoreItemEditMode;

					// Accept result if pad was accepted
					if(_alphaPad.DialogResult == DialogResult.OK)
					{
						// After the value is written, InitLayout reloads the declaration and
						// rebuilds the list from the subclass.
						OnItemUpdated(_activeListViewItem, e, _alphaPad.SelectedText, null);

						// Synchronize with content.
						InitLayout();
					}

					// Synchronize controls		(updates kb)
					UpdateChildControls();
				}
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "_alphaPad_Closing", ex);
			}
		}

		private void _taskListPanel_Closed(object sender, EventArgs e)
		{
			try
			{
				if(_currentItemEditMode.EditMode == EditMode.TaskList)
				{
					// Reset to EditMode.Normal
					_currentItemEditMode = _restoreItemEditMode;

					// Accept result if pad was accepted
					if(_taskListPanel.DialogResult == DialogResult.OK)
					{
						// The new task list goes into Data before the row is updated. The row then
						// shows Data's text form of the list.
						Data.TaskListItems	= _taskListPanel.SelectedTaskNames;
						OnItemUpdated(_activeListViewItem, EventArgs.Empty, Data.TaskList, _taskListPanel.SelectedTaskNames);
						// Synchronize with content.
						InitLayout();
					}

					// Synchronize controls		
					UpdateChildControls();
				}
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "_taskListPanel_Closed", ex);
			}
		}

		private void _stationListPanel_Closed(object sender, EventArgs e)
		{
			try
			{
				if(_currentItemEditMode.EditMode == EditMode.Station)
				{
					// Reset to EditMode.Normal
					_currentItemEditMode = _restoreItemEditMode;

					// Accept result if pad was accepted
					if(_stationListPanel.DialogResult == DialogResult.OK)
					{
						// The station byte is turned into display text for this task. The byte
						// itself is the tag.
						OnItemUpdated(_activeListViewItem, EventArgs.Empty, Utilities.StationByte2String(_stationListPanel.SelectedStations, _taskName), _stationListPanel.SelectedStations);
					}

					// Synchronize controls		
					UpdateChildControls();
				}
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "_stationListPanel_Closed", ex);
			}
		}

		private void _moduleListPanel_Closed(object sender, EventArgs e)
		{
			try
			{
				if(_currentItemEditMode.EditMode == EditMode.Module)
				{
					// Reset to EditMode.Normal
					_currentItemEditMode = _restoreItemEditMode;

					// Accept result if pad was accepted
					if(_moduleListPanel.DialogResult == DialogResult.OK)
					{
						
						// The loaded declaration is moved into the chosen module of this task, so
						// that later name checks for the own task use that scope.
						this._rapidData.ParentUrl = DRAVEVIO.Robotics.Dcl.DclBase.ControllerUrl + "/RAPID/" + _taskName + "/" + _moduleListPanel.SelectedModule;
						OnItemUpdated(_activeListViewItem, EventArgs.Empty, _moduleListPanel.SelectedModule, _moduleListPanel.NewModule);
					}

					// Synchronize controls		
					UpdateChildControls();
				}
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "_stationListPanel_Closed", ex);
			}
		}

		private void _procListPanel_Closed(object sender, EventArgs e)
		{
			try
			{
				if(_currentItemEditMode.EditMode == EditMode.SelectProc)
				{
					// Reset to EditMode.Normal
					_currentItemEditMode = _restoreItemEditMode;

					// Accept result if pad was accepted
					if(_procListPanel.DialogResult == DialogResult.OK)
					{
						// The chosen procedure becomes the value, and the list is reloaded.
						OnItemUpdated(_activeListViewItem, EventArgs.Empty, _procListPanel.SelectedProc, null);
						// Synchronize with content.
						InitLayout();
					}

					// Synchronize controls		
					UpdateChildControls();
				}
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "_procListPanel_Closed", ex);
			}
		}

		private void _dynamicProcListPanel_Closed(object sender, EventArgs e)
		{
			try
			{
				if(_currentItemEditMode.EditMode == EditMode.BrowseProc)
				{
					// Reset to EditMode.Normal
					_currentItemEditMode = _restoreItemEditMode;

					// Accept result if pad was accepted
					if(_dynamicProcListPanel.DialogResult == DialogResult.OK)
					{
						// The chosen dynamic path becomes the value, and the list is reloaded.
						OnItemUpdated(_activeListViewItem, EventArgs.Empty, _dynamicProcListPanel.SelectedProc, null);
						// Synchronize with content.
						InitLayout();						
					}

					// Synchronize controls		
					UpdateChildControls();
				}
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "_dynamicProcListPanel_Closed", ex);
			}
		}
        
		private void fileDialog_Closed(object sender, EventArgs e)
		{
			try
			{
				// Checks for the dialog instead of the mode, so the mode is restored whenever the
				// dialog closes.
				if(_imageFileDialog != null)
				{
					// Reset to EditMode.Normal
					_currentItemEditMode = _restoreItemEditMode;

					// Accept result if pad was accepted
					if(_imageFileDialog.DialogResult == DialogResult.OK)
					{
						// The chosen controller file path is stored in RAPID file path form.
						OnItemUpdated(_activeListViewItem, EventArgs.Empty, FileUtilities.Instance.ConvertControllerFilePathToRapidFilePath(_imageFileDialog.FileName), null);
					}

					// Synchronize controls		
					UpdateChildControls();
				}
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "fileDialog_Closed", ex);
			}
		}

		private void _advancedPartListPanel_Closed(object sender, EventArgs e)
		{
			try
			{
				if(_currentItemEditMode.EditMode == EditMode.AdvPartMode)
				{
					// Reset to EditMode.Normal
					_currentItemEditMode = _restoreItemEditMode;

					// Accept result if pad was accepted
					if(_advancedPartListPanel.DialogResult == DialogResult.OK)
					{
						OnItemUpdated(_activeListViewItem, EventArgs.Empty, _advancedPartListPanel.SelectedAdvancedPart, null);
					}

					// Synchronize controls		
					UpdateChildControls();
				}
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "_advancedPartListPanel_Closed", ex);
			}
		}

		private void _posListPanel_Closed(object sender, EventArgs e)
		{
			try
			{
				if(_currentItemEditMode.EditMode == EditMode.PosListMode)
				{
					// Reset to EditMode.Normal
					_currentItemEditMode = _restoreItemEditMode;

					// Accept result if pad was accepted
					if(this._posListPanel.DialogResult == DialogResult.OK)
					{
						byte selectedValue = this._posListPanel.SelectedPosition;
						// The value text is looked up in the resources under the name that
						// MenuData gives for the position byte.
						OnItemUpdated(this._activeListViewItem, EventArgs.Empty, _tpsResourceManager.GetString(MenuData.GetValidPositionResourceName(selectedValue)), selectedValue);
					}

					// Synchronize controls		
					this.UpdateChildControls();
				}
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "_posListPanel_Closed", ex);
			}
		}

		/// <summary>
		/// User want to create a new declaration in an existing scope.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="me"></param>
		private void NoSuchRapidSymbol_MessageBoxEventHandler(object sender, MessageBoxEventArgs me)
		{
			// Yes reloads the declaration and the list through InitLayout.
			try
			{
				if (me.DialogResult==DialogResult.Yes)
				{
					InitLayout();
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		private void MissingData_MessageBoxEventHandler(object sender, MessageBoxEventArgs me)
		{
			try
			{
				// Yes creates the declaration in the tasks that lack it. No saves only the tasks
				// that have it. Both retry the close. Cancel clears the flags and leaves the
				// control open for editing.
				if(me.DialogResult==DialogResult.Yes)
				{
					this._ignoreMissingDataWarning = true;
					this._createMissingDataIfNotExist = true;
					CloseMe();
				}
				else if (me.DialogResult == DialogResult.No)
				{
					this._ignoreMissingDataWarning = true;
					this._createMissingDataIfNotExist = false;
					CloseMe();
				}
				else // Cancel or other.
				{
					this._ignoreMissingDataWarning   = false;
					this._createMissingDataIfNotExist = false;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		private void MissingProc_MessageBoxEventHandler(object sender, MessageBoxEventArgs me)
		{
			try
			{
				// Yes creates the missing procedures and No leaves them missing, and both retry
				// the close. Cancel clears the flags, and the control stays open.
				if(me.DialogResult==DialogResult.Yes)
				{
					this._ignoreMissingProcWarning = true;
					this._createMissingProcIfNotExist = true;
					CloseMe();
				}
				else if (me.DialogResult == DialogResult.No)
				{
					this._ignoreMissingProcWarning = true;
					this._createMissingProcIfNotExist = false;
					CloseMe();
				}
				else // Cancel or other.
				{
					this._ignoreMissingProcWarning   = false;
					this._createMissingProcIfNotExist = false;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		private void RapidSymbolTextLengthTooLong_MessageBoxEventHandler(object sender, MessageBoxEventArgs me)
		{
			try
			{
				// The pad passed as state when the box was shown. Yes clips its text to 80
				// characters, while No keeps the text. Either way focus returns so the user can go
				// on editing.
				AlphaPad ap = me.State as AlphaPad;
				if (me.DialogResult == DialogResult.Yes)
				{
					string content = ap.SelectedText;
					content = content.Substring(0, 80);
					ap.SelectedText = content;
				}
				ap.Focus();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		

		#endregion
		#region ITaskMenuActivation Members

		/// <summary>
		/// Both interface members do nothing on task menu activation or deactivation.
		/// </summary>
		public void TaskMenuActivate()
		{
		}

		public void TaskMenuDeactivate()
		{

		}
		#endregion

	}
}
