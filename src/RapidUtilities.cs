/*
 * A single shared instance gives the Gap process its RAPID-side helpers on the robot controller.
 * It reads and validates Gap task data, locates writeable modules, checks that procedures exist,
 * writes the next-procedure and task-list data, and removes data declarations together with their
 * procedures. CrossCheckProc and RemoveDataAndProc walk every task in a data item's task list. For
 * tasks other than the sending one, they look up the same-named data through
 * GetProductionManagerData, then test or remove the matching procedure. Removal records undo text
 * for each edit and replays it in reverse when the controller cannot open a file. The only state
 * kept between calls is the Gap task-name list built once at construction; every other method
 * opens its own controller, Rapid or browser object per call.
 */
using System;
using System.Collections.Generic;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Processes.ProductionManager;

using DRAVEVIO.Robotics.Taf.Base.Exception;

namespace DRAVEVIO.Robotics.Processes.Gap
{
  /// <summary>
  /// This is a singelton.
  /// </summary>
  internal sealed class RapidUtilities
  {
    /// <summary>
    /// Created on first use of the type, so that first access already queries the controller
    /// through the constructor. Tasks that gain Gap data afterwards are not seen by IsValidGapTask.
    /// </summary>
    public static readonly RapidUtilities Instance = new RapidUtilities ();

    /// <summary>
    /// Error code compared against GeneralException.HResult in GetProductionManagerData; a search
    /// failing with it is only traced, and the method returns whatever was collected.
    /// </summary>
    const int RapidDataSearchNotFoundCode = -1073414145;

    /// <summary>
    /// Names of Normal tasks whose GAP_TASK_NO reads as 1 or more. Filled only by the constructor
    /// and read only by IsValidGapTask.
    /// </summary>
    List<string> _gapTaskNames;

    RapidUtilities ()
    {
      _gapTaskNames = new List<string> ();
      // The controller is disposed after the scan, and each task object is disposed by its own
      // using block, including tasks skipped by continue.
      using ( Controllers.Controller c = new Controllers.Controller () )
      {
        foreach ( Controllers.RapidDomain.Task t in c.Rapid.GetTasks () )
        {
          using ( t )
          {
            // only look at NORMAL tasks
            if ( t.TaskType == Controllers.RapidDomain.TaskType.Normal )
            {
              // Any exception from GetTaskIndex skips just that task, so one unreadable task does
              // not stop the others from being listed.
              try
              {
                int gapTaskNo = GetTaskIndex ( t.Name );
                // GetTaskIndex gives -1 when GAP_TASK_NO does not exist. For example, a value of 2
                // adds the task, while a value of 0 or a missing symbol skips it.
                if ( gapTaskNo < 1 ) // No #SYS part/menu data, not a Gap Task
                {
                  continue;
                }
                _gapTaskNames.Add ( t.Name );
              }
              catch
              {
                // Just ignore
              }
            }
          }
        }
      }
    }

    public bool IsValidGapTask ( string taskName )
    {
      // Goes through Instance rather than this, which is the same object since the constructor is
      // private. List.Contains uses default string equality, so the match is exact and
      // case-sensitive.
      return Instance._gapTaskNames.Contains ( taskName );
    }
    /// <summary>
    /// Checks if the input param is an valid Rapid Identifier.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public ValidIdentifierResult IsValidRapidIdentifier ( string name )
    {
      // Reserved words, don't touch..
      if ( Rapid.IsReservedWord ( name ) )
      {
        // Checked before the syntax test, so a reserved word reports ReservedWord even though it
        // would otherwise be a well-formed identifier.
        return ValidIdentifierResult.ReservedWord;
      }

      // Maps the Dcl result onto this namespace's enum; any value not listed here becomes Unknown.
      switch ( Rapid.IsValidIdentifier ( name ) )
      {
        case Dcl.Rapid.ValidIdentifierResult.Valid:
          return ValidIdentifierResult.OK;
        case Dcl.Rapid.ValidIdentifierResult.EmptyString:
          return ValidIdentifierResult.Empty;
        case Dcl.Rapid.ValidIdentifierResult.InvalidCharacter:
          return ValidIdentifierResult.InvalidChar;
        case Dcl.Rapid.ValidIdentifierResult.TooManyCharacters:
          return ValidIdentifierResult.TooManyChars;
        default:
          return ValidIdentifierResult.Unknown;
      }

    }

    public string GetValidDeclaringModule ( string suggestedUrl )
    {
      string result = string.Empty;
      try
      {
        // A url that does not already contain the controller url gets it prefixed with a slash, so
        // both forms go through the same splitting below.
        string url = suggestedUrl.IndexOf ( DclBase.ControllerUrl ) == -1 ? DclBase.ControllerUrl + "/" + suggestedUrl : suggestedUrl;
        // Stripping outer slashes keeps Split from giving an empty first or last segment; a
        // doubled inner slash would still give an empty entry.
        string trimmedUrl = url.Trim ( new char[] { '/' } );
        string taskDataModuleRoutineUrl, taskModuleUrl;
        string[] urlParts = trimmedUrl.Split ( new char[] { '/' } );
        if ( urlParts.Length >= 4 )
        {
          // Segments 1 to 3, without the leading segment, name the symbol whose module is checked.
          // If that module is neither read-only nor view-only, the whole url is returned
          // unchanged.
          taskDataModuleRoutineUrl = string.Format ( "{0}/{1}/{2}", urlParts[1], urlParts[2], urlParts[3] );
          using ( Rapid rapid = new Rapid () )
          {
            ModuleInfo modInfo = new ModuleInfo ( rapid.GetRobSymbolDynamic ( taskDataModuleRoutineUrl ) );
            if ( !modInfo.IsReadOnly && !modInfo.IsViewOnly )
            {
              result = url;
            }
          }
        }

        // Fallback when there are fewer than four segments or the module was not writeable: search
        // the module built from segments 0 to 2 for the first writeable module.
        if ( result == string.Empty && urlParts.Length >= 3 )
        {
          taskModuleUrl = string.Format ( "/{0}/{1}/{2}", urlParts[0], urlParts[1], urlParts[2] );
          result = GetFirstValidWriteableModule ( taskModuleUrl );
        }
      }
      catch ( GeneralException e )
      {
        ExceptionHelp.ReThrowException ( this, "GetValidDeclaringModule", e );
      }
      catch ( System.Exception e )
      {
        ExceptionHelp.GenerateException ( this, "GetValidDeclaringModule", e );
      }

      return result;
    }

    public bool ProcedureExistsInTask ( string taskName, string procName )
    {
      string moduleName;

      // Splits a possibly module-qualified name. procName is overwritten with the bare routine
      // name, and a null or empty moduleName sends the overload below to a task-wide search.
      ProductionManagerData.IsLocalProcName ( procName, out moduleName, out procName );

      return ProcedureExistsInTask ( taskName, moduleName, procName );
    }

    /// <summary>
    /// With a module name, only that module is searched. Without one, a global procedure of that
    /// name anywhere in the task counts.
    /// </summary>
    bool ProcedureExistsInTask ( string taskName, string moduleName, string routineName )
    {
      bool result = false;
      try
      {
        using ( Controllers.Controller c = new Controllers.Controller () )
        {
          // retrieve the specified task
          using ( Controllers.RapidDomain.Task t = c.Rapid.GetTask ( taskName ) )
          {
            // module is defined.. dont allow user to choose route in another module
            if ( !string.IsNullOrEmpty ( moduleName ) )
            {
              using ( Controllers.RapidDomain.Module m = t.GetModule ( moduleName ) )
              {
                if ( m == null )
                {
                  // Returning inside the using blocks still disposes the module, task and
                  // controller.
                  return false;
                }
                using ( Controllers.RapidDomain.Routine r = m.GetRoutine ( routineName ) )
                {
                  return r != null;
                }
              }
            }
            else // Find the module
            {
              // Search settings: global procedure symbols only, searched recursively by block. A
              // local procedure in another module is therefore not reported as existing.
              Controllers.RapidDomain.RapidSymbolSearchProperties rsp = Controllers.RapidDomain.RapidSymbolSearchProperties.CreateDefault ();
              rsp.GlobalRapidSymbol = true;
              rsp.IsInUse = false;
              rsp.LocalRapidSymbol = false;
              rsp.Recursive = true;
              rsp.SearchMethod = Controllers.RapidDomain.SymbolSearchMethod.Block;
              rsp.SymbolType = Controllers.RapidDomain.SymbolTypes.Procedure;
              Controllers.RapidDomain.RapidSymbol[] syms = t.SearchRapidSymbol ( rsp, string.Empty, routineName );
              result = syms.Length > 0;

              // Clean up the mess..
              foreach ( Controllers.RapidDomain.RapidSymbol sym in syms )
              {
                // The count is taken before disposal, so disposing the symbols does not affect the
                // result.
                sym.Dispose ();
              }
            }
          }
        }
      }
      catch ( GeneralException e )
      {
        ExceptionHelp.ReThrowException ( this, "RoutineExistsInTask", e );
        // Reached only if the helper returns instead of throwing; the result is then reported as
        // not found.
        result = false;
      }
      catch ( System.Exception e )
      {
        ExceptionHelp.GenerateException ( this, "RoutineExistsInTask", e );
        result = false;
      }

      return result;
    }

    public void WriteNextProcAndTaskList ( PartData partData, int[] indexes )
    {

      //Setup rapid data
      bool init = false;
      // The written record always asks for the Startup procedure type with init false. For path
      // "P1", the value string is ["P1",n,FALSE], where n is the integer value of ProcType.Startup
      // and bool.ToString gives "False" before ToUpper.
      int next = (int) Gap.ProcType.Startup;

      Controllers.RapidDomain.RapidData nextProc = null;
      Controllers.RapidDomain.RapidData taskList = null;

      // Created outside the try block, so the finally block can dispose it unconditionally; if
      // construction itself fails, there is nothing to dispose.
      Controllers.Controller c = new Controllers.Controller ();

      try
      {
        // create the value string for taskProcName
        string taskProcName = "[" +
                                   '\"' + partData.PathProcName + '\"' + ',' +
                                   next.ToString () + ','
                                   + init.ToString ().ToUpper () + "]";

        // create the value string for tasklist
        string tasklistName = '\"' + partData.TaskList + '\"';

        // Read, fill and write of one element selected by indexes. Other elements of GapNextProc
        // and GapCurrTaskList are left as they were.
        nextProc = c.Rapid.GetRapidData ( new string[] { "GapNextProc" } );
        Controllers.RapidDomain.IRapidData dti = nextProc.ReadItem ( indexes );
        dti.FillFromString ( taskProcName );
        nextProc.WriteItem ( dti, indexes );

        taskList = c.Rapid.GetRapidData ( new string[] { "GapCurrTaskList" } );
        dti = taskList.ReadItem ( indexes );
        dti.FillFromString ( tasklistName );
        taskList.WriteItem ( dti, indexes );
      }
      catch ( System.Exception e )
      {
        // Failures are only traced, so the caller gets no sign that either value was not written.
        ExceptionHelp.TraceHandledSystemExceptions ( this, "WriteNextProcAndTaskList", e );
      }
      finally
      {
        if ( nextProc != null )
        {
          nextProc.Dispose ();
        }
        nextProc = null;
        if ( taskList != null )
        {
          taskList.Dispose ();
        }
        taskList = null;
        c.Dispose ();
      }
    }

    /// <summary>
    /// Returns true unless some procedure was kept because other data in a task still refers to it.
    /// Dynamic procedure names never remove a routine and never set false.
    /// </summary>
    public bool RemoveDataAndProc ( IProductionManagerData data, bool force )
    {
      List<TextPos> undoTextPosList = new List<TextPos> ();
      List<string> undoBufferList = new List<string> ();
      bool notRemovedProc = true;
      try
      {
        string[] taskListItems = data.TaskListItems;
        string procNameToRemove = null;
        RapidDataInfo rapinfo = null;
        foreach ( string taskName in taskListItems )
        {
          TaskInfo taskInfo = new TaskInfo ( taskName );
          // In the data's own task, the in-memory data is used. Other tasks are looked up by the
          // same symbol name and data type, and the first match wins.
          if ( taskName == data.RapidDataInfo.TaskName )
          {
            rapinfo = data.RapidDataInfo;
            procNameToRemove = data.ProcName;
          }
          else
          {
            IProductionManagerData[] pmdatas = GetProductionManagerData ( taskName, data.RapidDataInfo.Name, null, data.RapidDataInfo.DataType );
            if ( pmdatas.Length > 0 )
            {
              rapinfo = pmdatas[0].RapidDataInfo;
              procNameToRemove = pmdatas[0].ProcName;
            }
            else
            {
              rapinfo = null;
              procNameToRemove = null;
            }
          }

          // A task with no matching data is skipped without an undo entry.
          if ( rapinfo != null )
          {
            ModuleInfo modInfo = new ModuleInfo ( rapinfo.ModuleName, taskInfo );
            using ( Module module = new Module ( modInfo ) )
            {
              TextPos undoTextPos;
              string undoBuffer;

              // The declaration is deleted before the usage check below, so the controller read at
              // that point no longer counts this data as a user of the procedure.
              RemoveDataDeclaration ( rapinfo, force, out undoTextPos, out undoBuffer );

              // Declaration and routine undo entries are appended as pairs of position and text at
              // the same index, which the reverse replay below relies on.
              undoTextPosList.Add ( undoTextPos );
              undoBufferList.Add ( undoBuffer );

              if ( !ProductionManagerData.IsDynamicProcName ( data.PathProcName ) )
              {
                // Only remove routine if it is no longer used (we might be removing disable run module or part data or deleting the data AND the proc)
                if ( GetProductionManagerData ( taskName, null, procNameToRemove, data.RapidDataInfo.DataType ).Length == 0 )
                {
                  RoutineInfo routineInfo = new RoutineInfo ( procNameToRemove, modInfo );
                  RemoveRoutine ( routineInfo, module, force, out undoTextPos, out undoBuffer );

                  undoTextPosList.Add ( undoTextPos );
                  undoBufferList.Add ( undoBuffer );
                }
                else
                {
                  notRemovedProc = false;
                }
              }
            }
          }
        }
      }
      catch ( GeneralException e )
      {
        ReturnCodeRobAPI returnCode = (ReturnCodeRobAPI) e.HResult;
        if ( returnCode == ReturnCodeRobAPI.UnableToOpenFile )
        {
          // Only UnableToOpenFile triggers undo. The entries are replayed last-first, so the most
          // recent edit is restored before earlier ones; other error codes go straight to the
          // rethrow.
          for ( int i = undoTextPosList.Count - 1; i >= 0; --i )
          {
            UndoRapidAction ( undoTextPosList[i], undoBufferList[i] );
          }
        }
        ExceptionHelp.ReThrowException ( this, "RemoveDataAndProc", e );
      }
      catch ( System.Exception e )
      {
        ExceptionHelp.GenerateException ( this, "RemoveDataAndProc", e );
      }

      return notRemovedProc;
    }

    /// <summary>
    /// Reads every global, non-array symbol of dataType from the task's #SYS module. With a
    /// symbolName, only that name is kept, whatever its title. Without one, only entries whose
    /// ProcTitle equals procTitle are kept. For example, (task, null, "Weld", "partdata") returns
    /// every global partdata titled Weld. Any failure is caught below, so callers get a possibly
    /// empty array and no exception.
    /// </summary>
    public IProductionManagerData[] GetProductionManagerData ( string taskName, string symbolName, string procTitle, string dataType )
    {
      List<IProductionManagerData> pmCollector = new List<IProductionManagerData> ();

      RapidDataInfoCollection rdic = null;
      string sysPath = "";
      IProductionManagerData procData = null;
      bool noSymbolNameDefined = string.IsNullOrEmpty ( symbolName );

      try
      {
        using ( Controller c = new Controller () )
        {
          using ( RapidDataBrowser rdb = new RapidDataBrowser () )
          {
            try
            {
              sysPath = c.Name + "/RAPID/" + taskName + "/#SYS";
              rdic = rdb.GetRapidData ( sysPath, dataType, true, true, SymbolSearchMethod.TaskModule );

              foreach ( RapidDataInfo rdi in rdic )
              {
                if ( !rdi.IsArray && !rdi.IsLocal )
                {
                  if ( noSymbolNameDefined || symbolName == rdi.Name )
                  {

                    // The current value text is split into sub-values and stripped of quotes
                    // before being handed to the PartData or MenuData constructor.
                    string partDataValue = rdb.ReadCurrentValue ( rdi );
                    string[] values;
                    StringHelper.GetSubValues ( partDataValue, out values );
                    values = StringHelper.TrimArrayQuotes ( values );
                    if ( rdi.DataType == "partdata" )
                    {
                      procData = new PartData ( taskName, values );
                    }
                    else if ( rdi.DataType == "menudata" )
                    {
                      procData = new MenuData ( taskName, values );
                    }
                    procData.RapidDataInfo = rdi;
                    // if name and procTitle is same or If there is no symbol name AND no proc title..
                    if ( !noSymbolNameDefined || procData.ProcTitle == procTitle )
                    {
                      pmCollector.Add ( procData );
                    }
                  }
                }
              }
            }
            catch ( GeneralException ge )
            {
              ReturnCodeRobAPI rc = (ReturnCodeRobAPI) ge.HResult;
              // Only this not-found code is treated as an empty result here; other codes are
              // rethrown and then caught and traced by the outer catch.
              if ( (int) rc == RapidDataSearchNotFoundCode )
              {
                ExceptionHelp.TraceHandledSystemExceptions ( this, "GetRapidData", ge );
              }
              else
              {
                ExceptionHelp.ReThrowException ( this, "GetRapidData", ge );
              }
            }
          }
        }
      }
      catch ( System.Exception e )
      {
        ExceptionHelp.TraceHandledSystemExceptions ( this, "GetPartData", e );
      }

      return pmCollector.ToArray ();
    }

    /// <summary>
    /// Checks the validity between the supplied data parts and its tasklist.
    /// It tries to verify that all its parts exists, if not this method returns an
    /// collection of errors found in the attempt.
    /// </summary>
    /// <param name="sendingTaskName"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    public bool CrossCheckProc ( string sendingTaskName, IProductionManagerData data )
    {
      CrossCheckList notImpl;

      // The detail list is discarded; callers of this overload get only the pass or fail result.
      return CrossCheckProc ( sendingTaskName, data, null, out notImpl );

    }
    /// <summary>
    /// Checks the validity between the supplied data parts and its tasklist.
    /// It tries to verify that all its parts exists, if not this method returns an
    /// collection of errors found in the attempt.
    /// </summary>
    /// <param name="sendingTaskName"></param>
    /// <param name="data"></param>
    /// <param name="result"></param>
    /// <returns></returns>
    public bool CrossCheckProc ( string sendingTaskName, IProductionManagerData data, out CrossCheckList result )
    {
      return CrossCheckProc ( sendingTaskName, data, null, out result );
    }
    /// <summary>
    /// Checks the validity between the supplied data parts and its tasklist.
    /// It tries to verify that all its parts exists, if not this method returns an
    /// collection of errors found in the attempt.
    /// </summary>
    /// <param name="sendingTaskName"></param>
    /// <param name="data"></param>
    /// <param name="onDataModifier">An delegate method which in a userfriendly way should be able to modify the data to be written.</param>
    /// <param name="result"></param>
    /// <returns></returns>
    public bool CrossCheckProc ( string sendingTaskName, IProductionManagerData data, OnDataModifier onDataModifier, out CrossCheckList result )
    {
      // Starts as passing and is cleared by any failed task. The result list still gets one item
      // per task, so callers can see which tasks lack data or a procedure.
      bool success = true;
      result = new CrossCheckList ();
      try
      {
        // with a pathproc data path must be defined in all of the task in the tasklist.
        if ( data.PathProcName != "" )
        {
          // For example, with data sent from T_ROB1 and TaskListItems {T_ROB1, T_ROB2} where
          // T_ROB2 lacks the data, the result has two items. The second has null Data and
          // ProcExists false, and the method returns false.
          foreach ( string taskName in data.TaskListItems )
          {
            IProductionManagerData dataToCheck;
            if ( taskName == sendingTaskName )
            {
              dataToCheck = data;
            }
            else
            {
              IProductionManagerData[] tmpPmdata = GetProductionManagerData ( taskName, data.RapidDataInfo.Name, null, data.RapidDataInfo.DataType );
              if ( tmpPmdata.Length > 0 )
              {
                dataToCheck = tmpPmdata[0];
              }
              else
              {
                dataToCheck = null;
              }
            }

            if ( dataToCheck != null )
            {
              if ( onDataModifier != null )
              {
                // The modifier runs before the existence check, so a changed PathProcName is what
                // gets checked and what the item carries.
                onDataModifier ( taskName, dataToCheck );
              }
              CrossCheckItem item = new CrossCheckItem ( taskName, dataToCheck );
              result.Add ( item );
              // ok, exits
              if ( ProductionManagerData.IsDynamicProcName ( data.PathProcName ) )
              {
                if ( !FileUtilities.Instance.DynamicProcExists ( dataToCheck.PathProcName ) )
                {
                  success = false;
                }
                else
                {
                  item.ProcExists = true;
                }
              }
              else if ( !ProcedureExistsInTask ( taskName, dataToCheck.PathProcName ) )
              {
                success = false;
              }
              else
              {
                item.ProcExists = true;
              }
            }
            else
            {
              success = false;
              result.Add ( new CrossCheckItem ( taskName, null, false ) );
            }
          }
        }
        // ok, minor check.. move on.
        else
        {
          // Without a path procedure nothing is verified. Each listed task, or only the sending
          // task when the list is empty or names only that task, is marked as existing.
          if ( data.TaskList == "" || data.TaskList == sendingTaskName )
          {
            result.Add ( new CrossCheckItem ( sendingTaskName, data, true ) );
          }
          else
          {
            foreach ( string taskName in data.TaskListItems )
            {
              result.Add ( new CrossCheckItem ( taskName, data, true ) );
            }
          }
          success = true;
        }
      }
      catch ( System.Exception )
      {
        // A controller error leaves the check unproven, so the data does not pass.
        success = false;
      }

      return success;
    }
    /// <summary>
    /// Returns the task index from the configurated part and menu data. 
    /// If part or menu data doesn't exist, or other problems the value returned is -1
    /// </summary>
    /// <param name="taskName"></param>
    /// <returns></returns>
    public int GetTaskIndex ( string taskName )
    {
      int taskIndex = -1;
      try
      {
        using ( RapidDataBrowser rdb = new RapidDataBrowser () )
        {
          // GAP_TASK_NO is read from the task's #SYS module, and its text value is parsed as an
          // integer.
          RapidDataInfo pathInfo = RapidDataInfo.CreateFromUrl ( "RAPID/" + taskName + "/#SYS/GAP_TASK_NO" );
          string idx = rdb.ReadCurrentValue ( pathInfo );
          // Text that is not a valid integer throws here and goes to GenerateException, not to the
          // -1 path.
          taskIndex = Convert.ToInt32 ( idx );
        }
      }
      catch ( GeneralException ge )
      {
        ReturnCodeRobAPI rc = (ReturnCodeRobAPI) ge.HResult;
        // Only a missing symbol maps to -1. Other controller errors go through the rethrow helper,
        // which the constructor's scan catches per task.
        if ( rc == ReturnCodeRobAPI.RapidNonExist )
        {
          taskIndex = -1;
        }
        else
        {
          ExceptionHelp.ReThrowException ( this, "GetTaskIndex", ge );
        }
      }
      catch ( System.Exception e )
      {
        ExceptionHelp.GenerateException ( this, "GetTaskIndex", e );

      }
      return taskIndex;
    }


    /// <summary>
    /// Returns the first module compliant with the criterias (not in use, is defined)
    /// </summary>
    /// <param name="taskUrl"></param>
    /// <returns></returns>
    string GetFirstValidWriteableModule ( string taskUrl )
    {
      // Makes two passes over the task's modules: the first writeable Normal module wins, and only
      // when there is none is the first writeable Program module taken. Returns an empty string
      // when neither exists.
      string result = string.Empty;

      try
      {
        RobSymbolDynamic[] searchResult;
        using ( Rapid rapid = new Rapid () )
        {
          SearchPropertiesLimited searchProps;

          searchProps.Method = SymbolSearchMethod.TaskModule;
          searchProps.Line = 0;
          searchProps.Column = 0;
          searchProps.StackFrame = 0;
          // Non-recursive and limited to task modules, so only modules directly in the given task
          // url are listed.
          searchProps.Recursive = false;
          searchProps.OnlyUsed = false;
          searchProps.AliasEqualToBase = false;
          searchProps.EqualInReferenceContext = true;
          searchProps.ReadOnly = true;
          searchProps.ReadWrite = true;
          searchProps.LoopVariable = false;
          searchProps.Builtin = true;
          searchProps.Installed = true;
          searchProps.LocalVisibility = true;
          searchProps.GlobalVisibility = true;
          searchProps.Output = SymbolSearchOutput.All;
          searchProps.Types = SymbolType.RapidModule;

          searchResult =
          rapid.SearchSymbolsAndGetProperties ( searchProps, string.Empty, string.Empty, taskUrl );

          foreach ( RobSymbolDynamic rsd in searchResult )
          {
            if ( rsd.Type == SymbolType.RapidModule )
            {
              ModuleInfo mi = new ModuleInfo ( rapid.GetRobSymbolDynamic ( rsd.Url ) );
              if ( mi.Type == ModuleType.Normal )
              {
                if ( !mi.IsReadOnly && !mi.IsViewOnly )
                {
                  result = mi.Url;
                  break;
                }
              }
            }
          }
          if ( result == string.Empty )
          {
            foreach ( RobSymbolDynamic rsd in searchResult )
            {
              if ( rsd.Type == SymbolType.RapidModule )
              {
                ModuleInfo mi = new ModuleInfo ( rapid.GetRobSymbolDynamic ( rsd.Url ) );
                if ( mi.Type == ModuleType.Program )
                {
                  if ( !mi.IsReadOnly && !mi.IsViewOnly )
                  {
                    result = mi.Url;
                    break;
                  }
                }
              }
            }
          }
        }
      }
      catch ( GeneralException ge )
      {
        ExceptionHelp.ReThrowException ( this, "GetFirstValidWriteableModule", ge );
      }
      catch ( System.Exception e )
      {
        ExceptionHelp.GenerateException ( this, "GetFirstValidWriteableModule", e );
      }
      return result;
    }

    void RemoveDataDeclaration ( RapidDataInfo rdi, bool force, out TextPos undoTextPos, out string undoBuffer )
    {
      undoTextPos = null;
      undoBuffer = null;
      try
      {
        TextPos endRow;
        TaskInfo taskInfo = new TaskInfo ( rdi.TaskName );
        ModuleInfo moduleInfo = new ModuleInfo ( rdi.ModuleName, taskInfo );
        using ( Module module = new Module ( moduleInfo ) )
        {
          // The declaration text is captured before the data is deleted, so the undo buffer holds
          // the declaration as it was.
          module.GetSymbolDeclaration ( rdi.Url, out undoTextPos, out endRow );
          // Widened to the same start-column 1, end-column -1 span that RemoveRoutine uses for
          // whole rows.
          undoTextPos.StartColumn = 1;
          undoTextPos.EndColumn = -1;
          undoBuffer = module.GetText ( undoTextPos.StartRow, undoTextPos.EndRow );
        }

        using ( RapidData myData = new RapidData ( rdi ) )
        {
          myData.Delete ( force ); // remove the gap_data_type..
        }
      }
      catch ( GeneralException e )
      {
        ReturnCodeRobAPI returnCode = (ReturnCodeRobAPI) e.HResult;
        // No errors and do nothing if not found
        if ( returnCode == ReturnCodeRobAPI.RapidNonExist )
        {
          // Missing data is not an error. The out values may be null, and the caller still records
          // them as an undo pair.
          return;
        }
        ExceptionHelp.ReThrowException ( this, "RemoveDataDeclaration", e );
      }
      catch ( System.Exception e )
      {
        ExceptionHelp.GenerateException ( this, "RemoveDataDeclaration", e );
      }
    }

    void RemoveRoutine ( RoutineInfo routineInfo, Module module, bool force, out TextPos undoTextPos, out string undoBuffer )
    {
      undoTextPos = null;
      undoBuffer = null;
      try
      {
        using ( Routine routine = new Routine ( routineInfo, module ) )
        {
          // The routine's rows are taken whole, from column 1 of its first row to the -1 end
          // column of its last row, and then replaced by empty text.
          TextPos tp = new TextPos ( routine.TextPos.StartRow, 1, routine.TextPos.EndRow, -1 );
          // Undo position collapsed to the routine's first row and column, so UndoRapidAction
          // reinserts the saved rows at that point.
          undoTextPos = new TextPos ( routineInfo.ModuleInfo, tp.StartRow, 1, tp.StartRow, 1 );
          undoBuffer = module.GetText ( tp );
          if ( force )
          {
            // force selects QueryMode.Force; otherwise the default SetText query mode applies.
            module.SetText ( tp, string.Empty, ReplaceMode.FullRows, QueryMode.Force );
          }
          else
          {
            module.SetText ( tp, string.Empty, ReplaceMode.FullRows );
          }
        }
      }
      catch ( GeneralException e )
      {
        ExceptionHelp.ReThrowException ( this, "RemoveRoutine", e );
      }
      catch ( System.Exception e )
      {
        ExceptionHelp.GenerateException ( this, "RemoveRoutine", e );
      }
    }

    void UndoRapidAction ( TextPos textPos, string undoBuffer )
    {
      try
      {
        using ( Module module = new Module ( textPos.ModuleInfo ) )
        {
          // The buffer is inserted at the saved position with QueryMode.Force.
          module.SetText ( textPos, undoBuffer, ReplaceMode.Insert, QueryMode.Force );
        }
      }
      catch ( GeneralException e )
      {
        ExceptionHelp.ReThrowException ( this, "UndoRapidAction", e );
      }
      catch ( System.Exception e )
      {
        ExceptionHelp.GenerateException ( this, "UndoRapidAction", e );
      }
    }
  }
}
