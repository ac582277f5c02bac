// Stand-in for the SDK's RAPID data browser (finds data declarations and reads their values).
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.StandIn;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
    /// Finds RAPID data declarations and reads their current values.
    /// </summary>
    public class RapidDataBrowser : IDisposable
    {
        public RapidDataBrowser()
        {
        }

        /// <summary>
        /// The global data of that name, searched over all tasks (first task first). Throws
        /// GeneralException (RapidNonExist) when no task declares it.
        /// </summary>
        public RapidDataInfo GetRapidData(string name)
        {
            foreach (VTask task in RapidScope.Controller.Tasks)
            {
                foreach (VData data in task.AllData)
                {
                    if (!data.IsLocal && RapidScope.Same(data.Name, name))
                    {
                        return RapidDataInfo.FromData(data, SymbolType.DataDeclaration);
                    }
                }
            }
            throw RapidScope.Error(Codes.RapidNonExist, "RAPID data '{0}' does not exist", name);
        }

        /// <summary>
        /// The data of dataType under searchUrl: "[&lt;ctrl&gt;/]RAPID/&lt;task&gt;/#SYS" (all modules of
        /// the task) or a module url (that module only). The two flags are not used. Methods:
        /// Direct = global data of exactly that type; TaskModule and InModuleDeclaration = every
        /// module-level declaration of that type, LOCAL ones included; StartsWith = global data whose
        /// type starts with dataType; Locally = every declaration of that type, a PERS reported as
        /// PersRef. Type names compare ignoring case. Throws GeneralException (SearchNotFound) when
        /// nothing is found.
        /// </summary>
        public RapidDataInfoCollection GetRapidData(string searchUrl, string dataType, bool p3, bool p4, SymbolSearchMethod method)
        {
            RapidDataInfoCollection result = new RapidDataInfoCollection();
            string taskName, moduleName, name;
            VTask task = null;
            if (RapidScope.Parse(searchUrl, out taskName, out moduleName, out name) && taskName.Length > 0)
            {
                task = RapidScope.Controller.GetTask(taskName);
            }
            if (task != null)
            {
                IEnumerable<VData> candidates = task.AllData;
                if (moduleName.Length > 0 && !RapidScope.IsSys(moduleName))
                {
                    VModule module = task.GetModule(moduleName);
                    candidates = module != null ? module.Data : new VData[0];
                }
                foreach (VData data in candidates)
                {
                    if (Matches(data, dataType ?? string.Empty, method))
                    {
                        bool persRef = method == SymbolSearchMethod.Locally && data.Storage == "PERS";
                        result.Add(RapidDataInfo.FromData(data, persRef ? SymbolType.PersRef : SymbolType.DataDeclaration));
                    }
                }
            }
            if (result.Count == 0)
            {
                throw RapidScope.Error(Codes.SearchNotFound, "No data of type '{0}' found under '{1}'", dataType, searchUrl);
            }
            return result;
        }

        /// <summary>
        /// Current value as RAPID text; throws GeneralException (RapidNonExist) when the data is gone.
        /// </summary>
        public string ReadCurrentValue(RapidDataInfo info)
        {
            VData data = info == null ? null : info.Find();
            if (data == null)
            {
                throw RapidScope.Error(Codes.RapidNonExist, "RAPID data '{0}' does not exist", info == null ? null : info.Url);
            }
            return data.Value;
        }

        public void Dispose()
        {
        }

        private static bool Matches(VData data, string dataType, SymbolSearchMethod method)
        {
            switch (method)
            {
                case SymbolSearchMethod.Direct:
                    return !data.IsLocal && RapidScope.Same(data.DataType, dataType);
                case SymbolSearchMethod.StartsWith:
                    return !data.IsLocal && data.DataType.StartsWith(dataType, StringComparison.OrdinalIgnoreCase);
                default:
                    return RapidScope.Same(data.DataType, dataType);
            }
        }
    }
}
