// Stand-in: internal helpers of the Dcl.Rapid layer (url parsing, lookups, name checks) over the virtual controller.
using System;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.StandIn;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
    /// Parses RAPID urls and looks tasks, modules and data up in the virtual controller.
    /// Urls: [/][&lt;ctrl&gt;/]RAPID/&lt;task&gt;[/&lt;module&gt;|#SYS[/&lt;name&gt;]].
    /// </summary>
    internal static class RapidScope
    {
        internal static VirtualController Controller
        {
            get { return VirtualController.Current; }
        }

        /// <summary>
        /// Splits a url into task, module (may be "#SYS") and symbol name; missing parts are "".
        /// False when the url does not start with RAPID (after an optional controller segment).
        /// </summary>
        internal static bool Parse(string url, out string task, out string module, out string name)
        {
            task = module = name = string.Empty;
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            string[] parts = url.Trim('/').Split('/');
            int i = 0;
            if (parts.Length > 1 && !IsRapid(parts[0]) && IsRapid(parts[1]))
            {
                i = 1;
            }
            if (!IsRapid(parts[i]))
            {
                return false;
            }
            task = parts.Length > i + 1 ? parts[i + 1] : string.Empty;
            module = parts.Length > i + 2 ? parts[i + 2] : string.Empty;
            name = parts.Length > i + 3 ? parts[parts.Length - 1] : string.Empty;
            return true;
        }

        internal static bool IsSys(string module)
        {
            return string.Equals(module, "#SYS", StringComparison.OrdinalIgnoreCase);
        }

        internal static GeneralException Error(int code, string format, params object[] args)
        {
            return new GeneralException(string.Format(format, args), code);
        }

        internal static VTask RequireTask(string taskName)
        {
            VTask task = string.IsNullOrEmpty(taskName) ? null : Controller.GetTask(taskName);
            if (task == null)
            {
                throw Error(Codes.RapidNonExist, "Task '{0}' does not exist", taskName);
            }
            return task;
        }

        internal static VModule FindModule(string taskName, string moduleName)
        {
            VTask task = string.IsNullOrEmpty(taskName) ? null : Controller.GetTask(taskName);
            return task == null || string.IsNullOrEmpty(moduleName) ? null : task.GetModule(moduleName);
        }

        internal static VModule RequireModule(string taskName, string moduleName)
        {
            VModule module = FindModule(taskName, moduleName);
            if (module == null)
            {
                throw Error(Codes.RapidNonExist, "Module '{0}' does not exist in task '{1}'", moduleName, taskName);
            }
            return module;
        }

        internal static VData FindData(string taskName, string moduleName, string name)
        {
            VModule module = FindModule(taskName, moduleName);
            return module == null || string.IsNullOrEmpty(name) ? null : module.GetData(name);
        }

        /// <summary>"RAPID/&lt;task&gt;/&lt;module&gt;" (no controller prefix).</summary>
        internal static string ModuleUrl(string taskName, string moduleName)
        {
            return "RAPID/" + taskName + "/" + moduleName;
        }

        /// <summary>
        /// True when name is not taken in the scope of module moduleName of the task: no data of that
        /// module, no global data of another module, no module of that name. Routines do not count, so
        /// an existing procedure name may be chosen. The declaration "self" (if any) does not count.
        /// </summary>
        internal static bool IsFreeName(VTask task, string moduleName, string name, VData self)
        {
            foreach (VModule module in task.Modules)
            {
                if (Same(module.Name, name))
                {
                    return false;
                }
                bool sameModule = Same(module.Name, moduleName);
                foreach (VData data in module.Data)
                {
                    bool isSelf = self != null && sameModule && Same(self.Name, data.Name) && Same(self.Module.Name, module.Name);
                    if (!isSelf && Same(data.Name, name) && (sameModule || !data.IsLocal))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// True when a routine of the task that can see the data names it (whole word, any case,
        /// outside string literals and comments).
        /// </summary>
        internal static bool IsInUse(VData data)
        {
            Regex word = new Regex(@"(?<![A-Za-z0-9_])" + Regex.Escape(data.Name) + @"(?![A-Za-z0-9_])", RegexOptions.IgnoreCase);
            Regex noise = new Regex("\"[^\"\\n]*\"|![^\\n]*");
            foreach (VModule module in data.Module.Task.Modules)
            {
                if (data.IsLocal && module != data.Module)
                {
                    continue;
                }
                foreach (VRoutine routine in module.Routines)
                {
                    string text = noise.Replace(module.GetRows(routine.StartRow, routine.EndRow), " ");
                    if (word.IsMatch(text))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        internal static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsRapid(string segment)
        {
            return string.Equals(segment, "RAPID", StringComparison.OrdinalIgnoreCase);
        }
    }
}
