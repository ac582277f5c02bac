/*
 * Answers permission questions against the robot controller's authorization system and starts test
 * or debug runs of a part by writing per-task RAPID data and I/O signals. Each public method opens
 * its own Controller and disposes it before returning, so no connection state is kept between
 * calls. Callers reach the methods through the static Instance, since the constructor is private.
 * ExecuteTestPart first writes the next procedure and task list for every task that takes part in
 * the part's task list, then calls LaunchTestPartIO, which drives each task's command signals.
 * Errors in the test-part path are traced and swallowed rather than thrown.
 */
using System;
using DRAVEVIO.Robotics.Controllers;
using Controller = DRAVEVIO.Robotics.Controllers.Controller;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Processes.ProductionManager;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Processes.Gap
{
    public sealed class ControllerUtilities
    {
        /// <summary>
        /// Private, so the only instance is the static Instance field.
        /// </summary>
        private ControllerUtilities()
        {
        }

        /// <summary>
        /// Convenience overload for callers that only need the yes/no answer; the level string
        /// reported through value is discarded.
        /// </summary>
        public bool CheckAppGrant(PMAppGrants grant)
        {
            string value = string.Empty;
            return CheckAppGrant(grant, out value);
        }

        /// <summary>
        /// Full access short-circuits every other check and reports value "255". Otherwise the
        /// answer needs both the controller grants listed for that case and the application grant
        /// named by the enum member's text; for example, PM_EDIT_PARTS checks a grant named
        /// "PM_EDIT_PARTS". An enum member without a case leaves checkGrant false, so it is
        /// refused.
        /// </summary>
        public bool CheckAppGrant(PMAppGrants grant, out string value)
        {
            bool granted = false;
            bool checkGrant = false;
            value = string.Empty;
            using (Controller con = new Controller())
            {
                granted = con.AuthorizationSystem.CheckDemandGrant(Grant.FullAccess);

                if (granted)
                {
                    checkGrant = true;
                    value = "255";
                }
                else
                {
                    switch (grant)
                    {
                        case PMAppGrants.PM_RUNMENUUSERLEV:
                            {
                                // Only this case passes value by ref, so it alone can report a
                                // level other than empty. Because && short-circuits, value stays
                                // empty when the RAPID data or I/O grant is missing.
                                checkGrant = con.AuthorizationSystem.CheckDemandGrant(Grant.ModifyRapidDataValue) &&
                                                    con.AuthorizationSystem.CheckDemandGrant(Grant.WriteIO) &&
                                                    con.AuthorizationSystem.CheckDemandGrant(grant.ToString(), ref value);
                                break;
                            }
                        case PMAppGrants.PM_EDIT_MENUS:
                            {
                                checkGrant = con.AuthorizationSystem.CheckDemandGrant(Grant.EditRapidModule) &&
                                                con.AuthorizationSystem.CheckDemandGrant(grant.ToString());
                                break;
                            }
                        case PMAppGrants.PM_EDIT_PARTS:
                            {
                                checkGrant = con.AuthorizationSystem.CheckDemandGrant(Grant.EditRapidModule) &&
                                                con.AuthorizationSystem.CheckDemandGrant(grant.ToString());
                                break;
                            }
                        case PMAppGrants.PM_SEL_PARTS:
                            {
                                checkGrant = con.AuthorizationSystem.CheckDemandGrant(Grant.ModifyRapidDataValue) &&
                                                    con.AuthorizationSystem.CheckDemandGrant(grant.ToString());
                                break;
                            }
                        case PMAppGrants.PM_DBG_PARTS:
                            {
                                checkGrant = con.AuthorizationSystem.CheckDemandGrant(Grant.ModifyRapidDataValue) &&
                                                    con.AuthorizationSystem.CheckDemandGrant(Grant.WriteIO) &&
                                                    con.AuthorizationSystem.CheckDemandGrant(grant.ToString());
                                break;
                            }
                        // Seam display and skip share one rule: both need permission to modify
                        // RAPID positions.
                        case PMAppGrants.PM_SEAMDISP:
                        case PMAppGrants.PM_SKIP:
                            {
                                checkGrant = con.AuthorizationSystem.CheckDemandGrant(Grant.ModifyRapidPosition) &&
                                    con.AuthorizationSystem.CheckDemandGrant(grant.ToString());
                                break;
                            }
                    }
                }
            }
            return checkGrant;
        }

        /// <summary>
        /// Checks a single controller grant on a fresh connection, with no full-access shortcut.
        /// </summary>
        public bool CheckControllerGrant(Grant grant)
        {
            bool granted = false;
            using (Controller myController = new Controller())
            {
                granted = myController.AuthorizationSystem.CheckDemandGrant(grant);
            }
            return granted;
        }

        public bool CheckControllerGrants()
        {
            bool granted = false;
            using (Controller myController = new Controller())
            {
                // granted starts false, so the || adds nothing. The result is true only when both
                // WriteIO and ModifyRapidDataValue are granted.
                granted = granted ||
                            (
                                myController.AuthorizationSystem.CheckDemandGrant(Grant.WriteIO) &&
                                myController.AuthorizationSystem.CheckDemandGrant(Grant.ModifyRapidDataValue)
                            );
            }
            return granted;
        }

        /// <summary>
        /// Prepares and starts a test run of partData as seen from taskName. Each write targets one
        /// task, because WriteNextProcAndTaskList is given a one-element task index array that is
        /// reused for every call.
        /// </summary>
        public void ExecuteTestPart(PartData partData, string taskName)
        {
            try
            {
                int[] gapTasks = new int[1];
                
                // If the task selected for TestPart/DebugPart is the same as the Partdata tasklist.
                if (partData.TaskList == taskName)
                {
                    // In this branch only the matching task is written; the entries of
                    // TaskListItems are not visited here.
                    gapTasks[0] = RapidUtilities.Instance.GetTaskIndex(taskName);
                    RapidUtilities.Instance.WriteNextProcAndTaskList(partData, gapTasks);
                }
                // if the task selected for TestPart/DebugPart is not the same as the Partdata tasklist.
                else
                {
                    string[] tasklistitems = partData.TaskListItems;

                    for (int i = 0; i < tasklistitems.Length; i++)
                    {
                        // If one of the tasks in the tasklist matches then update the NextProc and TestPart
                        // flag for that task.
                        if (tasklistitems[i] == taskName)
                        {
                            gapTasks[0] = RapidUtilities.Instance.GetTaskIndex(taskName);
                            RapidUtilities.Instance.WriteNextProcAndTaskList(partData, gapTasks);
                        }
                        // Else find the other tasks participating in the tasklist and update the NextProc 
                        // and TestPart flag for those tasks.
                        else 
                        {
                            // Each other task in the list holds its own partdata of the same name.
                            // The first match is written for that task, and a task with no match
                            // is skipped without error.
                            IProductionManagerData[] pml = RapidUtilities.Instance.GetProductionManagerData(tasklistitems[i],
                                                                                                    partData.RapidDataInfo.Name,
                                                                                                    null,
                                                                                                    "partdata");
                            if (0 < pml.Length)
                            {
                                PartData pDataOffLine = pml[0] as PartData;

                                gapTasks[0] = RapidUtilities.Instance.GetTaskIndex(tasklistitems[i]);
                                RapidUtilities.Instance.WriteNextProcAndTaskList(pDataOffLine, gapTasks);
                            }
                        }
                    }
                }
                // Signals are driven for every task in the list, even in the single-task branch
                // above. Station 0 is harmless here because LaunchTestPartIO uses station only for
                // the two debug types, not for TestPart.
                Instance.LaunchTestPartIO(partData.TaskListItems, DebugPartType.TestPart, 0);
            }
            catch (Exception e)
            {
                // A failure part way through the task list is only traced, so some tasks may
                // already have received their next procedure.
                ExceptionHelp.TraceHandledSystemExceptions(this, "ExecuteTestPart", e);
            }
        }

        /// <summary>
        /// For each task name, resolves the task index and drives that task's signals, whose names
        /// end in the index minus one; task index 1 uses soGAP_EXTCMD0, soGAP_PART0, soGAP_GO0 and
        /// sgoGAP_NEXTSTN0. The debug types also write nDebugPartType and the target station before
        /// raising the command signals. TestPart only clears the external command. GO is set for
        /// every task.
        /// </summary>
        public void LaunchTestPartIO(string[] taskNames, DebugPartType dbgType, int station)
        {
            int gapTask;
            string gapTaskName;  
            DigitalSignal ExtCmd = null;
            DigitalSignal PartCmd = null;
            DigitalSignal RapidGo = null;
            GroupSignal NextStn = null;
           
            Controller myController = null;
            try
            {
                myController = new Controller();
                

                for (int i = 0; i < taskNames.Length; i++)
                {
                    gapTask = RapidUtilities.Instance.GetTaskIndex(taskNames[i]);
                    gapTaskName = taskNames[i];

                    // The previous task's handles are released before this task's are taken.
                    if (null != ExtCmd)
                        ExtCmd.Dispose();
                    if (null != PartCmd)
                        PartCmd.Dispose();
                    if (null != RapidGo)
                        RapidGo.Dispose();
                    if (null != NextStn)
                        NextStn.Dispose();

                    ExtCmd = (DigitalSignal)myController.IOSystem.GetSignal("soGAP_EXTCMD" + (gapTask - 1));
                    PartCmd = (DigitalSignal)myController.IOSystem.GetSignal("soGAP_PART" + (gapTask - 1));
                    RapidGo = (DigitalSignal)myController.IOSystem.GetSignal("soGAP_GO" + (gapTask - 1));
                    NextStn = (GroupSignal)myController.IOSystem.GetSignal("sgoGAP_NEXTSTN" + (gapTask - 1));

                    if (DebugPartType.DebugAll == dbgType || DebugPartType.DebugToPart == dbgType)
                    {
                        // nDebugPartType lives in the task's #SYS module. It is read, changed as a
                        // Num and written back as a whole value.
                        RapidData data = myController.Rapid.GetRapidData(
                                    new string[] { gapTaskName + "/#SYS", "nDebugPartType" });
                        try
                        {
                            Num val = (Num)data.Value;

                            switch (dbgType)
                            {
                                case DebugPartType.DebugToPart:
                                    // 1 selects debug up to the part and 2 debug all. The default
                                    // case cannot be reached, because the enclosing if admits only
                                    // these two types.
                                    val.FillFromString("1");
                                    break;
                                case DebugPartType.DebugAll:
                                    val.FillFromString("2");
                                    break;
                                default:
                                    val.FillFromString("2");
                                    break;
                            }

                            data.Value = val;
                        }
                        finally
                        {
                            // The RapidData handle is released even when the write fails, and
                            // before the signal writes below.
                            if (null != data)
                            {
                                data.Dispose();
                            }
                        }

                        if (null != NextStn)
                        {
                            // Stations are taken 1-based and written 0-based: station 3 writes
                            // group value 2. The station is in place before ExtCmd and PartCmd are
                            // set.
                            NextStn.GroupValue = (UInt32)(station - 1);
                        }

                        if (null != ExtCmd)
                        {
                            ExtCmd.Set();
                        }

                        if (null != PartCmd)
                        {
                            PartCmd.Set();
                        }
                    }
                    else
                    {
                        if (null != ExtCmd)
                        {
                            // TestPart clears the external command instead of setting it; PartCmd
                            // and NextStn are left untouched.
                            ExtCmd.Reset();
                        }
                    }

                    // Current Production should be in STOP mode when TestPart/DebugPart is executed.
                    if (null != RapidGo)
                    {
                        RapidGo.Set();
                    }

                }
            }
            catch (Exception e)
            {
                // An exception ends the loop, so later tasks get no signals. It is traced, not
                // rethrown.
                ExceptionHelp.TraceHandledSystemExceptions(this, "LaunchTestPartIO", e);
            }
            finally
            {
                // Only the last task's handles remain here; the handles of earlier tasks were
                // disposed inside the loop.
                if (null != ExtCmd)
                {
                    ExtCmd.Dispose();
                    ExtCmd = null;
                }

                if (null != NextStn)
                {
                    NextStn.Dispose();
                    NextStn = null;
                }

                if (null != PartCmd)
                {
                    PartCmd.Dispose();
                    PartCmd = null;
                }

                if (null != RapidGo)
                {
                    RapidGo.Dispose();
                    RapidGo = null;
                }

                if (null != myController)
                {
                    myController.Dispose();
                    myController = null;
                }
            }
        }

        // singleton ControllerUtilities object
        public static readonly ControllerUtilities Instance = new ControllerUtilities();
    }
}
