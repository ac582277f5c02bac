/*
 * Reads per-task GAP settings from the robot controller once and serves them to every instance
 * from static tables. Each constructor, under a shared lock, counts itself in, creates the
 * controller connection and tables if absent, and runs AssembleConfig when no sorted task list
 * exists yet. AssembleConfig walks the controller's normal RAPID tasks and keeps those whose
 * system module has GAP_TASK_NO. Through the two Read methods it fills the settings, name-mapping,
 * inhibit and station tables, then orders the tasks into tab slots. The getters only read these
 * tables, and the last Dispose releases the connection and empties them so the next constructor
 * rebuilds everything.
 */
using System;
using System.Collections;

using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.EventLogDomain;
using DRAVEVIO.Robotics.Controllers.ConfigurationDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Processes.Gap;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Processes.Gap
{
  /// <summary>
  /// Class designed to aid an easier way of accessing configuration parameters
  /// </summary>
  public class CellConfig : IDisposable
  {
      /// <summary>
      /// Controller connection shared by all instances; Rapid and the configuration database are
      /// taken from it, and Dispose releases them before it.
      /// </summary>
      static Controller _controller;
      static ConfigurationDatabase _cfgBrowser;
      static Rapid _rapid;
      static Hashtable _htGapProcSettings;
      /// <summary>
      /// Keyed by task name with boxed GapTaskNameMapping values; its Count becomes the number of
      /// GAP tasks and its tab_index values drive the slot ordering.
      /// </summary>
      static Hashtable _htGapTaskNameMapping;
      /// <summary>
      /// Task name to boxed byte parsed from GAP_STNS; a task whose value could not be read has no
      /// entry.
      /// </summary>
      static Hashtable _htStations;
      /// <summary>
      /// Holds the same entries as _htGapTaskNameMapping, copied at the end of AssembleConfig;
      /// GetCommonTaskName reads from here.
      /// </summary>
      static Hashtable _htTaskNames;
      /// <summary>
      /// Task name to boxed bool, set for each task that reaches ReadGapTaskNameMapping.
      /// </summary>
      static Hashtable _htInhibitPartSel;
      /// <summary>
      /// Starts at 1 and is replaced by the mapping count in AssembleConfig; Dispose does not reset
      /// it.
      /// </summary>
      static int _nrOfGapTasks;
      /// <summary>
      /// Task names in tab order; null means the configuration has not been assembled, which is
      /// what makes a constructor run AssembleConfig.
      /// </summary>
      static string[] _sortedTasks;
      static int _refCount;
      static object _lockObj;
      /// <summary>
      /// Set by this instance's first Dispose, so a second one does not count down again.
      /// </summary>
      bool _disposed;

      static CellConfig()
      {
          _refCount = 0;
          _lockObj = new object();
          _refCount = 0;
          _nrOfGapTasks = 1;
          _sortedTasks = null;
          _htTaskNames = null;
          _htInhibitPartSel = null;
          _htGapProcSettings = null;
          _htGapTaskNameMapping = null;
          _htStations = null;
      }

      /// <summary>
      /// CellConfig constructor
      /// </summary>
      public CellConfig()
      {
          // The lock serializes construction with Dispose, so an instance cannot see the shared
          // connection half built or half torn down.
          lock (_lockObj)
          {
              _refCount++;
              // Each shared object is created only when absent, so a connection is opened only by
              // the first instance, or by the first after a full release.
              if (_controller == null)
                  _controller = new Controller();

              // Rapid and Configuration come from the shared controller, so they must be obtained
              // after it exists.
              if (_rapid == null)
                  _rapid = _controller.Rapid;

              if (_cfgBrowser == null)
                  _cfgBrowser = _controller.Configuration;

              if (_htGapProcSettings == null)
                  _htGapProcSettings = new Hashtable();

              if (_htGapTaskNameMapping == null)
                  _htGapTaskNameMapping = new Hashtable();

              if (_htStations == null)
                  _htStations = new Hashtable();

              if (_htTaskNames == null)
                  _htTaskNames = new Hashtable();

              if (_htInhibitPartSel == null)
                  _htInhibitPartSel = new Hashtable();

              // Assembly runs while the lock is still held. If AssembleConfig fails before it
              // assigns _sortedTasks, the list stays null and the next constructor tries again.
              if (_sortedTasks == null)
                  AssembleConfig();
          }
      }

     /// <summary>
      /// Disposing of resources
      /// </summary>
      public void Dispose()
      {
          lock (_lockObj)
          {
              // Keeps a second Dispose on the same instance from counting the shared reference
              // down again.
              if (_disposed)
                  return;
              _disposed = true;
              _refCount--;
              // Shared state is released only when the last instance goes; the count is clamped to
              // zero in case it went below.
              if (0 >= _refCount)
              {
                  _refCount = 0;
                  // The configuration database and Rapid are disposed before the controller they
                  // were obtained from.
                  if (_cfgBrowser != null)
                  {
                      _cfgBrowser.Dispose();
                      _cfgBrowser = null;
                  }

                  if (_rapid != null)
                  {
                      _rapid.Dispose();
                      _rapid = null;
                  }

                  if (_controller != null)
                  {
                      _controller.Dispose();
                      _controller = null;
                  }

                  // Tables are cleared and dropped so the next constructor creates fresh ones and
                  // refills them from the controller.
                  if (_htGapProcSettings != null)
                  {
                      _htGapProcSettings.Clear();
                      _htGapProcSettings = null;
                  }

                  if (_htGapTaskNameMapping != null)
                  {
                      _htGapTaskNameMapping.Clear();
                      _htGapTaskNameMapping = null;
                  }

                  if (_htTaskNames != null)
                  {
                      _htTaskNames.Clear();
                      _htTaskNames = null;
                  }

                  if (_htInhibitPartSel != null)
                  {
                      _htInhibitPartSel.Clear();
                      _htInhibitPartSel = null;
                  }

                  if (_htStations != null)
                  {
                      _htStations.Clear();
                      _htStations = null;
                  }

                  // A null list makes the next constructor run AssembleConfig again.
                  if (_sortedTasks != null)
                      _sortedTasks = null;
              }
          }
      }

      /// <summary>
      /// Struct containing common name and tab_index
      /// </summary>
      public struct GapTaskNameMapping
      {
          /// <summary>
          /// Fields hold the raw configuration strings; an attribute stored as a single space is
          /// read back as null.
          /// </summary>
          public string common_name;
          public string tab_index;
          public string hide_production_button;
          public string hide_part_handler_button;
      }
      /// <summary>
      /// Struct containing GUI items
      /// </summary>
      public struct GapProcSettings
      {
          public string gui_dll;
          public string gui_namespace;
          public string gui_class;
          public string button_up_image;
          public string button_down_image;
          public string app_name;
      }

      /// <summary>
      /// NrOfGapTasks property
      /// </summary>
      public int NrOfGapTasks
      {
          get
          {
              return _nrOfGapTasks;
          }
      }

      /// <summary>
      /// Returns the stations bit mask of the task
      /// </summary>
      /// <param name="taskName"> A string containing the taskname</param>
      /// <returns>The station bit mask for a specific task</returns>
      public byte GetStationsBitMask(string taskName)
      {
          // A task without a station entry, because it is unknown or its GAP_STNS could not be
          // read, gets mask 1. A null name throws ArgumentNullException from the Hashtable.
          if (_htStations.ContainsKey(taskName))
              return (byte)_htStations[taskName];
          else
              return 1;
      }

      /// <summary>
      /// Return the String representation of the Common name belonging to the task 
      /// available in the Hashtable
      /// </summary>
      /// <param name="taskName">The task name that the common name is to be retrieved</param>
      /// <returns>The common name</returns>
      public string GetCommonTaskName(string taskName)
      {
          // There is no existence check: an unknown task name gives null, and unboxing null to the
          // struct throws NullReferenceException.
          return ((GapTaskNameMapping)_htTaskNames[taskName]).common_name;
      }

      /// <summary>
      /// Gets the Sorted Task Names
      /// </summary>
      public string[] GetSortedTaskNames
      {
          get
          {
              // Returns the shared array itself, so a change made by a caller is seen by every
              // instance; it is null before assembly and after the last Dispose.
              return _sortedTasks;
          }
      }

      /// <summary>
      /// Return the GapProcSettings struct containing the GUI settings of the task
      /// </summary>
      /// <param name="taskname">The task name </param>
      /// <returns>The GapProcSettings struct</returns>
      public GapProcSettings GetGapProcSettings(string taskname)
      {
          // An unknown task gets a default struct with every field null, the same as a task whose
          // read failed.
          if (_htGapProcSettings.ContainsKey(taskname))
              return (GapProcSettings)_htGapProcSettings[taskname];
          else
              return new GapProcSettings();
      }
      /// <summary>
      /// Return the GapTaskNameMapping struct containing common name, tab index and hide buttons
      /// </summary>
      /// <param name="taskname">The task name </param>
      /// <returns>The GapTaskNameMapping struct</returns>
      public GapTaskNameMapping GetGapTaskNameMapping(string taskname)
      {
          // An unknown task gets a default struct with every field null, unlike a failed read,
          // which stores tab_index "1" and both hide flags as "false".
          if (_htGapTaskNameMapping.ContainsKey(taskname))
              return (GapTaskNameMapping)_htGapTaskNameMapping[taskname];
          else
              return new GapTaskNameMapping();
      }

      /// <summary>
      /// Return true if the Part Selector Face Switch is inhibited in Auto mode,
      /// false if it is not or if no inhibit attribute was found
      /// </summary>
      /// <param name="taskName">The task name </param>
      /// <returns>True if the Part selector is inhibited in Auto Mode</returns>
      public bool GetInhibitPartSelInAuto(string taskName)
      {
          bool inhibited = false;

          try
          {
              // For an unknown task the table yields null and the unboxing throws; the catch
              // traces it and the method returns false.
              inhibited = (bool)_htInhibitPartSel[taskName];
          }
          catch (Exception err)
          {
              Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "GetInhibitPartSelInAuto", err);
          }
          return inhibited;
      }

      /// <summary>
      /// Hashtable containing the station bit mask of each GAP task
      /// </summary>
      public Hashtable Stations
      {
          get
          {
              // Returns the shared table itself, so a caller that changes it changes it for every
              // instance.
              return _htStations;
          }
      }

      /// <summary>
      /// Builds all tables for the current controller; it must run with _lockObj held and after the
      /// tables exist, which the constructor ensures.
      /// </summary>
      void AssembleConfig()
      {
          try
          {
              RapidData rDataAux;
              string tmpStr;
              RapidData rData;
              byte stations;

              // The using block disposes every task from the controller, whether it turns out to
              // be a GAP task or is skipped.
              foreach (Task rapidTask in _rapid.GetTasks())
              {
                  using (rapidTask)
                  {
                      // Only normal tasks are checked; other task types are never added to any
                      // table.
                      if (rapidTask.TaskType == TaskType.Normal)
                      {
                          try
                          {
                              // GAP_TASK_NO in the task's #SYS module marks a GAP task. A null
                              // result or a throwing lookup skips the task, and the continue
                              // inside using still disposes the data handle.
                              using (rDataAux = _rapid.GetRapidData(new string[] { rapidTask.Name + "/#SYS", "GAP_TASK_NO" }))
                              {
                                  if (rDataAux == null)
                                      continue;
                              }
                          }
                          catch (Exception ex)
                          {
                              //This error happens if GAP setup hasn't been made before or GAP
                              //settings in GAP_TASK_NAME_MAPPING are too extensive
                              Dcl.ExceptionHelp.HandleException(this, "CellConfig.AssembleConfig", ex);
                              continue; //to next rapid task
                          }
                          // Read all the GapProcSettings for this task
                          ReadGapProcSettings(rapidTask.Name);
                          // Read all the GapTaskMapping for this task
                          ReadGapTaskNameMapping(rapidTask.Name);
                          // Read all the GapStations for this task
                          try
                          {
                              // GAP_STNS is read as text and parsed as a byte, so a non-number or
                              // a value outside 0 to 255 throws; the catch then leaves the task
                              // out of _htStations and GetStationsBitMask falls back to 1.
                              using (rData = _rapid.GetRapidData(new string[] { rapidTask.Name + "/#SYS", "GAP_STNS"}))
                              {
                                  tmpStr = rData.Value.ToString();
                              }
                              stations = Byte.Parse(tmpStr);
                              _htStations.Add(rapidTask.Name, stations);
                          }
                          catch (Exception err)
                          {
                              Dcl.ExceptionHelp.HandleException(this, "CellConfig.AssembleConfig", err);
                          }
                      }
                  }
              }
              //Number of GAP Tasks
              _nrOfGapTasks = _htGapTaskNameMapping.Count;
              // array with sorted taskname;
              _sortedTasks = null;
              // The array has one slot per mapped task, so the first-free-slot searches below
              // always find a place: before the k-th key is placed, only k-1 slots are taken.
              _sortedTasks = new String[_nrOfGapTasks];
     
              // Hashtable enumeration order is not defined, so when two tasks ask for the same tab
              // index, which one gets it depends on that order.
              foreach (object key in _htGapTaskNameMapping.Keys)
              {
                // Convert.ToInt32 turns a null tab_index into 0, which sends the task to the first
                // free slot; a non-numeric value throws, and the outer catch ends assembly with
                // the array partly filled.
                int tabIndex = Convert.ToInt32(((GapTaskNameMapping)_htGapTaskNameMapping[key]).tab_index);
 
                  // tab_index is 1-based. For three tasks A "2", B "2" and C "9" met in that
                  // order: A takes slot 1, B finds slot 1 taken and goes to free slot 0, and C
                  // exceeds 3 and takes the next free slot 2, giving B, A, C.
                  if (tabIndex < 0 || tabIndex > _nrOfGapTasks)
                  {
                      //put the task in the first idle position
                      for (int i = 0; i < _nrOfGapTasks; i++)
                      {
                          if (_sortedTasks[i] == null)
                          {
                              _sortedTasks[i] = (string)key;
                              break;
                          }
                      }
                  }
                  else
                      if (tabIndex == 0 || _sortedTasks[tabIndex - 1] != null)
                      {
                          //put the task in the first idle position
                          for (int i = 0; i <= _nrOfGapTasks - 1; i++)
                          {
                              if (_sortedTasks[i] == null)
                              {
                                  _sortedTasks[i] = (string)key;
                                  break;
                              }
                          }
                      }
                      else
                      {
                          // A free in-range index n lands in array slot n-1.
                          _sortedTasks[tabIndex-1] = (string)key;
                      }

                  // Only keys not already present are copied, since Add throws on a duplicate key.
                  if (!_htTaskNames.Contains(key))
                      _htTaskNames.Add(key, _htGapTaskNameMapping[key]);
              }
          }
          catch (Exception ex)
          {
              //This error happens if GAP setup hasn't been made before 
              Dcl.ExceptionHelp.HandleException(this, "CellConfig.AssembleConfig", ex);
          }
      }

      /// <summary>
      /// Reads the five GAP_TASK_NAME_MAPPING attributes of one task from the PROC domain, storing
      /// the mapping in _htGapTaskNameMapping and the inhibit flag in _htInhibitPartSel;
      /// AssembleConfig does not use the return value.
      /// </summary>
      GapTaskNameMapping ReadGapTaskNameMapping(string taskName)
      {

          GapTaskNameMapping gapTaskNameMapping;

          try
          {
              gapTaskNameMapping = new GapTaskNameMapping();

              string value = _cfgBrowser.Read(new string[] { "PROC", "GAP_TASK_NAME_MAPPING", taskName, "common_name" });
              // A single space counts as an empty attribute and is stored as null.
              if (value == " ")
                  gapTaskNameMapping.common_name = null;
              else
                  gapTaskNameMapping.common_name = value;

              value = _cfgBrowser.Read(new string[] { "PROC", "GAP_TASK_NAME_MAPPING", taskName, "tab_index" });
              if (value == " ")
                  gapTaskNameMapping.tab_index = null;
              else
                gapTaskNameMapping.tab_index = value;

              value = _cfgBrowser.Read(new string[] { "PROC", "GAP_TASK_NAME_MAPPING", taskName, "hide_production_button" });
              if (value == " ")
                  gapTaskNameMapping.hide_production_button = null;
              else
                  gapTaskNameMapping.hide_production_button = value;

              value = _cfgBrowser.Read(new string[] { "PROC", "GAP_TASK_NAME_MAPPING", taskName, "hide_part_handler_button" });
              if (value == " ")
                  gapTaskNameMapping.hide_part_handler_button = null;
              else
                  gapTaskNameMapping.hide_part_handler_button = value;

              value = _cfgBrowser.Read(new string[] { "PROC", "GAP_TASK_NAME_MAPPING", taskName, "inhib_part_sel_in_auto" });
              // Convert.ToBoolean accepts "True" or "False" in any letter case; any other text
              // throws and lands in the catch, which stores false.
              if (value == " ")
                  _htInhibitPartSel[taskName] = false;
              else
                  _htInhibitPartSel[taskName] = Convert.ToBoolean(value);

              _htGapTaskNameMapping.Add(taskName, gapTaskNameMapping);
          }
          catch (Exception ex)
          {
              // After any failed read, the fields read so far are overwritten with fallback
              // values, so the task still counts as a GAP task and asks for tab 1.
              gapTaskNameMapping.common_name = null;
              gapTaskNameMapping.tab_index = "1";
              gapTaskNameMapping.hide_production_button = "false";
              gapTaskNameMapping.hide_part_handler_button = "false";
              // If the failure came from the Add above because the name was already present, this
              // Add throws again and the exception leaves the method for AssembleConfig's outer
              // catch.
              _htGapTaskNameMapping.Add(taskName, gapTaskNameMapping);
              _htInhibitPartSel[taskName] = false;

              Dcl.ExceptionHelp.HandleException(this, "CellConfig.AssembleConfig", ex);

          }
          return gapTaskNameMapping;
      }

      /// <summary>
      /// Follows the same pattern for the six GAP_PROC_SETTINGS attributes, storing the result in
      /// _htGapProcSettings; AssembleConfig does not use the return value.
      /// </summary>
      GapProcSettings ReadGapProcSettings(string taskName)
      {

          GapProcSettings gapProcSetting;

          try
          {
              gapProcSetting = new GapProcSettings();

              string tmp_gui_dll = _cfgBrowser.Read(new string[] { "PROC", "GAP_PROC_SETTINGS", taskName, "gui_dll" });
              if (tmp_gui_dll == " ")
                  gapProcSetting.gui_dll = null;
              else
                gapProcSetting.gui_dll = tmp_gui_dll;

              string tmp_gui_namespace = _cfgBrowser.Read(new string[] { "PROC", "GAP_PROC_SETTINGS", taskName, "gui_namespace" });
              if (tmp_gui_namespace == " ")
                  gapProcSetting.gui_namespace = null;
              else
                  gapProcSetting.gui_namespace = tmp_gui_namespace;

              string tmp_gui_class = _cfgBrowser.Read(new string[] { "PROC", "GAP_PROC_SETTINGS", taskName, "gui_class" });
              if (tmp_gui_class == " ")
                  gapProcSetting.gui_class = null;
              else
                  gapProcSetting.gui_class = tmp_gui_class;

              string tmp_button_up_image = _cfgBrowser.Read(new string[] { "PROC", "GAP_PROC_SETTINGS", taskName, "button_up_image" });
              if (tmp_button_up_image == " ")
                  gapProcSetting.button_up_image = null;
              else
                  gapProcSetting.button_up_image = tmp_button_up_image;

              string tmp_button_down_image = _cfgBrowser.Read(new string[] { "PROC", "GAP_PROC_SETTINGS", taskName, "button_down_image" });
              if (tmp_button_down_image == " ")
                  gapProcSetting.button_down_image = null;
              else
                  gapProcSetting.button_down_image = tmp_button_down_image;

              string tmp_app_name = _cfgBrowser.Read(new string[] { "PROC", "GAP_PROC_SETTINGS", taskName, "app_name" });
              if (tmp_app_name == " ")
                  gapProcSetting.app_name = null;
              else
                  gapProcSetting.app_name = tmp_app_name;

              _htGapProcSettings.Add(taskName, gapProcSetting);
          }
          catch (Exception ex)
          {
              // On any failure every field is stored as null, matching what GetGapProcSettings
              // returns for an unknown task.
              gapProcSetting.gui_dll = null;
              gapProcSetting.gui_namespace = null;
              gapProcSetting.gui_class = null;
              gapProcSetting.button_up_image = null;
              gapProcSetting.button_down_image = null;
              gapProcSetting.app_name = null;
              _htGapProcSettings.Add(taskName, gapProcSetting);

              Dcl.ExceptionHelp.HandleException(this, "CellConfig.AssembleConfig", ex);
          }
          return gapProcSetting;
      }
  }
}
