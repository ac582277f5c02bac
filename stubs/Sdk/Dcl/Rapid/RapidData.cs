// Stand-in for the SDK's Dcl RAPID data objects (RapidData, RapidArrayData) and literal helpers (RapidDataConverter).
using System;
using System.Collections;
using DRAVEVIO.Robotics.StandIn;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
    /// A RAPID data declaration, named by ParentUrl (the declaring module) and Name. It is either
    /// bound to an existing declaration or prepares a new one, which Write with Content declares.
    /// Values are always read from and written to the controller.
    /// </summary>
    public class RapidData : DclBase
    {
        /// <summary>
        /// How Write/Read interpret the text; the stand-in always takes RAPID literal text. Content
        /// also declares the data when it does not exist yet.
        /// </summary>
        public enum ValueType
        {
            Undefined,
            Value,
            Content
        }

        private string _parentUrl;
        private string _name;
        private string _dataType;
        private bool _local;
        private bool _shared;
        private SymbolType _symbolType = SymbolType.Data;

        /// <summary>
        /// Binds to the declaration the info names (which need not exist yet).
        /// </summary>
        public RapidData(RapidDataInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            _parentUrl = ControllerUrl + "/" + info.ModuleUrl;
            _name = info.Name;
            _dataType = info.DataType;
        }

        /// <summary>
        /// Prepares a new declaration of dataType in the module at parentUrl; Name is a free name
        /// proposed from the type: the type name followed by the lowest number from 1 that is free.
        /// </summary>
        public RapidData(string dataType, string parentUrl)
        {
            _dataType = dataType ?? string.Empty;
            _parentUrl = parentUrl ?? string.Empty;
            _name = ProposeName();
        }

        /// <summary>
        /// True when the declaration exists in its module.
        /// </summary>
        public bool IsDeclared
        {
            get { return Find() != null; }
        }

        /// <summary>
        /// LOCAL declaration (used when a new declaration is written).
        /// </summary>
        public bool Local
        {
            internal get { return _local; }
            set { _local = value; }
        }

        /// <summary>
        /// Shared flag; has no effect in the stand-in (a PERS of the same name is shared by the tasks
        /// that declare it).
        /// </summary>
        public bool Shared
        {
            internal get { return _shared; }
            set { _shared = value; }
        }

        /// <summary>
        /// Storage kind for a new declaration. Pers and Data (generic data, which callers set before
        /// every write) both declare a PERS; an existing declaration keeps its storage.
        /// </summary>
        public SymbolType SymbolType
        {
            internal get { return _symbolType; }
            set { _symbolType = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Declaring module url: ControllerUrl + "/RAPID/&lt;task&gt;/&lt;module&gt;".
        /// </summary>
        public string ParentUrl
        {
            get { return _parentUrl; }
            set { _parentUrl = value; }
        }

        /// <summary>
        /// Symbol info of this data (also for a declaration not written yet).
        /// </summary>
        public RapidDataInfo RapidDataInfo
        {
            get
            {
                string taskName, moduleName;
                ParseParent(out taskName, out moduleName);
                VData data = Find();
                return data != null
                    ? RapidDataInfo.FromData(data, SymbolType.DataDeclaration)
                    : new RapidDataInfo(taskName, moduleName, _name, _dataType, SymbolType.DataDeclaration);
            }
        }

        /// <summary>
        /// True when name is a valid identifier that is free in the scope of ParentUrl (see
        /// RapidScope.IsFreeName; this declaration itself does not count). Throws GeneralException
        /// (ReservedWord) for a reserved word and (RapidNonExist) when the task does not exist.
        /// </summary>
        public bool CheckValidName(string name)
        {
            if (Rapid.IsReservedWord(name))
            {
                throw RapidScope.Error(Codes.ReservedWord, "'{0}' is a reserved word", name);
            }
            if (Rapid.IsValidIdentifier(name) != ValidIdentifierResult.Valid)
            {
                return false;
            }
            string taskName, moduleName;
            ParseParent(out taskName, out moduleName);
            VTask task = RapidScope.RequireTask(taskName);
            return RapidScope.IsFreeName(task, moduleName, name, Find());
        }

        /// <summary>
        /// Writes the value (RAPID literal text). When the declaration does not exist, Content
        /// declares it (PERS) in the module of ParentUrl; other value types throw GeneralException
        /// (RapidNonExist).
        /// </summary>
        public void Write(string value, ValueType valueType)
        {
            VData data = Find();
            if (data != null)
            {
                data.Write(value);
                return;
            }
            if (valueType != ValueType.Content)
            {
                throw NotDeclared();
            }
            string taskName, moduleName;
            ParseParent(out taskName, out moduleName);
            VModule module = RapidScope.RequireModule(taskName, moduleName);
            if (Rapid.IsReservedWord(_name))
            {
                throw RapidScope.Error(Codes.ReservedWord, "'{0}' is a reserved word", _name);
            }
            if (Rapid.IsValidIdentifier(_name) != ValidIdentifierResult.Valid)
            {
                throw RapidScope.Error(Codes.SystemFailure, "'{0}' is not a valid RAPID identifier", _name);
            }
            module.Declare("PERS", _dataType, _name, value, _local);
        }

        /// <summary>
        /// Removes the declaration. Without force, data that a routine of its task names throws
        /// GeneralException (DataInUse); missing data throws (RapidNonExist).
        /// </summary>
        public void Delete(bool force)
        {
            VData data = Find();
            if (data == null)
            {
                throw NotDeclared();
            }
            if (!force && RapidScope.IsInUse(data))
            {
                throw RapidScope.Error(Codes.DataInUse, "RAPID data '{0}' is in use", data.Name);
            }
            data.Delete();
        }

        /// <summary>The declaration in the controller, null when it does not exist.</summary>
        internal VData Find()
        {
            string taskName, moduleName;
            ParseParent(out taskName, out moduleName);
            return RapidScope.FindData(taskName, moduleName, _name);
        }

        /// <summary>The declaration in the controller; throws GeneralException (RapidNonExist) when none.</summary>
        internal VData Require()
        {
            VData data = Find();
            if (data == null)
            {
                throw NotDeclared();
            }
            return data;
        }

        private GeneralException NotDeclared()
        {
            return RapidScope.Error(Codes.RapidNonExist, "RAPID data '{0}/{1}' does not exist", _parentUrl, _name);
        }

        private void ParseParent(out string taskName, out string moduleName)
        {
            string name;
            if (!RapidScope.Parse(_parentUrl, out taskName, out moduleName, out name))
            {
                taskName = moduleName = string.Empty;
            }
        }

        private string ProposeName()
        {
            string prefix = _dataType.Length > 0 ? _dataType : "data";
            string taskName, moduleName;
            ParseParent(out taskName, out moduleName);
            VTask task = string.IsNullOrEmpty(taskName) ? null : RapidScope.Controller.GetTask(taskName);
            int n = 1;
            while (task != null && !RapidScope.IsFreeName(task, moduleName, prefix + n, null))
            {
                n++;
            }
            return prefix + n;
        }
    }

    /// <summary>
    /// RAPID array data: reads and writes single elements by 1-based indexes (one per dimension).
    /// </summary>
    public class RapidArrayData : RapidData
    {
        public RapidArrayData(RapidDataInfo info)
            : base(info)
        {
        }

        /// <summary>
        /// Writes one element (RAPID literal text).
        /// </summary>
        public void Write(string value, ValueType valueType, int[] indexes)
        {
            Require().WriteElement(indexes, value);
        }

        /// <summary>
        /// Reads one element as RAPID literal text.
        /// </summary>
        public string Read(ValueType valueType, int[] indexes)
        {
            return Require().ReadElement(indexes);
        }
    }

    /// <summary>
    /// RAPID literal helpers.
    /// </summary>
    public static class RapidDataConverter
    {
        /// <summary>
        /// Top-level components of a record or array literal, as strings (the flag is not used).
        /// </summary>
        public static ArrayList GetSubValues2(string value, bool p2)
        {
            return new ArrayList(RapidText.Split(value));
        }

        /// <summary>
        /// Joins components into a record literal "[v0,v1,...]".
        /// </summary>
        public static string CreateValues(string[] values)
        {
            return RapidText.Join(values);
        }
    }
}
