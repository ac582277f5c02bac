using System;
using System.Text;
using DRAVEVIO.Robotics.Processes.ProductionManager;
namespace DRAVEVIO.Robotics.Processes.Gap
{
/// <summary>
/// A part record whose fields are in fixed order: procedure, description, task list, valid station,
/// PLC code, image file, advanced part. FillFromString and ToString both use this order.
/// </summary>
public class PartData : ProductionManagerData, IProductionManagerData
	{
		// Constructors
		#region Constructors
		public PartData(string taskName) : base(taskName)
		{
		}

		public PartData(string taskName, string[] values):base(taskName)
		{
			FillFromString(values);
		}

		#endregion

		// Public operations
		#region Public operations

		/// <summary>
		/// Miscellaneous validStation to decide where the procedure is valid
		/// IRC5CDispense enum:
		///		None		=	0x00,
		///		Safe		=	0x01,
		///		Service		=	0x02,
		///		All			=	0xFF
		///	</summary>
		public byte ValidStation
		{
			get { return _validStation; }
			set { _validStation = value; }
		}

		/// <summary>
		/// The PLC code
		/// </summary>
		public uint PlcCode
		{
			get { return _plcCode; }
			set { _plcCode = value; }
		}

		/// <summary>
		/// The advanced part
		/// </summary>
		public string AdvancedPart
		{
			get { return _advPart; }
			set { _advPart = value; }
		}

		/// <summary>
		/// Each field is read on its own. A missing element or a bad value gives that field's
		/// default, so a six-element array leaves AdvancedPart empty.
		/// </summary>
		public override void FillFromString(string[] valueAsArray)
		{
			try
			{
				PathProcName = valueAsArray[0];
			}
			catch
			{
				PathProcName = "";
			}
			try
			{
				Description = valueAsArray[1];
			}
			catch
			{
				Description = "";
			}
			try
			{
				_taskList = valueAsArray[2];
			}
			catch
			{
				_taskList = "";
			}
			try
			{
				// A non-numeric value or one above 255 gives 0 (None), not the 0x01 field default.
				_validStation = byte.Parse(valueAsArray[3]);
			}
			catch
			{
				_validStation = 0;
			}
			try
			{
				// Out-of-range values are clamped. For example, "-5" gives 0 and "5000000000"
				// gives UInt32.MaxValue.
				_plcCode = uint.Parse(valueAsArray[4]);
			}
			catch (OverflowException)
			{
				double val = double.Parse(valueAsArray[4]);
				if (val < 0)
				{
					_plcCode = 0;
				}
				else if (val > UInt32.MaxValue)
				{
					_plcCode = UInt32.MaxValue;
				}
			}
			catch
			{
				_plcCode = 0;
			}
			try
			{
				ImageRapidFileName = valueAsArray[5];
			}
			catch
			{
				ImageRapidFileName = "";
			}
			try 
			{
				_advPart = valueAsArray[6]; 
			}
			catch 
			{ 
				_advPart = ""; 
			}
		}

		/// <summary>
		/// Strings are wrapped in double quotes as they are, numbers stay bare, and the whole
		/// record is bracketed. For example: ["p","d","",1,0,"",""].
		/// </summary>
		public override string ToString()
		{
			StringBuilder retVal = new StringBuilder();
			retVal.Append("[");

			retVal.Append("\"" + PathProcName + "\"");
			retVal.Append(",");

			retVal.Append("\"" + Description + "\"");
			retVal.Append(",");

			retVal.Append("\"" + _taskList + "\"");
			retVal.Append(",");

			retVal.Append(_validStation.ToString());
			retVal.Append(",");

			retVal.Append(_plcCode.ToString());
			retVal.Append(",");

			retVal.Append("\"" + ImageRapidFileName + "\"");

			retVal.Append(",");
			retVal.Append("\"" + _advPart + "\"");

			retVal.Append("]");
			return retVal.ToString();
		}
		#endregion

		// Private members
		#region Private members

		/// <summary>
		/// Miscellaneous validstation
		/// IRC5CDispense enum:
		///		None		=	0x00,
		///		Safe		=	0x01,
		///		Service		=	0x02,
		///		All			=	0xFF
		///	</summary>
		private byte _validStation = 0x01;

		/// <summary>
		/// The plc code
		/// </summary>
		private uint _plcCode;

		/// <summary>
		/// The advanced part
		/// </summary>
		private string _advPart = string.Empty;

		public const string RapidDataType = "partdata";

		#endregion
	}
}
