// Stand-in: a RAPID task of the virtual controller (its modules, type and execution state).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DRAVEVIO.Robotics.StandIn
{
    /// <summary>A RAPID task: its modules, type and execution state.</summary>
    internal sealed class VTask
    {
        internal const string Running = "Running";
        internal const string Stopped = "Stopped";

        private readonly VirtualController _controller;
        private readonly string _name;
        private readonly string _type;
        private string _executionState;
        private readonly List<VModule> _modules = new List<VModule>();

        internal VTask(VirtualController controller, string name, string type, string executionState, string folder)
        {
            _controller = controller;
            _name = name;
            _type = type;
            _executionState = NormalizeState(executionState);
            if (folder == null)
            {
                return;
            }
            IEnumerable<string> files = Directory.GetFiles(folder)
                .Where(f => f.EndsWith(".mod", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".sys", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => Path.GetFileName(f), StringComparer.OrdinalIgnoreCase);
            foreach (string file in files)
            {
                _modules.Add(new VModule(this, Path.GetFileName(file), File.ReadAllText(file)));
            }
        }

        internal VirtualController Controller { get { return _controller; } }
        internal string Name { get { return _name; } }
        /// <summary>"NORMAL", "STATIC" or "SEMISTATIC" (SYS.cfg).</summary>
        internal string Type { get { return _type; } }
        /// <summary>"Running" or "Stopped"; setting raises ExecutionStateChanged.</summary>
        internal string ExecutionState
        {
            get
            {
                return _executionState;
            }
            set
            {
                string state = NormalizeState(value);
                if (state == _executionState)
                {
                    return;
                }
                _executionState = state;
                EventHandler handler = ExecutionStateChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }
        internal event EventHandler ExecutionStateChanged;

        internal IList<VModule> Modules { get { return _modules.ToArray(); } }
        /// <summary>Module by name (case-insensitive), null when none.</summary>
        internal VModule GetModule(string name)
        {
            return _modules.FirstOrDefault(m => VirtualController.Same(m.Name, name));
        }
        /// <summary>Creates and loads an empty program module "MODULE name ... ENDMODULE"; traces.</summary>
        internal VModule NewModule(string name, string fileName, bool systemModule)
        {
            if (GetModule(name) != null || HasGlobalSymbol(name))
            {
                throw new GeneralException("The name " + name + " is already used in task " + _name + ".", Codes.NameTaken);
            }
            string text = "MODULE " + name + (systemModule ? "(SYSMODULE)" : string.Empty) + "\nENDMODULE";
            VModule module = new VModule(this, string.IsNullOrEmpty(fileName) ? name + ".mod" : fileName, text);
            _modules.Add(module);
            VirtualController.Trace("module created {0}", module.Url);
            return module;
        }

        /// <summary>Data declarations of every module of the task.</summary>
        internal IEnumerable<VData> AllData { get { return _modules.SelectMany(m => m.Data).ToList(); } }
        /// <summary>Routine by name over all modules (global ones, and local ones of that module when given).</summary>
        internal VRoutine FindRoutine(string name)
        {
            return _modules.SelectMany(m => m.Routines).FirstOrDefault(r => !r.IsLocal && VirtualController.Same(r.Name, name));
        }

        /// <summary>Moves the program pointer to main; throws while the task runs; traces.</summary>
        internal void ResetProgramPointer()
        {
            if (_executionState == Running)
            {
                throw new GeneralException("Task " + _name + " is running.", Codes.ProgramRunning);
            }
            VirtualController.Trace("program pointer reset {0}", _name);
        }

        /// <summary>True when a module of the task has a non-LOCAL data or routine of this name.</summary>
        internal bool HasGlobalSymbol(string name)
        {
            return _modules.Any(m => m.Data.Any(d => !d.IsLocal && VirtualController.Same(d.Name, name))
                || m.Routines.Any(r => !r.IsLocal && VirtualController.Same(r.Name, name)));
        }

        private static string NormalizeState(string state)
        {
            return VirtualController.Same((state ?? string.Empty).Trim(), Running) ? Running : Stopped;
        }
    }
}
