// Stand-in: a RAPID data declaration of the virtual controller (value kept as RAPID text in the module).
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.StandIn
{
    /// <summary>One data declaration "[LOCAL|TASK] PERS|VAR|CONST type name[{dims}] := value;".</summary>
    internal sealed class VData
    {
        private readonly VModule _module;
        private string _name;
        private string _storage;
        private string _dataType;
        private bool _isLocal;
        private bool _isTask;
        private int[] _dimensions = new int[0];
        private int _startRow;
        private int _endRow;
        private string _head;
        private string _trailing;
        private string _rawValue;
        private bool _deleted;

        internal VData(VModule module)
        {
            _module = module;
        }

        internal VModule Module { get { return _module; } }
        internal string Name { get { return _name; } }
        /// <summary>"PERS", "VAR" or "CONST".</summary>
        internal string Storage { get { return _storage; } }
        internal string DataType { get { return _dataType; } }
        internal bool IsLocal { get { return _isLocal; } }
        internal bool IsTask { get { return _isTask; } }
        /// <summary>Array dimensions, empty for a scalar.</summary>
        internal int[] Dimensions { get { return (int[])_dimensions.Clone(); } }
        internal bool IsArray { get { return _dimensions.Length > 0; } }
        /// <summary>First and last row of the declaration in the module text.</summary>
        internal int StartRow { get { return _startRow; } }
        internal int EndRow { get { return _endRow; } }
        /// <summary>"RAPID/&lt;task&gt;/&lt;module&gt;/&lt;name&gt;" (no controller prefix).</summary>
        internal string Url { get { return _module.Url + "/" + _name; } }
        /// <summary>True for a PERS that is neither LOCAL nor TASK: one value shared by every task declaring it.</summary>
        internal bool IsShared { get { return _storage == "PERS" && !_isLocal && !_isTask; } }
        /// <summary>False once the declaration was deleted or removed from the module text.</summary>
        internal bool Exists { get { return !_deleted; } }

        /// <summary>The current value as RAPID text (a shared PERS reads the common value).</summary>
        internal string Value
        {
            get
            {
                CheckExists();
                if (IsShared)
                {
                    VData first = _module.Task.Controller.SharedPers(_name).FirstOrDefault();
                    if (first != null && first != this)
                    {
                        return first.OwnValue;
                    }
                }
                return OwnValue;
            }
        }
        /// <summary>Writes the whole value (and every task's PERS of the same name); traces; raises ValueChanged.</summary>
        internal void Write(string value)
        {
            string text = RapidText.Compact(value);
            WriteValue(text, string.Empty, text);
        }
        /// <summary>One element by 1-based indexes (one per dimension).</summary>
        internal string ReadElement(int[] indexes)
        {
            return RapidText.GetElement(Value, indexes);
        }
        internal void WriteElement(int[] indexes, string value)
        {
            string element = RapidText.Compact(value);
            string full = RapidText.SetElement(Value, indexes, element);
            WriteValue(full, "{" + string.Join(",", indexes) + "}", element);
        }
        internal event EventHandler ValueChanged;
        /// <summary>Removes the declaration from its module; traces.</summary>
        internal void Delete()
        {
            CheckExists();
            string url = Url;
            _module.ReplaceRows(_startRow, _endRow, null);
            _deleted = true;
            VirtualController.Trace("delete {0}", url);
        }

        /// <summary>Sets what the module's parser read from the text.</summary>
        internal void Update(string name, string storage, string dataType, bool isLocal, bool isTask, int[] dimensions,
            int startRow, int endRow, string head, string trailing, string rawValue)
        {
            _name = name;
            _storage = storage;
            _dataType = dataType;
            _isLocal = isLocal;
            _isTask = isTask;
            _dimensions = dimensions;
            _startRow = startRow;
            _endRow = endRow;
            _head = head;
            _trailing = trailing;
            _rawValue = rawValue;
            _deleted = false;
        }

        internal void MarkDeleted()
        {
            _deleted = true;
        }

        private string OwnValue
        {
            get { return _rawValue ?? RapidText.DefaultValue(_dataType, _dimensions); }
        }

        private void CheckExists()
        {
            if (_deleted)
            {
                throw new GeneralException("The data " + _name + " no longer exists.", Codes.RapidNonExist);
            }
        }

        /// <summary>Rewrites the declaration of this data (and of the other tasks' shared PERS) with the new value.</summary>
        private void WriteValue(string value, string indexText, string shownValue)
        {
            CheckExists();
            List<VData> targets = IsShared ? _module.Task.Controller.SharedPers(_name) : new List<VData>();
            if (!targets.Contains(this))
            {
                targets.Insert(0, this);
            }
            foreach (VData target in targets)
            {
                target._module.ReplaceRows(target._startRow, target._endRow, target._head + " := " + value + ";" + target._trailing);
                VirtualController.Trace("write {0}{1} := {2}", target.Url, indexText, shownValue);
            }
            foreach (VData target in targets)
            {
                EventHandler handler = target.ValueChanged;
                if (handler != null)
                {
                    handler(target, EventArgs.Empty);
                }
            }
        }
    }
}
