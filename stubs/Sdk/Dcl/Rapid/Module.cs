// Stand-in for the SDK's Dcl RAPID module and routine objects (ModuleInfo, Module, RoutineInfo, Routine, TextPos).
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.StandIn;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
    /// Identifies a module of a task by name; its kind and attributes are read from the controller
    /// when asked (GeneralException RapidNonExist when the module is not loaded).
    /// </summary>
    public class ModuleInfo
    {
        private readonly string _name;
        private readonly TaskInfo _taskInfo;

        /// <summary>
        /// From the properties of a module symbol.
        /// </summary>
        public ModuleInfo(RobSymbolDynamic symbol)
            : this(ParseUrl(symbol == null ? null : symbol.Url))
        {
        }

        /// <summary>
        /// The module of that name in the task.
        /// </summary>
        public ModuleInfo(string name, TaskInfo taskInfo)
        {
            _name = name;
            _taskInfo = taskInfo;
        }

        private ModuleInfo(ModuleInfo other)
            : this(other._name, other._taskInfo)
        {
        }

        /// <summary>
        /// From a module url "[/&lt;ctrl&gt;/]RAPID/&lt;task&gt;/&lt;module&gt;".
        /// </summary>
        public static ModuleInfo CreateFromUrl(string url)
        {
            return ParseUrl(url);
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>Module url: ControllerUrl + "/RAPID/&lt;task&gt;/&lt;module&gt;".</summary>
        public string Url
        {
            get { return DclBase.ControllerUrl + "/" + RapidScope.ModuleUrl(_taskInfo.Name, _name); }
        }

        /// <summary>SystemModule for a SYSMODULE, else ProgramModule (= Normal = Program).</summary>
        public ModuleType Type
        {
            get { return Open().IsSystem ? ModuleType.SystemModule : ModuleType.ProgramModule; }
        }

        public TaskInfo TaskInfo
        {
            get { return _taskInfo; }
        }

        public bool IsReadOnly
        {
            get { return Open().IsReadOnly; }
        }

        public bool IsViewOnly
        {
            get { return Open().IsViewOnly; }
        }

        public bool IsEncoded
        {
            get { return Open().IsEncoded; }
        }

        public bool IsNoStepIn
        {
            get { return Open().IsNoStepIn; }
        }

        public bool IsNoView
        {
            get { return Open().IsNoView; }
        }

        internal static string UrlOf(VModule module)
        {
            return DclBase.ControllerUrl + "/" + RapidScope.ModuleUrl(module.Task.Name, module.Name);
        }

        /// <summary>The module in the controller; throws GeneralException (RapidNonExist) when not loaded.</summary>
        internal VModule Open()
        {
            return RapidScope.RequireModule(_taskInfo == null ? null : _taskInfo.Name, _name);
        }

        private static ModuleInfo ParseUrl(string url)
        {
            string taskName, moduleName, name;
            if (!RapidScope.Parse(url, out taskName, out moduleName, out name) || moduleName.Length == 0 || RapidScope.IsSys(moduleName))
            {
                throw RapidScope.Error(Codes.RapidNonExist, "'{0}' is not a module url", url);
            }
            return new ModuleInfo(moduleName, new TaskInfo(taskName));
        }
    }

    /// <summary>
    /// An open module: its routines and text (rows and columns 1-based).
    /// </summary>
    public class Module : IDisposable
    {
        private readonly ModuleInfo _info;

        /// <summary>
        /// Opens the module; throws GeneralException (RapidNonExist) when it is not loaded.
        /// </summary>
        public Module(ModuleInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            info.Open();
            _info = info;
        }

        internal ModuleInfo Info
        {
            get { return _info; }
        }

        /// <summary>
        /// The routines of the module, in text order.
        /// </summary>
        public RoutineInfo[] Routines
        {
            get
            {
                List<RoutineInfo> routines = new List<RoutineInfo>();
                foreach (VRoutine routine in _info.Open().Routines)
                {
                    routines.Add(new RoutineInfo(routine.Name, _info));
                }
                return routines.ToArray();
            }
        }

        /// <summary>
        /// Text range of the declaration of the data at url (its last segment names the data in this
        /// module): start = its whole rows, end = its last row. Throws GeneralException (RapidNonExist).
        /// </summary>
        public void GetSymbolDeclaration(string url, out TextPos start, out TextPos end)
        {
            string name = url == null ? string.Empty : url.Substring(url.LastIndexOf('/') + 1);
            VData data = _info.Open().GetData(name);
            if (data == null)
            {
                throw RapidScope.Error(Codes.RapidNonExist, "RAPID data '{0}' is not declared in module '{1}'", url, _info.Name);
            }
            start = new TextPos(_info, data.StartRow, 1, data.EndRow, -1);
            end = new TextPos(_info, data.EndRow, 1, data.EndRow, -1);
        }

        /// <summary>
        /// Text of rows startRow..endRow, joined with "\n".
        /// </summary>
        public string GetText(int startRow, int endRow)
        {
            return _info.Open().GetRows(startRow, endRow);
        }

        /// <summary>
        /// Text of a range (end column -1 = end of the row).
        /// </summary>
        public string GetText(TextPos range)
        {
            return _info.Open().GetText(range.StartRow, range.StartColumn, range.EndRow, range.EndColumn);
        }

        /// <summary>
        /// FullRows replaces the rows of the range by text ("" deletes them); Insert inserts text as
        /// rows before the range's start row. Columns are not used.
        /// </summary>
        public void SetText(TextPos range, string text, ReplaceMode mode)
        {
            if (mode == ReplaceMode.Insert)
            {
                _info.Open().SetText(range.StartRow, range.StartRow, text ?? string.Empty, true);
            }
            else
            {
                _info.Open().SetText(range.StartRow, range.EndRow, text ?? string.Empty, false);
            }
        }

        /// <summary>
        /// As SetText(range, text, mode); the stand-in never asks, so the query mode changes nothing.
        /// </summary>
        public void SetText(TextPos range, string text, ReplaceMode mode, QueryMode query)
        {
            SetText(range, text, mode);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Identifies a routine of a module by name.
    /// </summary>
    public class RoutineInfo
    {
        private readonly string _name;
        private readonly ModuleInfo _moduleInfo;

        public RoutineInfo(string name, ModuleInfo moduleInfo)
        {
            _name = name;
            _moduleInfo = moduleInfo;
        }

        public string Name
        {
            get { return _name; }
        }

        public ModuleInfo ModuleInfo
        {
            get { return _moduleInfo; }
        }
    }

    /// <summary>
    /// An open routine of a module.
    /// </summary>
    public class Routine : IDisposable
    {
        private readonly RoutineInfo _info;
        private readonly ModuleInfo _moduleInfo;

        /// <summary>
        /// Opens the routine in the module; throws GeneralException (RapidNonExist) when it has none of that name.
        /// </summary>
        public Routine(RoutineInfo info, Module module)
        {
            if (info == null || module == null)
            {
                throw new ArgumentNullException(info == null ? "info" : "module");
            }
            _info = info;
            _moduleInfo = module.Info;
            Open();
        }

        /// <summary>
        /// The rows of the routine (PROC .. ENDPROC) in its module.
        /// </summary>
        public TextPos TextPos
        {
            get
            {
                VRoutine routine = Open();
                return new TextPos(_moduleInfo, routine.StartRow, 1, routine.EndRow, -1);
            }
        }

        public void Dispose()
        {
        }

        private VRoutine Open()
        {
            VRoutine routine = _moduleInfo.Open().GetRoutine(_info.Name);
            if (routine == null)
            {
                throw RapidScope.Error(Codes.RapidNonExist, "Routine '{0}' does not exist in module '{1}'", _info.Name, _moduleInfo.Name);
            }
            return routine;
        }
    }

    /// <summary>
    /// A text range in a module: rows and columns 1-based, end column -1 = end of the row.
    /// </summary>
    public class TextPos
    {
        private readonly ModuleInfo _moduleInfo;
        private readonly int _startRow;
        private readonly int _endRow;

        public TextPos(int startRow, int startColumn, int endRow, int endColumn)
            : this(null, startRow, startColumn, endRow, endColumn)
        {
        }

        /// <summary>
        /// A range bound to a module.
        /// </summary>
        public TextPos(ModuleInfo moduleInfo, int startRow, int startColumn, int endRow, int endColumn)
        {
            _moduleInfo = moduleInfo;
            _startRow = startRow;
            _endRow = endRow;
            StartColumn = startColumn;
            EndColumn = endColumn;
        }

        public int StartRow
        {
            get { return _startRow; }
        }

        public int StartColumn { internal get; set; }

        public int EndRow
        {
            get { return _endRow; }
        }

        public int EndColumn { internal get; set; }

        /// <summary>Module the range belongs to (null when unbound).</summary>
        public ModuleInfo ModuleInfo
        {
            get { return _moduleInfo; }
        }
    }
}
