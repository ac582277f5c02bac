using System;
using System.Collections;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers;
using Controller = DRAVEVIO.Robotics.Controllers.Controller;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.FileSystem;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Processes.Gap
{
	/// <summary>
	/// Define event args related to objects
	/// </summary>
	class ObjectEventArgs : EventArgs
	{
		/// <summary>
		/// An object
		/// </summary>
		private object _object;
		/// <summary>
		/// Get or set the object
		/// </summary>
		public object Object
		{
			get { return _object; }
			set { _object = value; }
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="obj">The object</param>
		public ObjectEventArgs(object obj)
		{
			Object = obj;
		}
	}

	#region StringHelpers and exceptions

	/// <summary>
	/// Helper class to extract substrings from strings delimited with quotes and square brackets
	/// </summary>
	public class StringHelper
	{
		/// <summary>
		/// Get the substring values of a string delimited with square brackets and split up with the seperator ','
		/// </summary>
		/// <param name="data">The string to take the substrings from</param>
		/// <param name="values">The substrings</param>		
		public static void GetSubValues(string data, out string[] values)
		{
			// The outer brackets are removed first, so only the items of the top-level value are
			// split here and a malformed value throws RapidDataFormatException.
			data = GetInternalData(data);
			List<string> list = new List<string>();

			int current = 0, found = 0, search = 0;
			// Splits on commas but keeps quoted items whole. A comma only ends an item when the
			// item does not start with a quote, or when the character before the comma is the
			// closing quote.
			while ((found = data.IndexOf(',', search)) > -1)
			{
				// Worked example: the internal data "a,b",1,TRUE has commas at 4 and 6. At 4 the
				// item starts with a quote but data[3] is b, so the comma is skipped. At 6 data[5]
				// is a quote, so "a,b" with its quotes is added, then 1, then TRUE.
				if (data[current] != '"' || (data[current] == '"' && data[found - 1] == '"'))
				{
					list.Add(data.Substring(current, found - current));
					current = found + 1;
				}
				// The search always moves past the comma just examined, even when it was skipped,
				// so the loop ends.
				search = found + 1;
			}
			// Whatever follows the last accepted comma is the final item, so a value with no
			// commas yields one item.
			list.Add(data.Substring(current));

			// Items keep their surrounding quotes and spaces; callers strip the quotes with
			// TrimArrayQuotes.
			values = list.ToArray();
		}

		/// <summary>
		/// Remove initial and ending quote
		/// </summary>
		/// <param name="data">The string</param>
		/// <returns>The string without initial and ending quote</returns>
		public static string TrimQuotes(string data)
		{
			// An empty string throws IndexOutOfRangeException here, so callers must pass at least
			// one character.
			if (data[0] == '"')
			{
				data = data.Remove(0, 1);
			}
			// A quote is removed at each end on its own, so a string quoted at only one end loses
			// just that quote.
			if (data[data.Length - 1] == '"')
			{
				data = data.Remove(data.Length - 1, 1);
			}
			return data;
		}

		/// <summary>
		/// Remove initial and ending quotes for a string array
		/// </summary>
		/// <param name="data">The string array</param>
		/// <returns>The string array without initial and ending quotes</returns>
		public static string[] TrimArrayQuotes(string[] data)
		{
			// The array is changed in place and the same instance is returned.
			for (int i = 0; i < data.Length; i++)
			{
				data[i] = TrimQuotes(data[i]);
			}
			return data;
		}

		/// <summary>
		/// Removes initial and ending brackets of a string
		/// </summary>
		/// <param name="data">The string</param>
		/// <returns>The string withour initial and ending brackets</returns>
		public static string GetInternalData(string data)
		{
			// Surrounding white space is dropped before the brackets are checked.
			data = data.Trim();
			// At least three characters are needed, so "[]" is rejected as well as a value with no
			// brackets.
			if (data.Length < 3 || data[0] != '[' || data[data.Length - 1] != ']')
			{
				throw new RapidDataFormatException(string.Format(
				  "The string '{0}' is missing initial or final bracket",
				  data));
			}
			// Worked example: "[1,2]" gives "1,2".
			return data.Substring(1, data.Length - 2);
		}
	}

	/// <summary>
	/// Exception class related to the StringHelper class
	/// </summary>
	public class RapidDataFormatException : ApplicationException
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public RapidDataFormatException()
		{
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">The message</param>
		public RapidDataFormatException(string message)
		  : base(message)
		{
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">The message</param>
		/// <param name="inner">The inner exception</param>
		public RapidDataFormatException(string message, Exception inner)
		  : base(message, inner)
		{
		}
	}
	#endregion

	#region TaskState
	/// <summary>
	/// The task state
	/// </summary>
	public struct TaskState
	{
		/// <summary>
		/// The task station state
		/// </summary>
		private byte _station;
		/// <summary>
		/// The task at safe state
		/// </summary>
		private bool _atSafe;
		/// <summary>
		/// The task at service state
		/// </summary>
		private bool _atService;
		/// <summary>
		/// The task after error state
		/// </summary>
		private bool _afterError;
		/// <summary>
		/// The task userlevel state
		/// </summary>
		private byte _userLevel;
		/// <summary>
		/// The task running state
		/// </summary>
		private bool _running;
		/// <summary>
		/// The task ready state
		/// </summary>
		private bool _ready;
		/// <summary>
		/// The task blockall state
		/// </summary>
		private bool _blockAllTasks;
		/// <summary>
		/// Get and set station state
		/// </summary>
		public byte Station
		{
			get { return _station; }
			set { _station = value; }
		}
		/// <summary>
		/// Get and set atSafe state
		/// </summary>
		public bool AtSafe
		{
			get { return _atSafe; }
			set { _atSafe = value; }
		}
		/// <summary>
		/// Get and set atService state
		/// </summary>
		public bool AtService
		{
			get { return _atService; }
			set { _atService = value; }
		}
		/// <summary>
		/// Get and set afterError state
		/// </summary>
		public bool AfterError
		{
			get { return _afterError; }
			set { _afterError = value; }
		}
		/// <summary>
		/// Get and set userlevel state
		/// </summary>
		public byte UserLevel
		{
			get { return _userLevel; }
			set { _userLevel = value; }
		}
		/// <summary>
		/// Get and set running state
		/// </summary>
		public bool Running
		{
			get { return _running; }
			set { _running = value; }
		}
		/// <summary>
		/// Get and set readystate
		/// </summary>
		public bool Ready
		{
			get { return _ready; }
			set { _ready = value; }
		}
		/// <summary>
		/// Get and set blockall state
		/// </summary>
		public bool BlockAllTasks
		{
			get { return _blockAllTasks; }
			set { _blockAllTasks = value; }
		}
	}
	#endregion 

	#region TaskLink class and TaskLinkCollection class

	/// <summary>
	/// The tasklink 
	/// </summary>
	public class TaskLink : IDisposable
	{
		/// <summary>
		/// The SDK controller
		/// </summary>		
		private Controller _controller;
		/// <summary>
		/// Indicates that a task is running
		/// </summary>
		private DigitalSignal _doGAP_RUNNING;
		/// <summary>
		/// Indicates if task is in ready state
		/// </summary>
		private DigitalSignal _doGAP_READY;
		/// <summary>
		/// The task link alive signal
		/// </summary>
		private DigitalSignal _doGAP_ALIVE;
		/// <summary>
		/// Indicates that an error has occured
		/// </summary>
		private DigitalSignal _doGAP_ERR;
		/// <summary>
		/// Indicates that a new RAPID routine is ready to be called
		/// </summary>
		private DigitalSignal _doGAP_GO;
		/// <summary>
		/// Indicates if procedure should wait for partcallback
		/// </summary>
		private DigitalSignal _doGAP_PART;
		/// <summary>
		/// Indicates if task at safe state
		/// </summary>
		private DigitalSignal _doGAP_SAFE;
		/// <summary>
		/// Indicates if task at service state
		/// </summary>
		private DigitalSignal _doGAP_SERVICE;
		/// <summary>
		/// Indicates that task is blocked for program loads
		/// </summary>
		private DigitalSignal _doGAP_BLOCKALL;
		/// <summary>
		/// Indicates that commands from external system should be...
		/// </summary>
		private DigitalSignal _doGAP_EXTCMD;
		/// <summary>
		/// Indicates current task station state
		/// </summary>
		private GroupSignal _goGAP_STATION;
		/// <summary>
		/// Indicates current task userlevel state
		/// </summary>
		private GroupSignal _goGAP_USERLEV;
		/// <summary>
		/// The RAPID Databrowser
		/// </summary>
		private RapidDataBrowser _rdBrowser;
		/// <summary>
		/// Class based on the RAPID data GAPNEXTPROC
		/// </summary>
		private RapidDataInfo _rdiGapNextProc;
		/// <summary>
		/// The array of the RAPID data GAPNEXTPROC
		/// </summary>
		private RapidArrayData _radGapNextProc;
		/// <summary>
		/// Class based on the RAPID data GAPCURRTASKLIST
		/// </summary>
		private RapidDataInfo _rdiCurrTaskList;
		/// <summary>
		/// The array of the RAPID data GAPCURRTASKLIST
		/// </summary>
		private RapidArrayData _radCurrTaskList;
		/// <summary>
		/// The io system.
		/// </summary>
		private IOSystem _iosystem;
		/// <summary>
		/// The taskname
		/// </summary>
		private string strTaskName;
		/// <summary>
		/// The task index
		/// </summary>
		private int intTaskIndex;
		/// <summary>
		/// The state of the task
		/// </summary>
		private TaskState _taskState;
		/// <summary>
		/// Indicate if initialization ok
		/// </summary>
		private bool initialized;

		/// <summary>
		/// The StateChange event
		/// </summary>
		public event StateChangeHandler StateChanged;

		#region constructor and instance methods

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="taskName">Name of task</param>
		/// <param name="taskIndex">Index of task</param>
		public TaskLink(string taskName, int taskIndex)
		{
			// Name and index are stored before InitializeComponent, because the signal names built
			// in SetupIO end with this index.
			strTaskName = taskName;
			intTaskIndex = taskIndex;
			_controller = new Controller();
			_rdBrowser = new RapidDataBrowser();
			// If linking fails, the constructor still returns. The link stays uninitialized,
			// _controller is left null and soGAP_ERR is set when it could be found.
			InitializeComponent();

		}

		/// <summary>
		/// Dispose the objects
		/// </summary>
		public void Dispose()
		{
			if (_controller != null)
			{
				_controller.Dispose();
				_controller = null;
			}
			if (_rdBrowser != null)
			{
				_rdBrowser.Dispose();
				_rdBrowser = null;
			}
			if (_doGAP_RUNNING != null)
			{
				_doGAP_RUNNING.Dispose();
				_doGAP_RUNNING = null;
			}
			if (_doGAP_READY != null)
			{
				_doGAP_READY.Dispose();
				_doGAP_READY = null;
			}
			if (_doGAP_ALIVE != null)
			{
				_doGAP_ALIVE.Dispose();
				_doGAP_ALIVE = null;
			}
			if (_doGAP_ERR != null)
			{
				_doGAP_ERR.Dispose();
				_doGAP_ERR = null;
			}
			if (_doGAP_GO != null)
			{
				_doGAP_GO.Dispose();
				_doGAP_GO = null;
			}
			if (_doGAP_PART != null)
			{
				_doGAP_PART.Dispose();
				_doGAP_PART = null;
			}
			if (_doGAP_SAFE != null)
			{
				_doGAP_SAFE.Dispose();
				_doGAP_SAFE = null;
			}
			if (_doGAP_SERVICE != null)
			{
				_doGAP_SERVICE.Dispose();
				_doGAP_SERVICE = null;
			}
			if (_doGAP_BLOCKALL != null)
			{
				_doGAP_BLOCKALL.Dispose();
				_doGAP_BLOCKALL = null;
			}
			if (_doGAP_EXTCMD != null)
			{
				_doGAP_EXTCMD.Dispose();
				_doGAP_EXTCMD = null;
			}
			if (_goGAP_STATION != null)
			{
				_goGAP_STATION.Dispose();
				_goGAP_STATION = null;
			}
			if (_goGAP_USERLEV != null)
			{
				_goGAP_USERLEV.Dispose();
				_goGAP_USERLEV = null;
			}
			if (_radGapNextProc != null)
			{
				_radGapNextProc.Dispose();
				_radGapNextProc = null;
			}
			if (_radCurrTaskList != null)
			{
				_radCurrTaskList.Dispose();
				_radCurrTaskList = null;
			}
		}

		/// <summary>
		/// Initialize the components
		/// </summary>
		private void InitializeComponent()
		{
 			_taskState = new TaskState();
			if (!InitLink())
			{
				_controller.Dispose();
				_controller = null;
			}
		}

		/// <summary>
		/// Reset IO signals
		/// </summary>
		private void ResetIO()
		{
			if (_doGAP_ERR != null)
			{
				_doGAP_ERR.Reset();
			}
			if (_doGAP_ALIVE != null)
			{
				_doGAP_ALIVE.Set();
			}
		}

		/// <summary>
		/// Initializes the links
		/// </summary>
		/// <returns>True if successful, else false</returns>
		private bool InitLink()
		{
			// Cleared first so that signal handlers attached during SetupIO ignore changes until
			// the whole link is set up.
			initialized = false;
			// RAPID data is connected only when every signal was found, and the state is read only
			// after both steps succeed.
			if (SetupIO() && SetupStringConnections())
			{
				// The state is read once here, then kept current by the Changed handlers.
				RefreshTaskState();
				// Set after the first read so that handlers only apply changes on top of a
				// complete state.
				initialized = true;
				ResetIO();
				return true;
			}
			else
			{
				initialized = false;
				if (_doGAP_ERR != null)
				{
					// Reports the failed link to the controller side through the error output.
					_doGAP_ERR.Set();
				}
				return false;
			}
		}

		/// <summary>
		/// Connect the signals
		/// </summary>
		/// <returns>True if successful, else false</returns>
		private bool SetupIO()
		{
			try
			{
				// Any missing signal throws into the catch below. The method then returns false,
				// and signals fetched before the failure stay assigned.
				if (_controller == null)
				{
					throw new Exception("Controller not created.");
				}
				//
				// Work with _iosystem instance.
				//
				_iosystem = _controller.IOSystem;
				//
				// Work with single GAP_ALIVE instance.
				//
				_doGAP_ALIVE = (DigitalSignal)_iosystem.GetSignal("soGAP_ALIVE" + intTaskIndex.ToString());

				if (_doGAP_ALIVE == null)
				{
					throw new Exception(String.Format("Can't get reference to soGAP_ALIVE{0}", intTaskIndex.ToString()));
				}

				//
				// Work with single GAP_ERR instance.
				//
				_doGAP_ERR = (DigitalSignal)_iosystem.GetSignal("soGAP_ERR" + intTaskIndex.ToString());

				if (_doGAP_ERR == null)
				{
					throw new Exception(String.Format("Can't get reference to soGAP_ERR{0}", intTaskIndex.ToString()));
				}

				//
				// Work with GAP_GO instance.
				//
				_doGAP_GO = (DigitalSignal)_iosystem.GetSignal("soGAP_GO" + intTaskIndex.ToString());

				if (_doGAP_GO == null)
				{
					throw new Exception(String.Format("Can't get reference to soGAP_GO{0}", intTaskIndex.ToString()));
				}

				//
				// Work with GAP_PART instance.
				//
				_doGAP_PART = (DigitalSignal)_iosystem.GetSignal("soGAP_PART" + intTaskIndex.ToString());

				if (_doGAP_PART == null)
				{
					throw new Exception(String.Format("Can't get reference to soGAP_PART{0}", intTaskIndex.ToString()));
				}

				//
				// Work with GAP_RUNNING instance.
				//
				_doGAP_RUNNING = (DigitalSignal)_iosystem.GetSignal("soGAP_RUNNING" + intTaskIndex.ToString());

				if (_doGAP_RUNNING == null)
				{
					throw new Exception(String.Format("Can't get reference to soGAP_RUNNING{0}", intTaskIndex.ToString()));
				}

				// Only the state signals get Changed handlers. ALIVE, ERR, GO, PART and EXTCMD are
				// written by this class and not watched.
				_doGAP_RUNNING.Changed += new SignalChangedEventHandler(doGAP_RUNNING_Change);

				//
				// Work with GAP_READY instance.
				//
				_doGAP_READY = (DigitalSignal)_iosystem.GetSignal("soGAP_READY" + intTaskIndex.ToString());

				if (_doGAP_READY == null)
				{
					throw new Exception(String.Format("Can't get reference to soGAP_READY{0}", intTaskIndex.ToString()));

				}

				_doGAP_READY.Changed += new SignalChangedEventHandler(doGAP_READY_Change);


				//
				// Work with GAP_SAFE instance.
				//
				_doGAP_SAFE = (DigitalSignal)_iosystem.GetSignal("soGAP_SAFE" + intTaskIndex.ToString());

				if (_doGAP_SAFE == null)
				{
					throw new Exception(String.Format("Can't get reference to soGAP_SAFE{0}", intTaskIndex.ToString()));
				}

				_doGAP_SAFE.Changed += new SignalChangedEventHandler(doGAP_SAFE_Change);

				//
				// Work with GAP_SERVICE instance.
				//
				_doGAP_SERVICE = (DigitalSignal)_iosystem.GetSignal("soGAP_SERVICE" + intTaskIndex.ToString());

				if (_doGAP_SERVICE == null)
				{
					throw new Exception(String.Format("Can't get reference to soGAP_SERVICE{0}", intTaskIndex.ToString()));
				}

				_doGAP_SERVICE.Changed += new SignalChangedEventHandler(doGAP_SERVICE_Change);

				//
				// Work with GAP_BLOCKALL instance.
				//
				_doGAP_BLOCKALL = (DigitalSignal)_iosystem.GetSignal("soGAP_BLOCK" + intTaskIndex.ToString());

				if (_doGAP_BLOCKALL == null)
				{
					throw new Exception(String.Format("Can't get reference to soGAP_BLOCK{0}", intTaskIndex.ToString()));
				}

				_doGAP_BLOCKALL.Changed += new SignalChangedEventHandler(doGAP_BLOCKALL_Change);
				//
				// Work with single GAP_EXTCMD instance.
				//
				_doGAP_EXTCMD = (DigitalSignal)_iosystem.GetSignal("soGAP_EXTCMD" + intTaskIndex.ToString());

				if (_doGAP_EXTCMD == null)
				{
					throw new Exception(String.Format("Can't get reference to soGAP_EXTCMD{0}", intTaskIndex.ToString()));
				}


				//
				// Work with single GAP_STATION instance.
				//
				_goGAP_STATION = (GroupSignal)_iosystem.GetSignal("sgoGAP_STATION" + intTaskIndex.ToString());

				if (_goGAP_STATION == null)
				{
					throw new Exception(String.Format("Can't get reference to sgoGAP_STATION{0}", intTaskIndex.ToString()));
				}

				_goGAP_STATION.Changed += new SignalChangedEventHandler(goGAP_STATION_Change);

				//
				// Work with single GAP_USERLEV instance.
				//
				_goGAP_USERLEV = (GroupSignal)_iosystem.GetSignal("sgoGAP_USERLEV");

				if (_goGAP_USERLEV == null)
				{
					throw new Exception(String.Format("Can't get reference to sgoGAP_USERLEV{0}", intTaskIndex.ToString()));
				}

				_goGAP_USERLEV.Changed += new SignalChangedEventHandler(goGAP_USERLEV_Change);

			}
			catch (Exception ex)
			{
				DclConsole.WriteLine("[TaskLink] Error: SetupIO failed with message '{0}'", ex.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Connect RAPID data 
		/// </summary>
		/// <returns>True if successful, else false</returns>
		private bool SetupStringConnections()
		{
			try
			{
				if (_controller == null)
				{
					throw new Exception("Controller not created.");
				}

				//
				// Get symbolinfo object instance for GAPNEXTPROC data.
				//
				_rdiGapNextProc = RapidDataInfo.CreateFromUrl("RAPID/GapNextProc");

				//
				// Create an instance that represents an array data instance.
				//
				_radGapNextProc = new RapidArrayData(_rdiGapNextProc);

				//
				// Get symbolinfo object instance for GapCurrTaskList data.
				//
				_rdiCurrTaskList = RapidDataInfo.CreateFromUrl("RAPID/GapCurrTaskList");

				//
				// Create an instance that represents an array data instance.
				//
				_radCurrTaskList = new RapidArrayData(_rdiCurrTaskList);

				// Either array missing counts as a failed link and sets the error output.
				if ((_radGapNextProc == null) || (_radCurrTaskList == null))
				{
					if (_doGAP_ERR != null)
					{
						_doGAP_ERR.Set();
					}
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				DclConsole.WriteLine("[TaskLink] Error: SetupStringConnections failed with message '{0}'", ex.Message);
				return false;
			}
		}
		/// <summary>
		/// Get the setupflag state
		/// </summary>
		/// <param name="dataName">The name of the setupflag</param>
		/// <returns>A setupflag object</returns>
		public SetupFlag GetSetupFlag(string dataName)
		{
			SetupFlag setupFlag = null;
			try
			{
				// The name returned must match the requested name exactly. Otherwise no flag is
				// built and null is returned.
				RapidDataInfo rdi = _rdBrowser.GetRapidData(dataName);
				if (dataName == rdi.Name)
				{
					string val = _rdBrowser.ReadCurrentValue(rdi);
					string[] valArray;
					StringHelper.GetSubValues(val, out valArray);
					// Expected items: [0] the flag state as TRUE or FALSE, [1] the menu data name
					// and [2] a further text. A flag is built only when [1] is not empty.
					valArray = StringHelper.TrimArrayQuotes(valArray);
					if (valArray[1].Length > 0)
					{
						// Only the text "false", in any case, counts as false. Any other text
						// gives true.
						if (valArray[0].ToLower() == "false")
						{
							setupFlag = new SetupFlag(rdi.Name, valArray[1], false, valArray[2]);
						}
						else
						{
							setupFlag = new SetupFlag(rdi.Name, valArray[1], true, valArray[2]);
						}
					}
				}
			}
			catch
			{
				setupFlag = null;
			}
			return setupFlag;
		}
		/// <summary>
		/// Gets the setupflags at a task
		/// </summary>
		/// <param name="taskLinks">The collection of tasklinks</param>
		/// <returns>Return a collection of setupflags</returns>
		public List<SetupFlag> GetSetupFlags(TaskLinks taskLinks)
		{
			// Search path: the controller name, then RAPID, the task name and #SYS, searched for
			// data of type menusetupflag.
			string search = _controller.Name + "/RAPID/" + strTaskName + "/#SYS";
			RapidDataInfoCollection rdiCollection = _rdBrowser.GetRapidData(search, "menusetupflag", true, true, SymbolSearchMethod.Direct);
			List<SetupFlag> list = new List<SetupFlag>();
			string val;
			string[] valArray;
			// Each entry is read on its own, and an entry that fails to read or parse is skipped
			// without stopping the others.
			foreach (RapidDataInfo rdi in rdiCollection)
			{
				try
				{
					val = _rdBrowser.ReadCurrentValue(rdi);
					StringHelper.GetSubValues(val, out valArray);
					valArray = StringHelper.TrimArrayQuotes(valArray);

					// Only flags that are still false and name menu data are kept.
					if (valArray[1].Length > 0 && valArray[0].ToLower() == "false")
					{
						SetupFlag setupFlag = new SetupFlag(rdi.Name, valArray[1], false, valArray[2]);
						RapidDataInfo rdiMenuData = _rdBrowser.GetRapidData(setupFlag.MenuDataName);
						// The named data must exist and be of type menudata. Its Type must be 1,
						// setup, for the flag to be listed.
						if (rdiMenuData != null && rdiMenuData.DataType.ToLower() == "menudata")
						{
							val = _rdBrowser.ReadCurrentValue(rdiMenuData);
							StringHelper.GetSubValues(val, out valArray);
							valArray = StringHelper.TrimArrayQuotes(valArray);
							MenuData md = new MenuData(strTaskName, valArray);
							if (md != null && md.Type == (int)MenuDataType.Setup)
							{
								list.Add(setupFlag);
							}
						}
					}
				}
				catch
				{
				}
			}
			return list;
		}

		/// <summary>
		/// Read the menudata object
		/// </summary>
		/// <param name="taskLinks">The taskLinks collection</param>
		/// <param name="menuDataType">Type of menu</param>
		/// <returns>The menudatya collection</returns>
		public List<MenuData> ReadMenuData(TaskLinks taskLinks, MenuDataType menuDataType)
		{
			bool include = false;
			// Search path: the controller name, then RAPID, the task name and #SYS, searched for
			// data of type menudata.
			string search = _controller.Name + "/RAPID/" + strTaskName + "/#SYS";
			RapidDataInfoCollection rdiCollection = _rdBrowser.GetRapidData(search, "menudata", true, true, SymbolSearchMethod.Direct);
			string val;
			string[] valArray;
			List<MenuData> list = new List<MenuData>();
			foreach (RapidDataInfo rdi in rdiCollection)
			{
				try
				{
					include = false;
					val = _rdBrowser.ReadCurrentValue(rdi);
					StringHelper.GetSubValues(val, out valArray);
					valArray = StringHelper.TrimArrayQuotes(valArray);
					MenuData md = new MenuData(strTaskName, valArray);
					md.RapidDataInfo = rdi;
					string[] tasks = md.TaskListItems;
					// An empty task list means the entry is offered to every task. Otherwise this
					// task's name must appear in the list exactly.
					if (tasks.Length > 0)
					{
						for (int u = 0; u < tasks.Length; u++)
						{
							if (tasks[u] == strTaskName)
							{
								include = true;
								break;
							}
						}
					}
					else
					{
						include = true;
					}

					if (include)
					{
						// Type 1 is matched to Setup and type 2 to Service. Entries of any other
						// type are never returned.
						if ((menuDataType == MenuDataType.Setup && md.Type == (int)MenuDataType.Setup) ||
							(menuDataType == MenuDataType.Service && md.Type == (int)MenuDataType.Service))
						{
							// The TaskLinks indexer returns null for a name it does not hold, so
							// an unknown task name in the list passes null to AddTaskLink.
							for (int i = 0; i < tasks.Length; i++)
							{
								md.AddTaskLink(taskLinks[tasks[i]]);
							}
							list.Add(md);
						}
					}
				}
				catch
				{
				}
			}

			return list;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the taskname
		/// </summary>
		public string TaskName
		{
			get
			{
				return strTaskName;
			}
		}

		/// <summary>
		/// Gets the taskindex
		/// </summary>
		public int TaskIndex
		{
			get
			{
				return intTaskIndex;
			}
		}

		/// <summary>
		/// Send data to task to perform a setup or service routine, sets doGAP_GO
		/// </summary>
		/// <param name="procName">The procedure name</param>
		/// <param name="menuDataType">The type of menu</param>
		/// <param name="taskList">List of tasks</param>
		/// <param name="blockAllTasks">Indicates if all task should be blocked</param>		
		public bool ReturnResult(string procName, MenuDataType menuDataType, string taskList, bool blockAllTasks)
		{
			int menuType;
			try
			{

				int[] index = new int[1];
				// Adds one to the zero-based task index to address this task's element, because
				// RAPID arrays are indexed from 1.
				index[0] = intTaskIndex + 1;

				switch (menuDataType)
				{
					// Any value that is not Service is sent as setup, type 1.
					default:
					case MenuDataType.Setup:
						menuType = (int)MenuDataType.Setup;
						break;
					case MenuDataType.Service:
						menuType = (int)MenuDataType.Service;
						break;
				}

				// The values are written and the signals changed while mastership is held.
				using (MastershipHelper helper = new MastershipHelper(true))
				{
					// Worked example: procName Home, Service and blockAllTasks true give
					// ["Home",2,TRUE]. ToUpper turns the .NET True into the RAPID literal TRUE.
					// The name is put in quotes as it is, so a quote inside procName is not
					// escaped.
					String sdResult = "[" + "\"" + procName + "\"" + "," + menuType.ToString() + ","
						+ blockAllTasks.ToString().ToUpper() + "]";

					// Both values are written before GO is set, so the task finds the new routine
					// and task list when it sees GO.
					_radGapNextProc.Write(sdResult, RapidData.ValueType.Value, index);
					_radCurrTaskList.Write("\"" + taskList + "\"", RapidData.ValueType.Value, index);

					// EXTCMD and PART are reset before GO is set, so the task does not see stale
					// values together with the new GO.
					if (_doGAP_EXTCMD != null)
					{
						_doGAP_EXTCMD.Reset();
					}

					if (_doGAP_PART != null)
					{
						_doGAP_PART.Reset();
					}

					if (_doGAP_GO != null)
					{
						_doGAP_GO.Set();
					}

				} 
			}
			catch
			{
				if (_doGAP_ERR != null)
				{
					_doGAP_ERR.Set();
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Gets the state of a task
		/// </summary>
		public TaskState State
		{
			get
			{
				return _taskState;
			}
		}
		#endregion

		#region event methods
		/// <summary>
		/// Get state of task
		/// </summary>
		public void RefreshTaskState()
		{
			// Throws NullReferenceException if a signal was not found, so this method is only
			// meaningful on a link that initialized.
			if (_doGAP_SAFE.Value > 0)
			{
				_taskState.AtSafe = true;
			}
			else
			{
				_taskState.AtSafe = false;
			}

			if (_doGAP_SERVICE.Value > 0)
			{
				_taskState.AtService = true;
			}
			else
			{
				_taskState.AtService = false;
			}

			// The group value is a station number turned into a single bit. Worked example: 3
			// gives 2^3 = 8. Values 0 to 7 give 1 to 128, and 8 or more gives 256 or more, which
			// Convert.ToByte rejects with OverflowException.
			_taskState.Station = Convert.ToByte(Math.Pow(2, _goGAP_STATION.GroupValue));


			// Zero and negative values both map to user level 0.
			if (_goGAP_USERLEV.GroupValue > 0)
			{
				_taskState.UserLevel = (byte)_goGAP_USERLEV.GroupValue;
			}
			else
			{
				_taskState.UserLevel = 0;
			}

			if (_doGAP_RUNNING.Value > 0)
			{
				_taskState.Running = true;
			}
			else
			{
				_taskState.Running = false;
			}
			if (_doGAP_READY.Value > 0)
			{
				_taskState.Ready = true;
			}
			else
			{
				_taskState.Ready = false;
			}
			if (_doGAP_BLOCKALL.Value > 0)
			{
				_taskState.BlockAllTasks = true;
			}
			else
			{
				_taskState.BlockAllTasks = false;
			}
		}


		/// <summary>
		/// IO event handler
		/// </summary>
		/// <param name="sender">The signal</param>
		/// <param name="e">Event args</param>
		void doGAP_RUNNING_Change(object sender, SignalChangedEventArgs e)
		{
			// Changes that arrive before InitLink completes are ignored. RefreshTaskState then
			// reads the current values instead.
			if (initialized)
			{
				// Only the changed field is updated, and then the whole state is raised.
				_taskState.Running = (e.NewSignalState.Value> 0);
				SendState();
			}
		}

		/// <summary>
		/// IO event handler
		/// </summary>
		/// <param name="sender">The signal</param>
		/// <param name="e">Event args</param>
		void doGAP_READY_Change(object sender, SignalChangedEventArgs e)
		{
			if (initialized)
			{
				_taskState.Ready = (e.NewSignalState.Value > 0);
				SendState();
			}
		}
		/// <summary>
		/// IO event handler
		/// </summary>
		/// <param name="sender">The signal</param>
		/// <param name="e">Event args</param>
		void doGAP_SAFE_Change(object sender, SignalChangedEventArgs e)
		{
			if (initialized)
			{
				_taskState.AtSafe = (e.NewSignalState.Value > 0);
				SendState();
			}
		}
		/// <summary>
		/// IO event handler
		/// </summary>
		/// <param name="sender">The signal</param>
		/// <param name="e">Event args</param>
		void doGAP_SERVICE_Change(object sender, SignalChangedEventArgs e)
		{
			if (initialized)
			{
				_taskState.AtService = (e.NewSignalState.Value > 0);
				SendState();
			}
		}
		/// <summary>
		/// IO event handler
		/// </summary>
		/// <param name="sender">The signal</param>
		/// <param name="e">Event args</param>
		void doGAP_BLOCKALL_Change(object sender, SignalChangedEventArgs e)
		{
			if (initialized)
			{
				_taskState.BlockAllTasks = (e.NewSignalState.Value > 0);
				SendState();
			}
		}
		/// <summary>
		/// IO event handler
		/// </summary>
		/// <param name="sender">The signal</param>
		/// <param name="e">Event args</param>
		void goGAP_STATION_Change(object sender, SignalChangedEventArgs e)
		{
			if (initialized)
			{
				// Uses the same conversion as RefreshTaskState. Worked example: 3 gives 8.
				_taskState.Station = Convert.ToByte(Math.Pow(2, Convert.ToDouble(e.NewSignalState.Value)));
				SendState();
			}
		}
		/// <summary>
		/// IO event handler
		/// </summary>
		/// <param name="sender">The signal</param>
		/// <param name="e">Event args</param>
		void goGAP_USERLEV_Change(object sender, SignalChangedEventArgs e)
		{
			if (initialized)
			{
				if(e.NewSignalState.Value >0)
				{
					// Convert.ToByte throws OverflowException for values above 255.
					_taskState.UserLevel = Convert.ToByte(e.NewSignalState.Value);
				}
				else
				{
					_taskState.UserLevel = 0;
				}
				SendState();
			}
		}
		#endregion

		/// <summary>
		/// Sends a new tasklink state to its linked objects, ex SetupMenu
		/// </summary>
		private void SendState()
		{
			// Raises the event with this link as sender. Listeners read State, which returns a
			// copy of the struct.
			if (StateChanged != null)
			{
				StateChanged(this);
			}
		}
	}

	/// <summary>
	/// The collection of tasklinks
	/// </summary>		
	public class TaskLinks : System.Collections.IEnumerable, IDisposable
	{

		/// <summary>
		/// The hashtable of tasklinks
		/// </summary>
		private System.Collections.Hashtable _taskLinksList;

		/// <summary>
		/// The event that fires when the state of a tasklink changes
		/// </summary>
		public event StateChangeHandler StateChanged;

		#region instance methods and properties			

		/// <summary>
		/// Gets the number of tasklinks
		/// </summary>
		public int Count
		{
			get
			{
				return _taskLinksList.Count;
			}
		}

		/// <summary>
		/// Gets a tasklink
		/// </summary>
		public TaskLink this[object key]
		{
			get
			{
				// A missing key returns null instead of throwing, and callers must handle that.
				if (_taskLinksList.Contains(key))
				{
					return (TaskLink)_taskLinksList[key];
				}
				return null;
			}
		}
		/// <summary>
		/// Constructor
		/// </summary>		
		public TaskLinks()
		{
			_taskLinksList = new Hashtable();
		}

		/// <summary>
		/// Add a tasklink
		/// </summary>
		/// <param name="taskLink">The tasklink</param>
		public void Add(TaskLink taskLink)
		{
			// Links are keyed by task name. Adding a second link with the same name makes
			// Hashtable.Add throw ArgumentException before the handler is attached.
			_taskLinksList.Add(taskLink.TaskName, taskLink);
			// Every link's StateChanged is passed on through this collection's own StateChanged
			// event.
			taskLink.StateChanged += new StateChangeHandler(taskLink_StateChanged);
		}
		/// <summary>
		/// Implements an StateChange (needed when initializing the one single instance taskLinks
		/// before creating the TpsLoadProduction control)
		/// </summary>
		/// <param name="sender">The tasklink state</param>
		private void taskLink_StateChanged(TaskLink sender)
		{
			if (StateChanged != null)
			{
				StateChanged(sender);
			}
		}
		#endregion

		#region helper class
		/// <summary>
		/// Helper class to implement the enumeration
		/// </summary>
		private class TaskLinkEnumerator : System.Collections.IEnumerator
		{
			/// <summary>
			/// The list containing the tasklinks
			/// </summary>
			private System.Collections.Hashtable _list;

			/// <summary>
			/// The iterated enumeration
			/// </summary>
			private System.Collections.IEnumerator myEnumerator;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="list">The list of tasklinks</param>
			public TaskLinkEnumerator(Hashtable list)
			{
				_list = list;
				myEnumerator = list.GetEnumerator();
			}

			/// <summary>
			/// Resets the iterator
			/// </summary>
			public void Reset()
			{
				myEnumerator.Reset();
			}

			/// <summary>
			/// Gets the current member
			/// </summary>
			public object Current
			{
				get
				{
					// Enumeration yields the TaskLink values, not the DictionaryEntry pairs of the
					// Hashtable.
					return ((System.Collections.DictionaryEntry)myEnumerator.Current).Value;
				}
			}

			/// <summary>
			/// Moves to the next member in list
			/// </summary>
			/// <returns></returns>
			public bool MoveNext()
			{
				return myEnumerator.MoveNext();
			}

		}
		#endregion

		#region IEnumerable Members		
		/// <summary>
		/// Gets the enumerator
		/// </summary>
		/// <returns>An enumerator object</returns>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return new TaskLinkEnumerator(_taskLinksList);
		}

		#endregion

		#region IDisposable Members
		/// <summary>
		/// Dispose the objects
		/// </summary>
		public void Dispose()
		{
			DclConsole.WriteLine("TASKLINKS DISPOSE!! ");
			if (_taskLinksList != null)
			{
				foreach (TaskLink tl in _taskLinksList.Values)
				{
					if (tl != null)
					{
						// The handler is detached before each link is disposed, so a disposed link
						// no longer raises the collection event.
						tl.StateChanged -= taskLink_StateChanged;
						tl.Dispose();
					}
				}
				// After Dispose, Count, the indexer and enumeration throw NullReferenceException,
				// because the table is gone.
				_taskLinksList = null;
			}
		}
		#endregion

	}
	#endregion

}
