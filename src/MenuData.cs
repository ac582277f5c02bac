/*
 * Represents one "menudata" item. FillFromString reads an 11-field string array into the
 * description, icon, procedure name, station mask, task list, position mask, after-error flag,
 * type, user level, block flag and PLC code, and ToString writes the same fields back in that
 * order. AddTaskLink collects task links and subscribes once to their StateChanged event. Each
 * state change reruns IsEnabled on the link whose TaskName matches this item's task, stores the
 * result in Enabled and raises EnableChanged. ReturnResult hands the procedure name, type, task
 * list and block flag to every link. Dispose detaches the state-change handler.
 */
using System;
using System.Text;
using System.Drawing;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Controllers.Synchronization;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Processes.ProductionManager;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Taf;
using Action = DRAVEVIO.Robotics.Controllers.RapidDomain.Action;

namespace DRAVEVIO.Robotics.Processes.Gap
{
    public class MenuData : ProductionManagerData, IProductionManagerData, IDisposable
    {
        public const String RapidDataType = "menudata";

        private TpsResourceManager _tpsRM = null;
        private Image _icon = null;
        /// <summary>
        /// 255 sets every bit of the mask. If FillFromString fails to parse this field, it uses 0
        /// instead.
        /// </summary>
        private byte _validStation = 255;
        private byte _validPosition = 255;
        private byte _minUserLevel = 0;
        private bool _blockOtherTasks = false;
        private bool _allowAfterError = true;
        private uint _plcCode = 0;
        private int _type = (int)MenuDataType.Setup;
        private TaskLinks _taskLinks = null;
        private bool _enabled = false;
        private string _setupFlagDataName = string.Empty;
        /// <summary>
        /// Guards against attaching taskLinks_StateChanged more than once when several links are
        /// added.
        /// </summary>
        private bool _subscribingToTaskStateChange = false;
        private bool _setupItemCompleted = false;
        private EnableChangeHandler onEnableChange;

        public string SetupFlagDataName
        {
            get { return _setupFlagDataName; }
            set { _setupFlagDataName = value; }
        }

        public bool SetupItemCompleted
        {
            get { return _setupItemCompleted; }
            set { _setupItemCompleted = value; }
        }

        public event EnableChangeHandler EnableChanged
        {
            add { onEnableChange += value; }
            remove { onEnableChange -= value; }
        }

        public byte ValidStation
        {
            get { return _validStation; }
            set { _validStation = value; }
        }

        public uint PlcCode
        {
            get { return _plcCode; }
            set { _plcCode = value; }
        }

        public byte ValidPosition
        {
            get { return _validPosition; }
            set { _validPosition = value; }
        }

        public bool AllowAfterError
        {
            get { return _allowAfterError; }
            set { _allowAfterError = value; }
        }

        public int Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public byte MinUserLevel
        {
            get { return _minUserLevel; }
            set { _minUserLevel = value; }
        }

        public bool BlockOtherTasks
        {
            get { return _blockOtherTasks; }
            set { _blockOtherTasks = value; }
        }

        public Image Icon
        {
            get { return _icon; }
        }

        public bool Enabled
        {
            get { return _enabled; }
        }

        #region Private Methods

        /// <summary>
        /// The item is enabled only when all of these hold: no global block, the task is running
        /// and ready, after-error is allowed if the task is in after-error, the station check
        /// passes, the user-level check passes, and one position rule matches.
        /// </summary>
        private bool IsEnabled(TaskState taskState)
        {
            #region the update strategy of the menu data item

            /*
             * if !(the task is running and ready for prod.) return false
             * if the menu data is an after error item but the after error item in the valid table is set to false
             * return false
             * if the station mask does not match the station mask within the valid table
             * return false
             * if the minimum user level of the menu data item is lower than the users
             * return false
             * if it is an "always in" menu data item then return true
             * if it is an "in robot service position only" item then return true
             * if it is an "in robot safe position only" item then return true
             */

            #endregion

            if (taskState.BlockAllTasks)
            {
                return false; // blocking all tasks on the controller
            }

            if (taskState.Running && taskState.Ready)
            {
                // This is the same test as !AfterError || AllowAfterError.
                if (!taskState.AfterError || (taskState.AfterError && AllowAfterError))
                {
                    // The station test requires every bit of taskState.Station to be present in
                    // ValidStation. For example, ValidStation 5 with Station 4 passes (5 & 4 = 4),
                    // while Station 2 fails (5 & 2 = 0). The level test passes when MinUserLevel
                    // is at least the task's UserLevel, e.g. 3 against 2.
                    if ((ValidStation & taskState.Station) == taskState.Station && MinUserLevel >= taskState.UserLevel)
                    {
                        // If the ShowAlways bits are present, the robot's position is not checked.
                        // Otherwise the safe or service bit must match a position the task
                        // currently reports.
                        if ((ValidPosition & (byte)ValidPositions.ShowAlways) == (byte)ValidPositions.ShowAlways ||
                            (taskState.AtSafe && (ValidPosition & (byte)ValidPositions.ShowAtSafe) == (byte)ValidPositions.ShowAtSafe) ||
                            (taskState.AtService && (ValidPosition & (byte)ValidPositions.ShowAtService) == (byte)ValidPositions.ShowAtService))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        #endregion

        #region Constructors

        public MenuData(string taskName) : base(taskName)
        {
            _taskLinks = new TaskLinks();
        }

        public MenuData(string taskName, string[] values) : base(taskName)
        {
            _taskLinks = new TaskLinks();
            // values[0], [2] and [4] are read outside any try block, so the array needs at least
            // five entries. Missing later entries fall back to the defaults set in FillFromString.
            FillFromString(values);
        }

        #endregion

        #region Event Handlers

        private void taskLinks_StateChanged(TaskLink sender)
        {
            FilterItems(sender);
        }

        #endregion

        #region Public Methods

        public void AddTaskLink(TaskLink taskLink)
        {
            _taskLinks.Add(taskLink);
            if (!_subscribingToTaskStateChange)
            {
                _taskLinks.StateChanged += new StateChangeHandler(taskLinks_StateChanged);
                _subscribingToTaskStateChange = true;
            }
            // Recomputing right away makes Enabled reflect the state of the link just added.
            FilterItems();
        }

        /// <summary>
        /// Every link is scanned. If several links carry this item's task name, the last one
        /// decides. If none match, Enabled becomes false. EnableChanged is raised even when the
        /// value did not change.
        /// </summary>
        private void FilterItems()
        {
            bool enabled = false;

            foreach (TaskLink taskLink in _taskLinks)
            {
                if (taskLink.TaskName == _taskName)
                {
                    enabled = IsEnabled(taskLink.State);
                }
            }

            _enabled = enabled;

            if (onEnableChange != null)
                onEnableChange(this);
        }

        public void ReturnResult()
        {
            foreach (TaskLink taskLink in _taskLinks)
            {
                // Every link is called, not only the one that matches this item's task.
                taskLink.ReturnResult(PathProcName, (MenuDataType)Type, TaskList, _blockOtherTasks);
            }
        }

        /// <summary>
        /// Text fields are wrapped in double quotes, while numbers and booleans ("True"/"False")
        /// are not. Description is written in its resolved form, so a "#text:" key read by
        /// FillFromString comes back as its looked-up text.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new StringBuilder();

            sb.Append("[");

            sb.Append("\"" + Description + "\"");

            sb.Append(",");

            sb.Append("\"" + ImageRapidFileName + "\"");

            sb.Append(",");

            sb.Append("\"" + PathProcName + "\"");

            sb.Append(",");

            sb.Append(_validStation.ToString());

            sb.Append(",");

            sb.Append("\"" + _taskList + "\"");

            sb.Append(",");

            sb.Append(_validPosition.ToString());

            sb.Append(",");

            sb.Append(_allowAfterError.ToString());

            sb.Append(",");

            sb.Append(_type.ToString());

            sb.Append(",");

            sb.Append(_minUserLevel.ToString());

            sb.Append(",");

            sb.Append(_blockOtherTasks.ToString());

            sb.Append(",");

            sb.Append(_plcCode.ToString());

            sb.Append("]");

            return sb.ToString();
        }

        /// <summary>
        /// Unlike the parameterless overload, this version looks only at the link that changed. It
        /// still raises EnableChanged when that link belongs to another task.
        /// </summary>
        public void FilterItems(TaskLink sender)
        {
            // A change of another task of the task list keeps the current value.
            bool enabled = _enabled;

            if (sender.TaskName == _taskName)
            {
                enabled = IsEnabled(sender.State);
            }

            _enabled = enabled;

            if (onEnableChange != null)
                onEnableChange(this);
        }

        public override void FillFromString(string[] values)
        {
            // A new resource manager is created on every call, and it is used for the "#text:"
            // lookup below.
            _tpsRM = new TpsResourceManager("DRAVEVIO.Robotics.Processes.Gap.Resources.strings", TafAssembly.Load("ProdMgrTexts.dll"));


            #region "#text:" handling

            //
            //Description
            //Can be of the form
            // "#text:OPTGAP_ABOUT" 
            // This means that we extract the string "OPTGAP_ABOUT" and send it as parameter (item Name) to GetString().
            // This string is the name key in the resource file e.g.
            //
            //OPTGAP_ABOUT=Info...
            //
            string itemName = values[0];

            if (itemName.StartsWith("#text:"))
            {
                // Replace removes every occurrence of the marker, not only the prefix. For
                // example, "#text:OPTGAP_ABOUT" becomes the key "OPTGAP_ABOUT".
                itemName = itemName.Replace("#text:", "");
                Description = _tpsRM.GetString(itemName);
            }
            else
            {
                Description = values[0];
            }

            #endregion

            try
            {
                ImageRapidFileName = values[1];

                // When the file name is empty, _icon keeps its earlier value. A missing entry or a
                // failed image load sets it to null.
                if (!String.IsNullOrEmpty(ImageRapidFileName))
                {
                    _icon = FileUtilities.Instance.GetImage(
                    FileUtilities.Instance.ConvertRapidFilePathToControllerFilePath(ImageRapidFileName));
                }
            }
            catch
            {
                _icon = null;
            }

            PathProcName = values[2];

            try
            {
                // Text that is missing, non-numeric or above 255 gives 0. With a mask of 0,
                // IsEnabled passes the station test only when the task's Station is also 0.
                _validStation = Byte.Parse(values[3]);
            }
            catch
            {
                _validStation = 0;
            }

            _taskList = values[4];

            try
            {
                _validPosition = Byte.Parse(values[5]);
            }
            catch
            {
                _validPosition = 0;
            }

            try
            {
                // Boolean.Parse ignores case, so "TRUE" and "false" both parse. A failure here
                // gives false, which is the opposite of the field's initial true.
                _allowAfterError = Boolean.Parse(values[6]);
            }
            catch
            {
                _allowAfterError = false;
            }

            try
            {
                _type = Convert.ToInt32(values[7]);
            }
            catch
            {
                _type = (int)MenuDataType.Setup;
            }

            try
            {
                // A failed parse gives 255, the highest byte value, so the user-level test in
                // IsEnabled passes for any level up to 255.
                _minUserLevel = Byte.Parse(values[8]);
            }
            catch
            {
                _minUserLevel = 255;
            }

            try
            {
                _blockOtherTasks = Boolean.Parse(values[9]);
            }
            catch
            {
                _blockOtherTasks = false;
            }

            try
            {
                //if it is larger than max value for UInt32 we need to catch the overflow exception!
                _plcCode = UInt32.Parse(values[10]);
            }
            catch (OverflowException)
            {
                // Negative or oversized integers reach this branch. For example, "-3" becomes 0
                // and "5000000000" becomes UInt32.MaxValue. An exception thrown by Double.Parse
                // here is not caught by the catch below.
                double dblPlcCode = Double.Parse(values[10]);

                if (dblPlcCode < 0.0)
                {
                    _plcCode = 0;
                }
                else if (dblPlcCode > UInt32.MaxValue)
                {
                    _plcCode = UInt32.MaxValue;
                }
            }
            catch
            {
                // Non-numeric or missing text gives 0.
                _plcCode = 0;
            }
        }

        /// <summary>
        /// The tests run in order, so the first match wins. For example, 255 gives SHOWALWAYS, 7
        /// gives SHOWATSAFEANDSERVICE (7 &amp; 3 = 3), 2 gives SHOWATSERVICE, and 4 or 0 gives an
        /// empty string. Because position is a byte, the first test is true only for 255.
        /// </summary>
        public static string GetValidPositionResourceName(byte position)
        {
            if ((position & 255) == 255)
            {
                return "OPTGAP_SHOWALWAYS";
            }
            else if ((position & 3) == 3)
            {
                return "OPTGAP_SHOWATSAFEANDSERVICE";
            }
            else if ((position & 1) == 1)
            {
                return "OPTGAP_SHOWATSAFE";
            }
            else if ((position & 2) == 2)
            {
                return "OPTGAP_SHOWATSERVICE";
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if (_taskLinks != null)
            {
                // Removal with a new delegate instance works because delegates are compared by
                // target and method. After Dispose, AddTaskLink, FilterItems() and ReturnResult
                // must not be called, since they use _taskLinks.
                _taskLinks.StateChanged -= new StateChangeHandler(taskLinks_StateChanged);
                _taskLinks = null;
            }
        }

        #endregion
    }
}
