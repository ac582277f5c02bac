// Stand-in for the SDK's Dcl RAPID domain (Rapid, SearchPropertiesLimited, RobSymbolDynamic).
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.StandIn;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
    /// Symbol search properties.
    /// </summary>
    public struct SearchPropertiesLimited
    {
        public SymbolSearchMethod Method;
        public int Line;
        public int Column;
        public int StackFrame;
        public bool Recursive;
        public bool OnlyUsed;
        public bool AliasEqualToBase;
        public bool EqualInReferenceContext;
        public bool ReadOnly;
        public bool ReadWrite;
        public bool LoopVariable;
        public bool Builtin;
        public bool Installed;
        public bool LocalVisibility;
        public bool GlobalVisibility;
        public SymbolSearchOutput Output;
        public SymbolType Types;
    }

    /// <summary>
    /// A symbol found by a search or looked up by url: its kind and url.
    /// </summary>
    public class RobSymbolDynamic
    {
        private readonly SymbolType _type;
        private readonly string _url;

        internal RobSymbolDynamic(SymbolType type, string url)
        {
            _type = type;
            _url = url;
        }

        public SymbolType Type
        {
            get { return _type; }
        }

        /// <summary>Symbol url: ControllerUrl + "/RAPID/&lt;task&gt;/&lt;module&gt;[/&lt;name&gt;]".</summary>
        public string Url
        {
            get { return _url; }
        }
    }

    /// <summary>
    /// The RAPID domain of the local controller.
    /// </summary>
    public class Rapid : IDisposable
    {
        private const int MaxIdentifierLength = 32;

        private static readonly HashSet<string> _reservedWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ALIAS", "AND", "BACKWARD", "CASE", "CONNECT", "CONST", "DEFAULT", "DIV", "DO", "ELSE", "ELSEIF",
            "ENDFOR", "ENDFUNC", "ENDIF", "ENDMODULE", "ENDPROC", "ENDRECORD", "ENDTEST", "ENDTRAP", "ENDWHILE",
            "ERROR", "EXIT", "FALSE", "FOR", "FROM", "FUNC", "GOTO", "IF", "INOUT", "LOCAL", "MOD", "MODULE",
            "NOSTEPIN", "NOT", "NOVIEW", "OR", "PERS", "PROC", "RAISE", "READONLY", "RECORD", "RETRY", "RETURN",
            "STEP", "SYSMODULE", "TASK", "TEST", "THEN", "TO", "TRAP", "TRUE", "TRYNEXT", "UNDO", "VAR",
            "VIEWONLY", "WHILE", "WITH", "XOR"
        };

        public Rapid()
        {
        }

        /// <summary>
        /// True for a RAPID reserved word (any case).
        /// </summary>
        public static bool IsReservedWord(string name)
        {
            return name != null && _reservedWords.Contains(name);
        }

        /// <summary>
        /// RAPID identifier syntax: a letter, then letters, digits or '_', at most 32 characters.
        /// </summary>
        public static ValidIdentifierResult IsValidIdentifier(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return ValidIdentifierResult.EmptyString;
            }
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                bool letter = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
                bool other = (c >= '0' && c <= '9') || c == '_';
                if (!letter && (i == 0 || !other))
                {
                    return ValidIdentifierResult.InvalidCharacter;
                }
            }
            return name.Length > MaxIdentifierLength ? ValidIdentifierResult.TooManyCharacters : ValidIdentifierResult.Valid;
        }

        /// <summary>
        /// Properties of the module or data symbol at url ("[&lt;ctrl&gt;/]RAPID/&lt;task&gt;/&lt;module&gt;[/&lt;name&gt;]");
        /// throws GeneralException (RapidNonExist) when there is none.
        /// </summary>
        public RobSymbolDynamic GetRobSymbolDynamic(string url)
        {
            string taskName, moduleName, name;
            if (RapidScope.Parse(url, out taskName, out moduleName, out name) && !RapidScope.IsSys(moduleName))
            {
                VModule module = RapidScope.FindModule(taskName, moduleName);
                if (module != null && name.Length == 0)
                {
                    return new RobSymbolDynamic(SymbolType.RapidModule, ModuleInfo.UrlOf(module));
                }
                if (module != null && module.GetData(name) != null)
                {
                    return new RobSymbolDynamic(SymbolType.DataDeclaration, ModuleInfo.UrlOf(module) + "/" + module.GetData(name).Name);
                }
            }
            throw RapidScope.Error(Codes.RapidNonExist, "RAPID symbol '{0}' does not exist", url);
        }

        /// <summary>
        /// Symbols of the task at url ("[&lt;ctrl&gt;/]RAPID/&lt;task&gt;") that match props: with Types
        /// RapidModule, the task's modules in load order; other types find nothing. The two string
        /// filters are not used. Throws GeneralException (RapidNonExist) when the task does not exist.
        /// </summary>
        public RobSymbolDynamic[] SearchSymbolsAndGetProperties(SearchPropertiesLimited props, string typeFilter, string nameFilter, string url)
        {
            string taskName, moduleName, name;
            RapidScope.Parse(url, out taskName, out moduleName, out name);
            VTask task = RapidScope.RequireTask(taskName);
            List<RobSymbolDynamic> result = new List<RobSymbolDynamic>();
            if (props.Types == SymbolType.RapidModule)
            {
                foreach (VModule module in task.Modules)
                {
                    result.Add(new RobSymbolDynamic(SymbolType.RapidModule, ModuleInfo.UrlOf(module)));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// All tasks of the controller.
        /// </summary>
        public TaskInfo[] Tasks
        {
            get
            {
                List<TaskInfo> tasks = new List<TaskInfo>();
                foreach (VTask task in RapidScope.Controller.Tasks)
                {
                    tasks.Add(new TaskInfo(task.Name));
                }
                return tasks.ToArray();
            }
        }

        /// <summary>
        /// Running while any task runs, else Stopped.
        /// </summary>
        public ExecutionStatus Execution
        {
            get { return RapidScope.Controller.AnyTaskRunning ? ExecutionStatus.Running : ExecutionStatus.Stopped; }
        }

        public void Dispose()
        {
        }
    }
}
