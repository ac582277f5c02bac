// Stand-in for the SDK's RAPID data symbol information (RapidDataInfo, RapidDataInfoCollection).
using System.Collections.Generic;
using DRAVEVIO.Robotics.StandIn;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
    /// Symbol information of a RAPID data declaration, identified by task, module and name; every
    /// other property is read from the controller when asked. It may name a declaration that does
    /// not exist yet (a new RapidData): then DataType is the type it will have and the flags are false.
    /// </summary>
    public class RapidDataInfo
    {
        private readonly string _taskName;
        private readonly string _moduleName;
        private readonly string _name;
        private readonly string _dataType;
        private readonly SymbolType _symbolType;

        internal RapidDataInfo(string taskName, string moduleName, string name, string dataType, SymbolType symbolType)
        {
            _taskName = taskName ?? string.Empty;
            _moduleName = moduleName ?? string.Empty;
            _name = name ?? string.Empty;
            _dataType = dataType ?? string.Empty;
            _symbolType = symbolType;
        }

        internal static RapidDataInfo FromData(VData data, SymbolType symbolType)
        {
            return new RapidDataInfo(data.Module.Task.Name, data.Module.Name, data.Name, data.DataType, symbolType);
        }

        /// <summary>
        /// From a url as the controller resolves it: "RAPID/&lt;task&gt;/&lt;module&gt;/&lt;name&gt;",
        /// "RAPID/&lt;task&gt;/#SYS/&lt;name&gt;" or "RAPID/&lt;name&gt;" (a shared PERS), with or without a
        /// leading ControllerUrl. Throws GeneralException (RapidNonExist) when there is no such data.
        /// </summary>
        public static RapidDataInfo CreateFromUrl(string url)
        {
            VData data = string.IsNullOrEmpty(url) ? null : RapidScope.Controller.FindData(url);
            if (data == null)
            {
                throw RapidScope.Error(Codes.RapidNonExist, "RAPID data '{0}' does not exist", url);
            }
            return FromData(data, SymbolType.DataDeclaration);
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>Declaring task.</summary>
        public string TaskName
        {
            get { return _taskName; }
        }

        /// <summary>Declaring module.</summary>
        public string ModuleName
        {
            get { return _moduleName; }
        }

        /// <summary>"RAPID/&lt;task&gt;/&lt;module&gt;", without the ControllerUrl prefix.</summary>
        public string ModuleUrl
        {
            get { return RapidScope.ModuleUrl(_taskName, _moduleName); }
        }

        /// <summary>"RAPID/&lt;task&gt;/&lt;module&gt;/&lt;name&gt;", without the ControllerUrl prefix.</summary>
        public string Url
        {
            get { return ModuleUrl + "/" + _name; }
        }

        /// <summary>RAPID type name, e.g. "partdata".</summary>
        public string DataType
        {
            get
            {
                VData data = Find();
                return data != null ? data.DataType : _dataType;
            }
        }

        public bool IsArray
        {
            get
            {
                VData data = Find();
                return data != null && data.IsArray;
            }
        }

        public bool IsLocal
        {
            get
            {
                VData data = Find();
                return data != null && data.IsLocal;
            }
        }

        /// <summary>
        /// Installed data that the user cannot edit or delete: the declaring module is a system
        /// module (SYSMODULE) that is also NOVIEW, READONLY or VIEWONLY.
        /// </summary>
        public bool IsBuiltIn
        {
            get
            {
                VModule module = RapidScope.FindModule(_taskName, _moduleName);
                return module != null && module.IsSystem && (module.IsNoView || module.IsReadOnly || module.IsViewOnly);
            }
        }

        /// <summary>
        /// Kind of symbol: DataDeclaration, except PersRef for a PERS found by a Locally search.
        /// </summary>
        public SymbolType SymbolType
        {
            get { return _symbolType; }
        }

        internal VData Find()
        {
            return RapidScope.FindData(_taskName, _moduleName, _name);
        }
    }

    /// <summary>
    /// A list of RapidDataInfo.
    /// </summary>
    public class RapidDataInfoCollection : List<RapidDataInfo>
    {
    }
}
