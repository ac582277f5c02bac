// Stand-in: the one in-process virtual robot controller behind every SDK view (Controllers.* and Dcl.*).
// Its state is loaded from the folder named by DRAVEVIO_CONTROLLER; every change prints a "controller:" line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DRAVEVIO.Robotics.StandIn
{
    /// <summary>
    /// The virtual controller: tasks with their modules, data and routines, signals, configuration,
    /// HOME, operating mode, the user's grants and the interpreter message stream.
    /// </summary>
    internal sealed class VirtualController
    {
        /// <summary>The environment variable naming the controller folder.</summary>
        internal const string FolderVariable = "DRAVEVIO_CONTROLLER";

        private static readonly string[] Modes = { "Auto", "ManualReduced", "ManualFull", "Init" };
        private static readonly object _currentLock = new object();
        private static VirtualController _current;

        private string _folder;
        private string _name;
        private string _operatingMode = "Auto";
        private readonly List<VTask> _tasks = new List<VTask>();
        private readonly Dictionary<string, VSignal> _signals = new Dictionary<string, VSignal>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, ConfigFile> _config = new Dictionary<string, ConfigFile>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _grants = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _grantValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _masters = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The controller loaded from DRAVEVIO_CONTROLLER (loaded on first use).</summary>
        internal static VirtualController Current
        {
            get
            {
                lock (_currentLock)
                {
                    if (_current == null)
                    {
                        string folder = Environment.GetEnvironmentVariable(FolderVariable);
                        if (string.IsNullOrEmpty(folder))
                        {
                            throw new GeneralException(FolderVariable + " names no controller folder.", Codes.SystemFailure);
                        }
                        _current = new VirtualController(folder);
                    }
                    return _current;
                }
            }
        }

        /// <summary>Replaces Current by the controller loaded from this folder (tests).</summary>
        internal static VirtualController Load(string folder)
        {
            lock (_currentLock)
            {
                // The same object takes the new state, so every view and listener made before
                // keeps working on it.
                if (_current == null)
                {
                    _current = new VirtualController(folder);
                }
                else
                {
                    _current.Read(folder);
                }
                return _current;
            }
        }

        /// <summary>Prints one trace line: "controller: " + text.</summary>
        internal static void Trace(string format, params object[] args)
        {
            string text = args == null || args.Length == 0
                ? format
                : string.Format(CultureInfo.InvariantCulture, format, args);
            Console.Out.WriteLine("controller: " + text);
        }

        private VirtualController(string folder)
        {
            Read(folder);
        }

        private void Read(string folder)
        {
            _tasks.Clear();
            _signals.Clear();
            _config.Clear();
            _grants.Clear();
            _grantValues.Clear();
            _masters.Clear();
            _operatingMode = "Auto";
            _folder = Path.GetFullPath(folder);
            if (!Directory.Exists(_folder))
            {
                throw new GeneralException("No controller folder " + _folder + ".", Codes.PathNotFound);
            }
            _name = Path.GetFileName(_folder.TrimEnd(Path.DirectorySeparatorChar));

            Dictionary<string, string> execution = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string cfgPath = Path.Combine(_folder, "controller.cfg");
            if (File.Exists(cfgPath))
            {
                ReadControllerCfg(cfgPath, execution);
            }

            string sysparFolder = Path.Combine(_folder, "SYSPAR");
            if (Directory.Exists(sysparFolder))
            {
                foreach (string file in Directory.GetFiles(sysparFolder, "*.cfg"))
                {
                    _config[Path.GetFileNameWithoutExtension(file)] = ConfigFile.Load(file);
                }
            }

            foreach (Dictionary<string, string> instance in Instances("SYS", "CAB_TASKS"))
            {
                string taskName = Attribute(instance, "name");
                if (string.IsNullOrEmpty(taskName))
                {
                    continue;
                }
                string type = Attribute(instance, "type");
                string state;
                execution.TryGetValue(taskName, out state);
                _tasks.Add(new VTask(this, taskName, string.IsNullOrEmpty(type) ? "NORMAL" : type.ToUpperInvariant(),
                    state, FindTaskFolder(taskName)));
            }

            foreach (Dictionary<string, string> instance in Instances("EIO", "EIO_SIGNAL"))
            {
                string signalName = Attribute(instance, "name");
                if (string.IsNullOrEmpty(signalName) || _signals.ContainsKey(signalName))
                {
                    continue;
                }
                long value;
                long.TryParse(Attribute(instance, "default"), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
                _signals.Add(signalName, new VSignal(signalName, (Attribute(instance, "signaltype") ?? "DO").ToUpperInvariant(), value));
            }
        }

        internal string Name { get { return _name; } }
        internal string Folder { get { return _folder; } }
        /// <summary>Absolute local path of the HOME directory (the value of the HOME: environment variable).</summary>
        internal string HomeFolder { get { return Path.Combine(_folder, "HOME"); } }

        /// <summary>"Auto", "ManualReduced", "ManualFull" or "Init" (controller.cfg).</summary>
        internal string OperatingMode
        {
            get
            {
                return _operatingMode;
            }
            set
            {
                string mode = NormalizeMode(value);
                if (mode == _operatingMode)
                {
                    return;
                }
                _operatingMode = mode;
                EventHandler handler = OperatingModeChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }
        internal event EventHandler OperatingModeChanged;

        internal IList<VTask> Tasks { get { return _tasks.ToArray(); } }
        /// <summary>Task by name (case-insensitive), null when none.</summary>
        internal VTask GetTask(string name)
        {
            return _tasks.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>True when any task's execution state is Running.</summary>
        internal bool AnyTaskRunning { get { return _tasks.Any(t => t.ExecutionState == VTask.Running); } }

        /// <summary>Signal by name, null when the controller has none.</summary>
        internal VSignal GetSignal(string name)
        {
            VSignal signal;
            return name != null && _signals.TryGetValue(name, out signal) ? signal : null;
        }

        /// <summary>Value of {domain, type, instance, attribute}; throws when any part is missing.</summary>
        internal string ReadConfig(string domain, string type, string instance, string attribute)
        {
            ConfigFile file;
            if (domain == null || !_config.TryGetValue(domain, out file))
            {
                throw new GeneralException("No configuration domain " + domain + ".", Codes.SystemFailure);
            }
            Dictionary<string, string> attributes = file.Find(type, instance);
            string value;
            if (attributes == null)
            {
                throw new GeneralException(string.Format("No instance {0} of {1}/{2}.", instance, domain, type), Codes.SystemFailure);
            }
            if (attribute == null || !attributes.TryGetValue(attribute, out value))
            {
                throw new GeneralException(string.Format("No attribute {0} in {1}/{2}/{3}.", attribute, domain, type, instance), Codes.SystemFailure);
            }
            return value;
        }

        /// <summary>True when the user holds the grant (controller or application grant name); FullAccess grants all.</summary>
        internal bool HasGrant(string grant)
        {
            return _grants.Contains("FullAccess") || (grant != null && _grants.Contains(grant));
        }
        /// <summary>Value of an application grant ("255" with FullAccess), null when none is given.</summary>
        internal string GrantValue(string grant)
        {
            if (_grants.Contains("FullAccess"))
            {
                return "255";
            }
            string value;
            return grant != null && _grantValues.TryGetValue(grant, out value) ? value : null;
        }

        /// <summary>Mastership of a domain ("Rapid"); throws when already held; traces.</summary>
        internal void RequestMaster(string resource)
        {
            if (!_masters.Add(resource))
            {
                throw new GeneralException("Mastership of " + resource + " is already held.", Codes.MastershipHeld);
            }
            Trace("mastership {0} requested", resource);
        }
        internal void ReleaseMaster(string resource)
        {
            if (_masters.Remove(resource))
            {
                Trace("mastership {0} released", resource);
            }
        }

        /// <summary>
        /// Finds a data declaration from a url below the controller: "RAPID/&lt;task&gt;/&lt;module&gt;/&lt;name&gt;",
        /// "RAPID/&lt;task&gt;/#SYS/&lt;name&gt;" (any global symbol of the task, or a LOCAL one seen from nowhere: no),
        /// "RAPID/&lt;name&gt;" (a PERS shared by the tasks that declare it). A leading "/&lt;Name&gt;/" or "&lt;Name&gt;/" is
        /// ignored. Null when none.
        /// </summary>
        internal VData FindData(string url)
        {
            List<string> segments = (url ?? string.Empty).Split('/').Where(s => s.Length > 0).ToList();
            if (segments.Count > 1 && !IsRapid(segments[0]) && IsRapid(segments[1])
                && string.Equals(segments[0], _name, StringComparison.OrdinalIgnoreCase))
            {
                segments.RemoveAt(0);
            }
            if (segments.Count == 0 || !IsRapid(segments[0]))
            {
                return null;
            }
            if (segments.Count == 2)
            {
                return SharedPers(segments[1]).FirstOrDefault();
            }
            if (segments.Count != 4)
            {
                return null;
            }
            VTask task = GetTask(segments[1]);
            if (task == null)
            {
                return null;
            }
            if (Same(segments[2], "#SYS"))
            {
                return task.AllData.FirstOrDefault(d => !d.IsLocal && Same(d.Name, segments[3]));
            }
            VModule module = task.GetModule(segments[2]);
            return module == null ? null : module.GetData(segments[3]);
        }

        /// <summary>Emits an interpreter (TPWrite) message of a task to every listener.</summary>
        internal void EmitMessage(string task, string text)
        {
            Action<string, string, DateTime> handler = Message;
            if (handler != null)
            {
                handler(task, text, DateTime.Now);
            }
        }
        /// <summary>Raised for each interpreter message (task, text, time).</summary>
        internal event Action<string, string, DateTime> Message;

        /// <summary>The global (non-LOCAL, non-TASK) PERS of this name of each task that declares one, in task order.</summary>
        internal List<VData> SharedPers(string name)
        {
            List<VData> list = new List<VData>();
            foreach (VTask task in _tasks)
            {
                VData data = task.AllData.FirstOrDefault(d => d.IsShared && Same(d.Name, name));
                if (data != null)
                {
                    list.Add(data);
                }
            }
            return list;
        }

        internal static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsRapid(string segment)
        {
            return Same(segment, "RAPID");
        }

        private static string NormalizeMode(string mode)
        {
            string found = Modes.FirstOrDefault(m => Same(m, (mode ?? string.Empty).Trim()));
            if (found == null)
            {
                throw new ArgumentException("Unknown operating mode " + mode + ".");
            }
            return found;
        }

        private static string Attribute(Dictionary<string, string> attributes, string name)
        {
            string value;
            return attributes.TryGetValue(name, out value) ? value : null;
        }

        private IEnumerable<Dictionary<string, string>> Instances(string domain, string type)
        {
            ConfigFile file;
            return _config.TryGetValue(domain, out file) ? file.GetInstances(type) : new Dictionary<string, string>[0];
        }

        private string FindTaskFolder(string taskName)
        {
            string rapidFolder = Path.Combine(_folder, "RAPID");
            if (!Directory.Exists(rapidFolder))
            {
                return null;
            }
            return Directory.GetDirectories(rapidFolder)
                .FirstOrDefault(d => Same(Path.GetFileName(d), taskName));
        }

        private void ReadControllerCfg(string path, Dictionary<string, string> execution)
        {
            foreach (string raw in File.ReadAllLines(path))
            {
                int hash = raw.IndexOf('#');
                string line = (hash >= 0 ? raw.Substring(0, hash) : raw).Trim();
                int eq = line.IndexOf('=');
                if (eq < 0)
                {
                    continue;
                }
                string[] key = line.Substring(0, eq).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                string value = line.Substring(eq + 1).Trim();
                if (key.Length == 0)
                {
                    continue;
                }
                switch (key[0].ToLowerInvariant())
                {
                    case "name":
                        _name = value;
                        break;
                    case "operating_mode":
                        _operatingMode = NormalizeMode(value);
                        break;
                    case "execution":
                        if (key.Length > 1)
                        {
                            execution[key[1]] = value;
                        }
                        break;
                    case "grants":
                        foreach (string grant in value.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            _grants.Add(grant);
                        }
                        break;
                    case "grant_value":
                        if (key.Length > 1)
                        {
                            _grantValues[key[1]] = value;
                        }
                        break;
                }
            }
        }
    }
}
