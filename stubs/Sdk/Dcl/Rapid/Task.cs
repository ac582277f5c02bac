// Stand-in for the SDK's Dcl RAPID task objects (TaskInfo, Task).
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.StandIn;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
    /// Identifies a task by name.
    /// </summary>
    public class TaskInfo
    {
        private readonly string _name;

        public TaskInfo(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }
    }

    /// <summary>
    /// An open RAPID task: its modules, type and execution state.
    /// </summary>
    public class Task : IDisposable
    {
        /// <summary>
        /// Arguments of ExecutionStateChange.
        /// </summary>
        public class ExecutionStateArgs : EventArgs
        {
            internal ExecutionStateArgs()
            {
            }
        }

        public delegate void ExecutionStateChangeHandler(object sender, ExecutionStateArgs args);

        /// <summary>
        /// Raised (on the thread that changed it) when the task starts or stops.
        /// </summary>
        public event ExecutionStateChangeHandler ExecutionStateChange;

        private readonly TaskInfo _info;
        private VTask _task;

        /// <summary>
        /// Opens the task; throws GeneralException (RapidNonExist) when there is no such task.
        /// </summary>
        public Task(TaskInfo info)
        {
            _task = RapidScope.RequireTask(info == null ? null : info.Name);
            _info = new TaskInfo(_task.Name);
            _task.ExecutionStateChanged += OnExecutionStateChanged;
        }

        public string Name
        {
            get { return _info.Name; }
        }

        /// <summary>
        /// Task type from the configuration (NORMAL, STATIC, SEMISTATIC).
        /// </summary>
        public TaskType Type
        {
            get
            {
                string type = Open().Type;
                if (RapidScope.Same(type, "STATIC"))
                {
                    return TaskType.Static;
                }
                return RapidScope.Same(type, "SEMISTATIC") ? TaskType.SemiStatic : TaskType.Normal;
            }
        }

        public TaskInfo Info
        {
            get { return _info; }
        }

        /// <summary>
        /// The modules loaded in the task.
        /// </summary>
        public ModuleInfo[] Modules
        {
            get
            {
                List<ModuleInfo> modules = new List<ModuleInfo>();
                foreach (VModule module in Open().Modules)
                {
                    modules.Add(new ModuleInfo(module.Name, _info));
                }
                return modules.ToArray();
            }
        }

        /// <summary>
        /// True when a module of that name is loaded in this task.
        /// </summary>
        public bool ModuleExist(ModuleInfo moduleInfo)
        {
            return moduleInfo != null && Open().GetModule(moduleInfo.Name) != null;
        }

        /// <summary>
        /// Creates and loads an empty program module stored in fileName (attributes are not used).
        /// </summary>
        public void NewModule(string name, string fileName, ModuleAttributeType attributes)
        {
            Open().NewModule(name, fileName, false);
        }

        public ExecutionState ExecutionState
        {
            get { return RapidScope.Same(Open().ExecutionState, "Running") ? ExecutionState.Running : ExecutionState.Stopped; }
        }

        public void Dispose()
        {
            if (_task != null)
            {
                _task.ExecutionStateChanged -= OnExecutionStateChanged;
                _task = null;
            }
        }

        private VTask Open()
        {
            if (_task == null)
            {
                throw new ObjectDisposedException("Task");
            }
            return _task;
        }

        private void OnExecutionStateChanged(object sender, EventArgs e)
        {
            ExecutionStateChangeHandler handler = ExecutionStateChange;
            if (handler != null)
            {
                handler(this, new ExecutionStateArgs());
            }
        }
    }
}
