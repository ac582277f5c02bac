using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Processes.Gap
{
    /// <summary>
    /// Base class for production manager data, handling proc names and task lists.
    /// </summary>
    public abstract class ProductionManagerData
    {
        /// <summary>
        /// Gets or sets the name of the proc.
        /// </summary>
        public string PathProcName
        {
            get
            {
                return _pathProcName;
            }
            set
            {
                _pathProcName = value;
            }
        }

        /// <summary>
        /// Gets the proc title. 
        /// </summary>
        /// <remarks>
        /// E.g: 'ModulePath@MODULE:ProcName' => '@ProcName'.
        /// </remarks>
        public string ProcTitle
        {
            // Examples: "M@Mod:p1" gives "@p1", "Mod:p1" gives "p1", and "p1" gives "p1".
            get
            {
                string modulePath;
                string procTitle;
                bool isDynamic = IsDynamicProcName(PathProcName, out modulePath, out procTitle);

                string dynamicModule;
                IsLocalProcName(procTitle, out dynamicModule, out procTitle);

                if(isDynamic)
                {
                    procTitle = "@" + procTitle;
                }
                return procTitle;
            }
        }

        /// <summary>
        /// Gets the name of the proc.
        /// </summary>
        /// <value>The name of the proc.</value>
        public string ProcName
        {
            get
            {
                string modulePath;
                string procName;
                // Only the dynamic module path is stripped. "M@Mod:p1" gives "Mod:p1", and
                // "Mod:p1" is returned unchanged.
                if(IsDynamicProcName(PathProcName, out modulePath, out procName))
                {
                    return procName;
                }
                else
                {
                    return PathProcName;
                }
            }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        /// <summary>
        /// Gets the task list in a string concated form.
        /// </summary>
        /// <remarks>
        /// The task list should be on the form "Task1:Task2:TaskN"
        /// </remarks>
        public string TaskList
        {
            get
            {
                // An empty list means the data lives only in its declaring task. That task is
                // used, or the creating task when there is no RapidDataInfo or it has no task name.
                if (_taskList == string.Empty)
                {
                    if (_rapidDataInfo != null && _rapidDataInfo.TaskName != string.Empty)
                    {
                        return _rapidDataInfo.TaskName;
                    }
                    else
                    {
                        return _taskName;
                    }
                }
                return _taskList;
            }
        }

        /// <summary>
        /// Gets the task list as an array of strings.
        /// </summary>
        public string[] TaskListItems
        {
            get
            {
                // Empty and invalid task names are dropped. If none remain, the result is the
                // declaring task, falling back to the creating task, so it always has at least one
                // element.
                string[] taskItems = SplitTaskList(_taskList);
                if (taskItems.Length == 0)
                {
                    if (_rapidDataInfo != null)
                    {
                        taskItems = new string[] { _rapidDataInfo.TaskName };
                    }
                    else
                    {
                        taskItems = new string[] { string.Empty };
                    }
                    if (taskItems[0] == string.Empty)
                    {
                        taskItems[0] = _taskName;
                    }
                }
                return taskItems;
            }
            set
            {
                // Invalid task names are silently skipped. For example, {"T1", "bad", "T2"}
                // becomes "T1:T2" when only T1 and T2 are valid tasks.
                StringBuilder taskString = new StringBuilder();
                RapidUtilities ru = RapidUtilities.Instance;
                foreach (string taskName in value)
                {
                    if (ru.IsValidGapTask(taskName))
                    {
                        taskString.Append(taskName);
                        taskString.Append(':');
                    }
                }
                if (taskString.Length > 0)
                {
                    // Drops the trailing ':' left by the loop; an empty result stays empty.
                    taskString.Remove(taskString.Length - 1, 1);
                }
                string checkTaskString = taskString.ToString();
                // A list holding only the declaring task is stored as empty, and the getters then
                // fall back to that task. RapidDataInfo must be set before this setter is used.
                if (checkTaskString == _rapidDataInfo.TaskName)
                {
                    _taskList = "";
                }
                else
                {
                    _taskList = checkTaskString;
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the image rapid file.
        /// </summary>
        public string ImageRapidFileName
        {
            get
            {
                return _imageRapidFileName;
            }
            set
            {
                _imageRapidFileName = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the rapid data info.
        /// </summary>
        public RapidDataInfo RapidDataInfo
        {
            get
            {
                return _rapidDataInfo;
            }
            set
            {
                _rapidDataInfo = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ProductionManagerData"/> is dynamic.
        /// </summary>
        /// <value><c>true</c> if dynamic; otherwise, <c>false</c>.</value>
        public bool IsDynamic
        {
            get
            {
                return IsDynamicProcName(_pathProcName);
            }
        }


        #region Fields
        private string _pathProcName = string.Empty;
        private string _description = string.Empty;
        private string _imageRapidFileName = string.Empty;
        private RapidDataInfo _rapidDataInfo;
        /// <summary>
        /// The list over the other tasks that share data with the current task.
        /// </summary>
        protected string _taskList = string.Empty;

        /// <summary>
        /// Specifies the current task where this instance is created.
        /// </summary>
        protected string _taskName = string.Empty;
        #endregion Fields


        /// <summary>
        /// Initializes a new instance of the <see cref="ProductionManagerData"/> class.
        /// </summary>
        /// <param name="taskName">The name of the task (usually the current task) where 
        /// this instance was created from.</param>
        public ProductionManagerData(string taskName)
        {
            // Creation fails with ArgumentException for any name that is not a valid task.
            if (!RapidUtilities.Instance.IsValidGapTask(taskName))
            {
                throw new ArgumentException("The task with the specified name does not exist in the system", "taskName");
            }
            _taskName = taskName;
        }

        /// <summary>
        /// Creates a dynamic proc name value based on the provided module path and procname.
        /// </summary>
        /// <param name="rapidModulePath">The module path.</param>
        /// <param name="procName">Name of the proc.</param>
        /// <returns>The created dynamic proc name value.</returns>
        public static string CreateDynamicProcName(string rapidModulePath, string procName)
        {
            // For example, "ModPath" and "proc1" give "ModPath@proc1". IsDynamicProcName splits
            // this back only if neither part contains '@'.
            return rapidModulePath + '@' + procName;
        }

        /// <summary>
        /// Determines whether the provided proc name value is a dynamic proc name.
        /// </summary>
        /// <param name="procNameValue">The value of the proc name.</param>
        /// <param name="rapidModulePath">If successful value will be set to the rapid module path; otherwise
        /// <c>String.Empty</c>.</param>
        /// <param name="procName">If successful value will be set to the proc name; otherwise
        /// the procNameValue parameter value.</param>
        /// <returns>
        /// <c>true</c> if the string is a proper formatted dynamic proc name (ModulePath@ProcName);
        /// otherwise <c>false</c>.
        /// </returns>
        public static bool IsDynamicProcName(string procNameValue, out string rapidModulePath, out string procName)
        {
            // Exactly one '@' counts as dynamic, so "a@b@c" does not. "@p" counts, with an empty
            // module path, and "m@" counts, with an empty proc name. A null value throws.
            string[] parts = procNameValue.Split(new char[] { '@' });
            if (parts.Length == 2)
            {
                rapidModulePath = parts[0];
                procName = parts[1];
                return true;
            }
            else
            {
                rapidModulePath = String.Empty;
                procName = procNameValue;
                return false;
            }
        }

        /// <summary>
        /// Determines whether the provided proc name value is a dynamic proc name.
        /// </summary>
        /// <param name="procNameValue">The value of the proc name.</param>
        /// <returns>
        ///     <c>true</c> if the string is a proper formatted dynamic proc name (ModulePath@ProcName);
        /// otherwise <c>false</c>.
        /// </returns>
        public static bool IsDynamicProcName(string procNameValue)
        {
            string dummyModuleName;
            string dummyProcName;
            return IsDynamicProcName(procNameValue, out dummyModuleName, out dummyProcName);
        }

        /// <summary>
        /// Determines whether the provided proc name value is in the local format.
        /// </summary>
        /// <remarks>
        /// <para>
        /// <paramref name="procNameValue"/> could both be a proc name formatted in
        /// the format: <c>ModulePath@ProcName</c> or <c>ModuleName:ProcName</c>.
        /// A dynamic module path is stripped before the local format is examined.
        /// </para>
        /// </remarks>
        /// <param name="procNameValue">The value of the proc name.</param>
        /// <param name="moduleName">If successful value will be set to the <c>ModuleName</c> of a local
        /// procname; otherwise <c>String.Empty</c>.</param>
        /// <param name="procName">If successful value will be set to the proc name; otherwise
        /// the procNameValue parameter value without a dynamic module path.</param>
        /// <returns>
        /// <c>true</c> if the string is a proper formatted local proc name (ModuleName:ProcName);
        /// otherwise <c>false</c>.
        /// </returns>
        public static bool IsLocalProcName(string procNameValue, out string moduleName, out string procName)
        {
            string dummyRapidModulePath;
            // The parameter is overwritten with the part after '@', so a dynamic prefix never
            // reaches the ':' split. For example, "M@Mod:p" gives "Mod" and "p".
            IsDynamicProcName(procNameValue, out dummyRapidModulePath, out procNameValue);
            string[] parts = procNameValue.Split(new char[] { ':' });
            if (parts.Length == 2)
            {
                moduleName = parts[0];
                procName = parts[1];
                return true;
            }
            else
            {
                moduleName = String.Empty;
                procName = procNameValue;
                return false;
            }
        }

        private static string[] SplitTaskList(string taskList)
        {
            // Removing spaces in string and deleting empty strings (in array).
            System.Collections.Generic.List<string> taskListItems = new System.Collections.Generic.List<string>(taskList.Replace(" ", String.Empty).Split(new char[] { ':' }));
            RapidUtilities ru = RapidUtilities.Instance;
            for (int i = 0; i < taskListItems.Count; i++)
            {
                if (taskListItems[i] == String.Empty || !ru.IsValidGapTask(taskListItems[i]))
                {
                    taskListItems.RemoveAt(i);
                    // Stepping back after RemoveAt keeps the element that moved into slot i from
                    // being skipped.
                    i--;
                }
            }
            return taskListItems.ToArray();

        }

        /// <summary>
        /// Fills data object with a string array of information.
        /// </summary>
        /// <param name="values">The array to fill.</param>
        public abstract void FillFromString(string[] values);
    }
}
