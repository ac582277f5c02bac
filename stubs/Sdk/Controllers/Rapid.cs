// Stand-in: the SDK's RAPID domain (tasks, modules, routines, symbol search, data by path, execution
// status), as views on the virtual controller's tasks and modules.
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.StandIn;

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    /// <summary>Overall RAPID execution status.</summary>
    public enum ExecutionStatus
    {
        Running,
        Stopped
    }

    /// <summary>Type of a RAPID task (SYS.cfg CAB_TASKS -Type).</summary>
    public enum TaskType
    {
        Normal,
        Static,
        SemiStatic
    }

    /// <summary>Block = symbols inside the block; Scope = symbols visible from the block.</summary>
    public enum SymbolSearchMethod
    {
        Block,
        Scope
    }

    /// <summary>Kinds of symbols a search returns (flags).</summary>
    [Flags]
    public enum SymbolTypes
    {
        Constant = 1,
        Variable = 2,
        Persistent = 4,
        Procedure = 8
    }

    /// <summary>Placeholder of the SDK type (only the target of an unused alias).</summary>
    public class Action
    {
        internal Action()
        {
        }
    }

    /// <summary>The RAPID domain of a Controller.</summary>
    public class Rapid : IDisposable
    {
        private readonly VirtualController _controller;

        internal Rapid(VirtualController controller)
        {
            _controller = controller;
        }

        /// <summary>Running when any task runs, else Stopped.</summary>
        public ExecutionStatus ExecutionStatus
        {
            get { return _controller.AnyTaskRunning ? ExecutionStatus.Running : ExecutionStatus.Stopped; }
        }

        public Task[] GetTasks()
        {
            return _controller.Tasks.Select(t => new Task(t)).ToArray();
        }

        /// <summary>The task of this name; throws GeneralException (RapidNonExist) when none.</summary>
        public Task GetTask(string name)
        {
            VTask task = _controller.GetTask(name);
            if (task == null)
            {
                throw new GeneralException("No task " + name + ".", Codes.RapidNonExist);
            }
            return new Task(task);
        }

        /// <summary>
        /// Data by path below RAPID: {"&lt;name&gt;"} (shared PERS), {"&lt;task&gt;/#SYS", "&lt;name&gt;"},
        /// {"&lt;task&gt;", "&lt;module&gt;", "&lt;name&gt;"}; throws GeneralException (RapidNonExist) when none.
        /// </summary>
        public RapidData GetRapidData(params string[] path)
        {
            string url = "RAPID/" + string.Join("/", path ?? new string[0]);
            VData data = _controller.FindData(url);
            if (data == null)
            {
                throw new GeneralException("No RAPID data " + url + ".", Codes.RapidNonExist);
            }
            return new RapidData(data);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A RAPID task.</summary>
    public class Task : IDisposable
    {
        private readonly VTask _task;

        internal Task(VTask task)
        {
            _task = task;
        }

        public string Name { get { return _task.Name; } }

        public TaskType TaskType
        {
            get
            {
                switch (_task.Type)
                {
                    case "STATIC":
                        return TaskType.Static;
                    case "SEMISTATIC":
                        return TaskType.SemiStatic;
                    default:
                        return TaskType.Normal;
                }
            }
        }

        /// <summary>The module of this name, null when none.</summary>
        public Module GetModule(string name)
        {
            VModule module = _task.GetModule(name);
            return module == null ? null : new Module(module);
        }

        /// <summary>Symbols of the task matching the search (Block: every module's symbols; Scope: the global ones).</summary>
        public RapidSymbol[] SearchRapidSymbol(RapidSymbolSearchProperties properties, string dataType, string name)
        {
            return SymbolSearch.Run(_task, null, properties, dataType, name);
        }

        /// <summary>Moves the program pointer to main; throws GeneralException while the task runs.</summary>
        public void ResetProgramPointer()
        {
            _task.ResetProgramPointer();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A RAPID module of a task.</summary>
    public class Module : IDisposable
    {
        private readonly VModule _module;

        internal Module(VModule module)
        {
            _module = module;
        }

        /// <summary>The routine of this name, null when none.</summary>
        public Routine GetRoutine(string name)
        {
            return _module.GetRoutine(name) == null ? null : new Routine();
        }

        /// <summary>Symbols matching the search (Block: this module's symbols; Scope: those visible from it).</summary>
        public RapidSymbol[] SearchRapidSymbol(RapidSymbolSearchProperties properties, string dataType, string name)
        {
            return SymbolSearch.Run(_module.Task, _module, properties, dataType, name);
        }

        /// <summary>Appends an empty PROC (LOCAL when local) to the module.</summary>
        public void CreateRoutine(string name, bool local)
        {
            _module.CreateRoutine(name, local);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A RAPID routine (only its existence is used).</summary>
    public class Routine : IDisposable
    {
        internal Routine()
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A symbol found by a search.</summary>
    public class RapidSymbol : IDisposable
    {
        internal RapidSymbol(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }

        public void Dispose()
        {
        }
    }

    /// <summary>Settings of a symbol search.</summary>
    public struct RapidSymbolSearchProperties
    {
        /// <summary>Every symbol kind, global and local, block search.</summary>
        public static RapidSymbolSearchProperties CreateDefault()
        {
            RapidSymbolSearchProperties properties = new RapidSymbolSearchProperties();
            properties.GlobalRapidSymbol = true;
            properties.LocalRapidSymbol = true;
            properties.IsInUse = false;
            properties.Recursive = true;
            properties.SearchMethod = SymbolSearchMethod.Block;
            properties.SymbolType = SymbolTypes.Constant | SymbolTypes.Variable | SymbolTypes.Persistent | SymbolTypes.Procedure;
            return properties;
        }

        /// <summary>Include non-LOCAL symbols.</summary>
        public bool GlobalRapidSymbol { internal get; set; }
        /// <summary>Only symbols in use (not evaluated by the stand-in: every symbol counts).</summary>
        public bool IsInUse { internal get; set; }
        /// <summary>Include LOCAL symbols.</summary>
        public bool LocalRapidSymbol { internal get; set; }
        /// <summary>Search sub-blocks (the stand-in's blocks have none below modules).</summary>
        public bool Recursive { internal get; set; }
        public SymbolSearchMethod SearchMethod { internal get; set; }
        public SymbolTypes SymbolType { internal get; set; }
    }

    /// <summary>The symbol search over a task (fromModule null) or from a module.</summary>
    internal static class SymbolSearch
    {
        internal static RapidSymbol[] Run(VTask task, VModule fromModule, RapidSymbolSearchProperties properties,
            string dataType, string name)
        {
            List<RapidSymbol> found = new List<RapidSymbol>();
            foreach (VModule module in task.Modules)
            {
                foreach (VData data in module.Data)
                {
                    if (Matches(fromModule, module, data.IsLocal, data.Name, properties, name)
                        && (properties.SymbolType & DataKind(data.Storage)) != 0
                        && (string.IsNullOrEmpty(dataType) || VirtualController.Same(dataType, data.DataType)))
                    {
                        found.Add(new RapidSymbol(data.Name));
                    }
                }
                foreach (VRoutine routine in module.Routines)
                {
                    if (Matches(fromModule, module, routine.IsLocal, routine.Name, properties, name)
                        && (properties.SymbolType & SymbolTypes.Procedure) != 0
                        && routine.Kind == "PROC")
                    {
                        found.Add(new RapidSymbol(routine.Name));
                    }
                }
            }
            return found.ToArray();
        }

        private static SymbolTypes DataKind(string storage)
        {
            switch (storage)
            {
                case "CONST":
                    return SymbolTypes.Constant;
                case "VAR":
                    return SymbolTypes.Variable;
                default:
                    return SymbolTypes.Persistent;
            }
        }

        private static bool Matches(VModule fromModule, VModule owner, bool isLocal, string symbolName,
            RapidSymbolSearchProperties properties, string name)
        {
            if (!string.IsNullOrEmpty(name) && !VirtualController.Same(name, symbolName))
            {
                return false;
            }
            if (isLocal ? !properties.LocalRapidSymbol : !properties.GlobalRapidSymbol)
            {
                return false;
            }
            bool block = properties.SearchMethod == SymbolSearchMethod.Block;
            if (fromModule == null)
            {
                return block || !isLocal;
            }
            return owner == fromModule || (!block && !isLocal);
        }
    }
}
