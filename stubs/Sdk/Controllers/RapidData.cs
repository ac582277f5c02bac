// Stand-in: the SDK's RAPID data access and value objects (RapidData, Num, ArrayData, UserDefined),
// parsed from and written back as the RAPID text the virtual controller keeps.
using System;
using System.Globalization;
using System.Linq;
using DRAVEVIO.Robotics.StandIn;

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    /// <summary>Handler of RapidData.ValueChanged.</summary>
    public delegate void DataValueChangedEventHandler(object sender, DataValueChangedEventArgs e);

    /// <summary>Arguments of RapidData.ValueChanged (the new value is read from RapidData.Value).</summary>
    public class DataValueChangedEventArgs : EventArgs
    {
        internal DataValueChangedEventArgs()
        {
        }
    }

    /// <summary>A RAPID value object; ToString gives its RAPID text.</summary>
    public interface IRapidData
    {
        /// <summary>Parses a RAPID literal into the object.</summary>
        void FillFromString(string value);
    }

    /// <summary>A RAPID data instance: reads and writes its value on the controller.</summary>
    public class RapidData : IDisposable
    {
        private readonly VData _data;
        private DataValueChangedEventHandler _valueChanged;
        private bool _attached;

        internal RapidData(VData data)
        {
            _data = data;
        }

        /// <summary>The current value (Num, ArrayData, UserDefined or a text value); setting writes it.</summary>
        public IRapidData Value
        {
            get
            {
                return RapidValues.Parse(_data.Value, _data.DataType, _data.Dimensions.Length);
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _data.Write(value.ToString());
            }
        }

        /// <summary>One array element by 1-based indexes.</summary>
        public IRapidData ReadItem(int[] indexes)
        {
            return RapidValues.Parse(_data.ReadElement(indexes), _data.DataType, Math.Max(0, _data.Dimensions.Length - indexes.Length));
        }

        /// <summary>Writes one array element by 1-based indexes.</summary>
        public void WriteItem(IRapidData value, int[] indexes)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            _data.WriteElement(indexes, value.ToString());
        }

        /// <summary>Raised (on the writer's thread) when the value is written.</summary>
        public event DataValueChangedEventHandler ValueChanged
        {
            add
            {
                _valueChanged += value;
                if (!_attached && _valueChanged != null)
                {
                    _data.ValueChanged += OnValueChanged;
                    _attached = true;
                }
            }
            remove
            {
                _valueChanged -= value;
                if (_attached && _valueChanged == null)
                {
                    _data.ValueChanged -= OnValueChanged;
                    _attached = false;
                }
            }
        }

        public void Dispose()
        {
            if (_attached)
            {
                _data.ValueChanged -= OnValueChanged;
                _attached = false;
            }
            _valueChanged = null;
        }

        private void OnValueChanged(object sender, EventArgs e)
        {
            DataValueChangedEventHandler handler = _valueChanged;
            if (handler != null)
            {
                handler(this, new DataValueChangedEventArgs());
            }
        }
    }

    /// <summary>A RAPID num.</summary>
    public struct Num : IRapidData
    {
        private double _value;

        internal Num(double value)
        {
            _value = value;
        }

        public void FillFromString(string value)
        {
            if (!RapidValues.TryParseNumber(value, out _value))
            {
                throw new GeneralException("\"" + value + "\" is not a num.", Codes.SystemFailure);
            }
        }

        /// <summary>Invariant-culture text, e.g. "12.34" or "3".</summary>
        public override string ToString()
        {
            return _value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A RAPID array value.</summary>
    public class ArrayData : IRapidData
    {
        private readonly string _dataType;
        private readonly int _rank;
        private IRapidData[] _elements = new IRapidData[0];

        internal ArrayData(string dataType, int rank)
        {
            _dataType = dataType;
            _rank = rank;
        }

        /// <summary>Element by 0-based index.</summary>
        public IRapidData this[int index]
        {
            get { return _elements[index]; }
        }

        public void FillFromString(string value)
        {
            _elements = RapidText.Split(value).Select(e => RapidValues.Parse(e, _dataType, _rank - 1)).ToArray();
        }

        public override string ToString()
        {
            return RapidText.Join(_elements.Select(e => e.ToString()));
        }
    }

    /// <summary>A RAPID record value.</summary>
    public class UserDefined : IRapidData
    {
        private IRapidData[] _components = new IRapidData[0];

        internal UserDefined()
        {
        }

        /// <summary>The record's components in declaration order.</summary>
        public IRapidData[] Components
        {
            get { return _components; }
        }

        public void FillFromString(string value)
        {
            _components = RapidText.Split(value).Select(c => RapidValues.ParseComponent(c)).ToArray();
        }

        public override string ToString()
        {
            return RapidText.Join(_components.Select(c => c.ToString()));
        }
    }

    /// <summary>Any other RAPID value (bool, string, ...), kept as its RAPID text.</summary>
    internal sealed class RapidTextValue : IRapidData
    {
        private string _text = string.Empty;

        public void FillFromString(string value)
        {
            _text = (value ?? string.Empty).Trim();
        }

        public override string ToString()
        {
            return _text;
        }
    }

    /// <summary>Builds value objects from RAPID text.</summary>
    internal static class RapidValues
    {
        /// <summary>The value object of a text of a data type with rank array dimensions left.</summary>
        internal static IRapidData Parse(string text, string dataType, int rank)
        {
            if (rank > 0)
            {
                ArrayData array = new ArrayData(dataType, rank);
                array.FillFromString(text);
                return array;
            }
            double number;
            if ((VirtualController.Same(dataType, "num") || VirtualController.Same(dataType, "dnum")) && TryParseNumber(text, out number))
            {
                return new Num(number);
            }
            return ParseComponent(text);
        }

        /// <summary>A record component: a record for "[...]", a Num for a number, else a text value.</summary>
        internal static IRapidData ParseComponent(string text)
        {
            string trimmed = (text ?? string.Empty).Trim();
            IRapidData value;
            double number;
            if (trimmed.StartsWith("["))
            {
                value = new UserDefined();
            }
            else if (TryParseNumber(trimmed, out number))
            {
                return new Num(number);
            }
            else
            {
                value = new RapidTextValue();
            }
            value.FillFromString(trimmed);
            return value;
        }

        internal static bool TryParseNumber(string text, out double number)
        {
            return double.TryParse((text ?? string.Empty).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }
    }
}
