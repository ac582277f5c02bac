/*
 * Edits one partdata declaration as a list of property rows, which are list view items created
 * once by InitializeComponent and filled by GetRapidData from either an existing RAPID declaration
 * or a newly created one. AddListViewItems puts the rows in a fixed order. When the path proc name
 * is dynamic, it also adds one proc row for each other task in the task list. An edit passes
 * through two stages: OnItemUpdating only validates and may cancel, and OnItemUpdated writes the
 * value into the PartData. Before writing, OnSaving rejects dynamic paths whose module paths
 * repeat or are empty, and OnWritingDataAndProc copies each task's proc row into that task's data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Processes.ProductionManager;

namespace DRAVEVIO.Robotics.Processes.Gap
{
    internal class EditPartDataDialog : EditDeclarationBase
    {
        /// <summary>
        /// Initilizes the dialog
        /// </summary>
        /// <param name="partData">The partdata being edited by the dialog</param>
        /// <param name="taskName">The task name</param>
        /// <param name="defaultStationNo">The default used station number</param>
        public void Init(PartData partData, string taskName, int defaultStationNo)
        {
            // These fields are stored before base.Init and InitializeComponent, so they are
            // already set for anything those calls reach. _partData may be null here, which makes
            // GetRapidData create a new PartData.
            _partData = partData;
            _defaultStationNo = defaultStationNo;

            base.Init(taskName, "partdata", new string[] { "pd_", "pd" });

            // InitializeComponent runs after base.Init has received the task name, because it keys
            // the first part-name row by TaskName.
            InitializeComponent();

            InitLayout();
        }

        /// <summary>
        /// Gets the underlying partdata.
        /// </summary>
        /// <value>The part data instance.</value>
        public PartData PartData
        {
            get
            {
                return _partData;
            }
        }

        /// <summary>
        /// Gets the underlying data.
        /// </summary>
        /// <value>The part data instance.</value>
        protected override IProductionManagerData Data
        {
            get
            {
                return _partData;
            }
        }

        /// <summary>
        /// Gets the description image file name.
        /// </summary>
        /// <value>Name of the description image file.</value>
        protected override string DescriptionImageFileName
        {
            get
            {
                return "GapPartEditSymbol.gif";
            }
        }

        /// <summary>
        /// Gets the description text.
        /// </summary>
        /// <value>The description text.</value>
        protected override string DescriptionText
        {
            get
            {
                // A new declaration has no RAPID name yet, so only the edit text includes the
                // symbol name.
                if(IsNewDeclaration)
                {
                    return ResourceManager.GetString("OPTGAP_NEWPARTDESCRIPTION");
                }
                else
                {
                    return string.Format(ResourceManager.GetString("OPTGAP_EDITPARTDESCRIPTION"),
                        _partData.RapidDataInfo.Name);
                }
            }
        }

        /// <summary>
        /// Gets the name of the partdata rapid symbol.
        /// </summary>
        /// <value>The name of the partdata rapid symbol.</value>
        protected override string RapidDataSymbolName
        {
            get
            {
                // Reads the row rather than the data, so it returns the symbol name the user typed
                // even before anything is written. SubItems[1] exists because InitializeComponent
                // adds one empty subitem to every row.
                return _partDataRapidSymbolNameListViewItem.SubItems[1].Text;
            }
        }

        /// <summary>
        /// Gets the module name
        /// </summary>
        /// <value>The module name.</value>
        protected override string ModuleName
        {
            get
            {
                return _moduleListViewItem.SubItems[1].Text;
            }
        }

        /// <summary>
        /// Gets the task list.
        /// </summary>
        protected override string [] TaskList
        {
            get
            {
                return _partData.TaskListItems;
            }
        }

        /// <summary>
        /// Gets the valid station.
        /// </summary>
        protected override byte ValidStation
        {
            get
            {
                return _partData.ValidStation;
            }
        }

        /// <summary>
        /// The valid position is not supported for part data.
        /// </summary>
        protected override byte ValidPosition
        {
            get
            {
                // Any caller that asks partdata for a valid position gets NotSupportedException.
                // Only ValidStation applies to this data.
                throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the advanced part.
        /// </summary>
        protected override string Advanced
        {
            get
            {
                return _partData.AdvancedPart;
            }
        }

        /// <summary>
        /// Adds the list view items to the list
        /// </summary>
        protected override void AddListViewItems(ref DRAVEVIO.Robotics.Tps.Windows.Forms.ListView.ListViewItemCollection items)
        {

            // Maps task names to the matching data already declared in those tasks. It is used to
            // suggest a proc path for each extra task row.
            Dictionary<string, IProductionManagerData> alsoDefinedInTasks = GetOtherTaskData();

            // The current task's proc row always comes first, whether or not the path is dynamic.
            items.Add(_partNameListViewItems[TaskName]);

            // A value counts as dynamic only if splitting on '@' gives exactly two parts.
            // "MOD@proc" qualifies, while "proc" and "a@b@c" do not. Otherwise only the current
            // task's row is shown.
            if (ProductionManagerData.IsDynamicProcName(Data.PathProcName))
            {
                foreach (string task in Data.TaskListItems)
                {
                    // The current task already has its row from InitializeComponent, so it is
                    // skipped here.
                    if (task != TaskName)
                    {
                        IProductionManagerData otherTaskData;
                        // If the task has no entry, TryGetValue leaves otherwise null, and the
                        // suggestion then falls back to this data's proc name.
                        alsoDefinedInTasks.TryGetValue(task, out otherTaskData);

                        ListViewItem procViewItem;
                        // Rows are cached by task name, so a rebuild reuses the same item and
                        // keeps its Edited flag and text.
                        if (!_partNameListViewItems.TryGetValue(task, out procViewItem))
                        {
                            procViewItem = new ListViewItem();
                            procViewItem.Text = MyListView.DefaultArrowSymbol + task;
                            procViewItem.Tag = new ItemEditMode(task, EditMode.Proc);
                            procViewItem.SubItems.Add(string.Empty);

                            _partNameListViewItems.Add(task, procViewItem);
                        }

                        // Only a row the user has not edited gets a suggested path, again on every
                        // rebuild. The suggestion uses the other task's dynamic path if it has one,
                        // else one built from that task's proc name. If that task has no data yet,
                        // it is built from this data's proc name.
                        if (!((ItemEditMode)procViewItem.Tag).Edited)
                        {
                            if (otherTaskData != null)
                            {
                                if (ProductionManagerData.IsDynamicProcName(otherTaskData.PathProcName))
                                {
                                    procViewItem.SubItems[1].Text = otherTaskData.PathProcName;
                                }
                                else
                                {
                                    procViewItem.SubItems[1].Text = SuggestDynamicDataPath(task, otherTaskData.ProcName);
                                }
                            }
                            else
                            {
                                procViewItem.SubItems[1].Text = SuggestDynamicDataPath(task, Data.ProcName);
                            }
                        }

                        items.Add(procViewItem);
                    }
                }
            }


            _descriptionListViewItem.Tag = new ItemEditMode(EditMode.String);
            items.Add(_descriptionListViewItem);


            _taskListViewItem.Tag = new ItemEditMode(EditMode.TaskList);
            items.Add(_taskListViewItem);


            // The proc-valid row only shows the result of CrossCheckProc, so it is disabled and
            // given no edit mode.
            _procValidListViewItem.Enabled = false;
            items.Add(_procValidListViewItem);


            _validStationListViewItem.Tag = new ItemEditMode(EditMode.Station);
            items.Add(_validStationListViewItem);


            _plcListViewItem.Tag = new ItemEditMode(EditMode.Dnum);
            items.Add(_plcListViewItem);


            _partDataRapidSymbolNameListViewItem.Tag = new ItemEditMode(EditMode.String);
            items.Add(_partDataRapidSymbolNameListViewItem);


            _moduleListViewItem.Tag = new ItemEditMode(EditMode.Module);
            items.Add(_moduleListViewItem);


            // The advanced-part row gets its edit mode in GetRapidData, which depends on whether
            // the partadv type exists.
            items.Add(_advPartListViewItem);


            _imageListViewItem.Tag = new ItemEditMode(EditMode.Image);
            items.Add(_imageListViewItem);
        }

        /// <summary>
        /// Gets the rapid data.
        /// </summary>
        /// <param name="rapidData">The rapid data.</param>
        /// <param name="newDeclaration">Set to <c>true</c> when a new declaration is created.</param>
        protected override void GetRapidData(out RapidData rapidData, out bool newDeclaration)
        {
            rapidData = null;
            newDeclaration = false;
            try
            {
                // With no PartData, or no matching RAPID declaration, rapidData stays null and the
                // new-declaration branch below runs.
                if (_partData != null)
                {
                    try
                    {
                        if (RapidDataExists(_partData.RapidDataInfo))
                        {
                            rapidData = new RapidData(_partData.RapidDataInfo);
                        }
                    }
                    catch (GeneralException err)
                    {
                        // A SystemFailure code is swallowed and treated as "declaration not
                        // found", which leads to a new declaration. Any other code is rethrown and
                        // reaches the outer catch.
                        ReturnCodeRobAPI code = (ReturnCodeRobAPI)err.HResult;
                        if (code != ReturnCodeRobAPI.SystemFailure)
                        {
                            throw;
                        }
                    }
                }
                if (rapidData != null)
                {
                    _partNameListViewItems[TaskName].SubItems[1].Text = _partData.PathProcName;
                    _descriptionListViewItem.SubItems[1].Text = _partData.Description;
                    _taskListViewItem.SubItems[1].Text = _partData.TaskList;

                    if (RapidUtilities.Instance.CrossCheckProc(TaskName, _partData))
                    {
                        _procValidListViewItem.SubItems[1].Text = ResourceManager.GetString("OPTGAP_YES");
                    }
                    else
                    {
                        _procValidListViewItem.SubItems[1].Text = ResourceManager.GetString("OPTGAP_NO");
                    }

                    _validStationListViewItem.SubItems[1].Text = Utilities.StationByte2String(_partData.ValidStation, _partData.RapidDataInfo.TaskName);
                    _plcListViewItem.SubItems[1].Text = _partData.PlcCode.ToString();

                    _partDataRapidSymbolNameListViewItem.SubItems[1].Text = _partData.RapidDataInfo.Name;
                    // An existing declaration's symbol name and module cannot be changed here, so
                    // both rows are disabled.
                    _partDataRapidSymbolNameListViewItem.Enabled = false;

                    string taskName;
                    string moduleName;
                    // Only the module name is used. The task part of the parent URL is discarded.
                    GetTaskAndModuleName(rapidData.ParentUrl, out taskName, out moduleName);
                    _moduleListViewItem.SubItems[1].Text = moduleName;
                    _moduleListViewItem.Enabled = false;

                    _advPartListViewItem.SubItems[1].Text = _partData.AdvancedPart;

                    _imageListViewItem.SubItems[1].Text = _partData.ImageRapidFileName;
                }
                else
                {
                    newDeclaration = true;

                    string defaultModulePath = RapidUtilities.Instance.GetValidDeclaringModule(
                        "RAPID/" + TaskName);
                    // CreateRapidData gives the new declaration a default name. When there is no
                    // PartData, that name becomes the initial path proc name.
                    rapidData = CreateRapidData(defaultModulePath);
                    if (_partData == null)
                    {
                        _partData = new PartData(TaskName);
                        _partData.PathProcName = rapidData.Name;
                        // The station mask comes from the default station number passed to Init.
                        _partData.ValidStation = Utilities.GetStationMask(_defaultStationNo);
                        // Data returns _partData, so Data.ProcName here comes from the
                        // PathProcName set just above. The symbol name is then derived from that
                        // proc name.
                        rapidData.Name = GetRapidDataSymbolName(Data.ProcName);
                    }
                    else
                    {
                        // A rebuild keeps a symbol name the user typed, and regenerates it from
                        // the proc name otherwise.
                        if (_rapidSymbolNameEdited)
                        {
                            rapidData.Name = RapidDataSymbolName;
                        }
                        else
                        {
                            rapidData.Name = GetRapidDataSymbolName(Data.ProcName);
                        }
                    }
                    // This must come before the rows are filled. StationByte2String reads
                    // _partData.RapidDataInfo.TaskName, and TaskList falls back to the
                    // RapidDataInfo task name.
                    Data.RapidDataInfo = rapidData.RapidDataInfo;

                    _partNameListViewItems[TaskName].SubItems[1].Text = Data.PathProcName;
                    _descriptionListViewItem.SubItems[1].Text = Data.Description;
                    _taskListViewItem.SubItems[1].Text = Data.TaskList;
                    // A new declaration is shown as valid without calling CrossCheckProc.
                    _procValidListViewItem.SubItems[1].Text = ResourceManager.GetString("OPTGAP_YES");
                    _validStationListViewItem.SubItems[1].Text = Utilities.StationByte2String(_partData.ValidStation, _partData.RapidDataInfo.TaskName);
                    _plcListViewItem.SubItems[1].Text = _partData.PlcCode.ToString();

                    string taskName;
                    string moduleName;
                    // On the first fill the module row is still empty, so the module comes from
                    // the default declaring module. After that, the user's chosen module is kept.
                    if (String.IsNullOrEmpty(ModuleName))
                    {
                        GetTaskAndModuleName(defaultModulePath, out taskName, out moduleName);
                    }
                    else
                    {
                        moduleName = ModuleName;
                    }
                    _moduleListViewItem.SubItems[1].Text = moduleName;
                    _moduleListViewItem.Enabled = true;

                    _advPartListViewItem.SubItems[1].Text = _partData.AdvancedPart;

                    _partDataRapidSymbolNameListViewItem.SubItems[1].Text = rapidData.Name;
                    _partDataRapidSymbolNameListViewItem.Enabled = true;

                    _imageListViewItem.SubItems[1].Text = _partData.ImageRapidFileName;

                    // Places the new declaration in the chosen module. For example, task "T_ROB1"
                    // and module "MainModule" give ControllerUrl + "/RAPID/T_ROB1/MainModule".
                    rapidData.ParentUrl = DclBase.ControllerUrl + "/RAPID/" + TaskName + "/" + moduleName;
                }

                // When partadv exists, the advanced-part row uses its own editor. Otherwise it is
                // edited as a plain string.
                if (RapidDataTypePartadvIsDefined)
                {
                    _advPartListViewItem.Tag = new ItemEditMode(EditMode.AdvPartMode);
                }
                else
                {
                    _advPartListViewItem.Tag = new ItemEditMode(EditMode.String);
                }
                _partNameListViewItems[TaskName].Tag = new ItemEditMode(EditMode.Proc);
            }
            catch (Exception fail)
            {
                // Any failure while filling is passed to ExceptionHelp.GenerateException with this
                // method's name as context.
                ExceptionHelp.GenerateException(this, "CreateAndFillData", fail);
            }

        }

        /// <summary>
        /// Called by child control when it is about to change its value. Used only for validation, no data should be written at this time.
        /// </summary>
        /// <param name="sender">The control that is about to change.</param>
        /// <param name="ce">Cancel the event if needed.</param>
        /// <param name="text">The new value to be set.</param>
        /// <param name="tag">The associated tag.</param>
        protected override void OnItemUpdating(object sender, System.ComponentModel.CancelEventArgs ce, ref string text, object tag)
        {
            try
            {
                // The base check runs first, so its result can still be overridden below:
                // ce.Cancel is only ever set to true here, never cleared.
                base.OnItemUpdating(sender, ce, ref text, tag);

                bool isValid = true;
                // The sender is matched against every proc row, so edits to other tasks' rows are
                // validated the same way as the current one.
                if (_partNameListViewItems.ContainsValue(sender as ListViewItem))
                {
                    if (IsNewDeclaration)
                    {
                        // Only validate rapid symbol names when a new data is being created, otherwise, it already exists.
                        CheckRapidSymbolNames(text, true, null, ModuleName, TaskList, out isValid);
                    }
                }
                else
                {
                    if (sender == _partDataRapidSymbolNameListViewItem)
                    {
                        // The proc name is the current PathProcName, and the new symbol name text
                        // is checked against it in the chosen module and task list.
                        CheckRapidSymbolNames(_partData.PathProcName, false, text, ModuleName, TaskList, out isValid);
                    }
                }
                // Cancelling stops the value from reaching OnItemUpdated, so invalid text is never
                // written.
                if (!isValid)
                {
                    ce.Cancel = true;
                }
            }
            catch (Exception fail)
            {
                // Unlike the other handlers, this one uses HandleException rather than
                // GenerateException.
                ExceptionHelp.HandleException(this, "OnItemUpdating", fail);
            }
        }

        /// <summary>
        /// Called by the child control when its value is updating. Here you should update the data. There should be no validation at this time.
        /// </summary>
        /// <param name="sender">The control that has changed value.</param>
        /// <param name="e">Event args.</param>
        /// <param name="text">The new value to be set.</param>
        /// <param name="tag">The associated tag.</param>
        protected override void OnItemUpdated(object sender, EventArgs e, string text, object tag)
        {
            try
            {
                base.OnItemUpdated(sender, e, text, tag);
                // Only the current task's proc row writes PathProcName here. Other task rows keep
                // their text until OnWritingDataAndProc copies it.
                if (sender == _partNameListViewItems[TaskName])
                {
                    _partData.PathProcName = text;
                    if (IsNewDeclaration && !_rapidSymbolNameEdited)
                    {
                        // While the user has not named the symbol, it follows the proc name. For
                        // example, a new proc name updates the symbol row again.
                        _partDataRapidSymbolNameListViewItem.SubItems[1].Text = GetRapidDataSymbolName(_partData.ProcName);
                    }
                }
                else if (sender == _descriptionListViewItem)
                {
                    _partData.Description = text;
                }
                else if (sender == _validStationListViewItem)
                {
                    // For the station and PLC rows, the editor supplies the value as the tag, a
                    // byte mask and a uint respectively, rather than as text.
                    _partData.ValidStation = (byte)tag;
                }
                else if (sender == _plcListViewItem)
                {
                    _partData.PlcCode = (uint)tag;
                }
                else if (sender == _advPartListViewItem)
                {
                    _partData.AdvancedPart = text;
                }
                else if (sender == _imageListViewItem)
                {
                    _partData.ImageRapidFileName = text;
                }
                else if (sender == _partDataRapidSymbolNameListViewItem)
                {
                    // The symbol name itself stays in the row and is read through
                    // RapidDataSymbolName. This flag only stops later regeneration in
                    // OnItemUpdated and GetRapidData.
                    _rapidSymbolNameEdited = true;
                }
            }
            catch (Exception fail)
            {
                ExceptionHelp.GenerateException(this, "OnItemUpdated", fail);
            }
        }

        /// <summary>
        /// Called when the save action starts.
        /// </summary>
        /// <returns><c>true</c> if saving is okay; <c>false</c> to cancel the save operation.</returns>
        protected override bool OnSaving()
        {
            // Only dynamic data can have per-task proc paths, so non-dynamic data always passes.
            if (ProductionManagerData.IsDynamicProcName(Data.PathProcName))
            {
                List<string> checkedProcPaths = new List<string>();

                // This iterates every cached proc row, including rows created in earlier rebuilds,
                // and skips rows whose text is not in the ModulePath@ProcName form.
                foreach (ListViewItem procNameItem in _partNameListViewItems.Values)
                {
                    string procModulePath, procName;
                    if (ProductionManagerData.IsDynamicProcName(procNameItem.SubItems[1].Text,
                        out procModulePath, out procName))
                    {
                        // Each dynamic row must name its own non-empty module path. For example,
                        // two rows "M1@p" and "M1@q" share "M1" and cancel the save.
                        if (checkedProcPaths.Contains(procModulePath) || String.IsNullOrEmpty(procModulePath))
                        {
                            // Display message box and return false (cancel).
                            GTPUMessageBox.Show(this.Parent.Parent.Parent.Parent.Parent, null, ResourceManager.GetString("OPTGAP_MSGDYNDATAPATHEQUAL"),
                                ResourceManager.GetString("COMMON_TXT_WARNING"), System.Windows.Forms.MessageBoxIcon.Hand, System.Windows.Forms.MessageBoxButtons.OK);
                            // Returning false cancels the save after the warning is shown.
                            return false;
                        }
                        else
                        {
                            checkedProcPaths.Add(procModulePath);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Invoked on a task when the dialog is preparing to write data and proc names to the controller.
        /// </summary>
        /// <param name="taskName">The task name for which the current call is invoked.</param>
        /// <param name="data">The data instance that corresponds to the task.</param>
        protected override void OnWritingDataAndProc(string taskName, IProductionManagerData data)
        {
            ListViewItem procListViewItem;
            // Tasks without a proc row leave their data's PathProcName unchanged.
            if (_partNameListViewItems.TryGetValue(taskName, out procListViewItem))
            {
                data.PathProcName = procListViewItem.SubItems[1].Text;
            }
        }

        #region Windows Form Designer Generated Code

        /// <summary>
        /// Creates every row with one empty subitem, so all later SubItems[1] accesses are valid.
        /// The part-name dictionary is seeded with the current task's row only, and the other task
        /// rows are added by AddListViewItems.
        /// </summary>
        private void InitializeComponent()
        {
            DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem lvi;

            lvi = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(ResourceManager.GetString("OPTGAP_PARTNAME"));
            lvi.SubItems.Add(String.Empty);
            _partNameListViewItems = new Dictionary<string, DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem>();
            _partNameListViewItems.Add(TaskName, lvi);

            _descriptionListViewItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(ResourceManager.GetString("OPTGAP_DESCRIPTION"));
            _descriptionListViewItem.SubItems.Add(String.Empty);
            _taskListViewItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(ResourceManager.GetString("OPTGAP_RUNSINTASKS"));
            _taskListViewItem.SubItems.Add(String.Empty);
            _procValidListViewItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(ResourceManager.GetString("OPTGAP_PROCVALID"));
            _procValidListViewItem.SubItems.Add(String.Empty);
            _validStationListViewItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(ResourceManager.GetString("OPTGAP_VALIDONSTATIONS"));
            _validStationListViewItem.SubItems.Add(String.Empty);
            _plcListViewItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(ResourceManager.GetString("OPTGAP_PLCCODE"));
            _plcListViewItem.SubItems.Add(String.Empty);
            _partDataRapidSymbolNameListViewItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(ResourceManager.GetString("OPTGAP_PARTDATAINSTANCE"));
            _partDataRapidSymbolNameListViewItem.SubItems.Add(String.Empty);
            _moduleListViewItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(ResourceManager.GetString("OPTGAP_DECLAREDINMODULE"));
            _moduleListViewItem.SubItems.Add(String.Empty);
            _advPartListViewItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(ResourceManager.GetString("OPTGAP_ADVANCEDPART"));
            _advPartListViewItem.SubItems.Add(String.Empty);
            _imageListViewItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(ResourceManager.GetString("OPTGAP_SELIMG"));
            _imageListViewItem.SubItems.Add(String.Empty);
        }

        public EditPartDataDialog()
        {
        }

        /// <summary>
        /// Gets a value indicating whether the Rapid Data Type PARTADV is defined.
        /// </summary>
        /// <value>
        /// <c>true</c> if the Rapid Data Type is defined; otherwise, <c>false</c>.
        /// </value>
        private bool RapidDataTypePartadvIsDefined
        {
            // Returns true whenever the symbol search in the task's #SYS module completes without
            // throwing. The search result is not inspected, and any exception gives false.
            get
            {
                try
                {
                    new RapidDataInfoCollection();
                    string taskPath = string.Empty;
                    using (Controller taskController = new Controller())
                    {
                        // The controller is used only to get its name for the search path, and it
                        // is disposed right away.
                        taskPath = taskController.Name + "/RAPID/" + this.TaskName + "/#SYS";
                    }
                    using (RapidDataBrowser rapidDataBrowser = new RapidDataBrowser())
                    {

                        rapidDataBrowser.GetRapidData(
                              taskPath ,
                              "partadv",
                              true,
                              true,
                              SymbolSearchMethod.StartsWith);

                    }
                    return true;
                }
                catch
                {
                    return false;
                }
            }

        }

        #endregion

        #region Fields

        /// <summary>
        /// The underlying partdata
        /// </summary>
        private PartData _partData;

        /// <summary>
        /// Used only when GetRapidData has to create a new PartData, to build its initial station
        /// mask.
        /// </summary>
        private int _defaultStationNo;

        /// <summary>
        /// Set once the user edits the symbol name row. It is never cleared by the code here.
        /// </summary>
        private bool _rapidSymbolNameEdited;

        #endregion

        /// <summary>
        /// Proc rows keyed by task name. The current task's entry always exists after
        /// InitializeComponent, and the other entries persist across rebuilds.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem> _partNameListViewItems;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem _descriptionListViewItem;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem _taskListViewItem;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem _procValidListViewItem;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem _validStationListViewItem;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem _plcListViewItem;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem _partDataRapidSymbolNameListViewItem;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem _moduleListViewItem;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem _advPartListViewItem;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem _imageListViewItem;
    }
}
