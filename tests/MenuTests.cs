/*
 * Drives a task's Setup and Service menus through the real view and checks the rules behind them.
 * Start installs and shows TpsViewGapUI on the controller of Harness.NewController. Open then
 * selects a tab and taps the task menu's private Setup or Service button. The tests read the
 * resulting ListView through Rows, or tap a row inside Harness.Trace and search the returned text
 * for "controller:" lines. The rule tests call MenuData, Utilities.MenuDisabledReason and
 * TaskLink.ReadMenuData directly, building menudata values either as PERS declarations in CellData
 * through Declare or as parsed literals through Values.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.StandIn;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using TabControl = DRAVEVIO.Robotics.Tps.Windows.Forms.TabControl;

namespace DRAVEVIO.Robotics.Processes.Gap.Tests
{
    /// <summary>
    /// The Setup and Service menus of a task (MenuControl) and the rules they rest on: MenuData's
    /// parsing and enabling, Utilities.MenuDisabledReason, TaskLink.ReadMenuData and ReturnResult.
    /// </summary>
    public class MenuTests
    {
        #region helpers

        /// <summary>Installs the view on a fresh test controller and shows it.</summary>
        private static Form Start(out TpsViewGapUI view)
        {
            view = new TpsViewGapUI();
            // An out parameter cannot be used inside a lambda, so the view is copied to a local
            // for the traced block.
            TpsViewGapUI installed = view;
            // Install and Activate run under Harness.Trace, and the returned trace is not used.
            Harness.Trace(() =>
            {
                // A failed install stops the test here, before any menu is opened.
                Assert.True(installed.Install(null, null), "install failed");
                installed.Activate();
            });
            // The caller owns the returned form, which is why every test wraps Start in a using
            // block.
            return Harness.Show(view);
        }

        /// <summary>Shows the task's tab and taps its Setup or Service button.</summary>
        private static MenuControl Open(TpsViewGapUI view, int tab, bool service, out TaskMenu taskMenu)
        {
            TabControl tabs = Harness.Find<TabControl>(view);
            tabs.SelectedIndex = tab;
            // DoEvents lets the tab change be handled before the page's TaskMenu is looked up.
            Application.DoEvents();
            taskMenu = Harness.Find<TaskMenu>(tabs.TabPages[tab]);
            // The buttons are private fields of TaskMenu read by reflection; if a name no longer
            // matches, GetField returns null and the GetValue call throws NullReferenceException.
            FieldInfo field = typeof(TaskMenu).GetField(service ? "_servicePicButtonEx" : "_setupPicButtonEx",
                BindingFlags.Instance | BindingFlags.NonPublic);
            Harness.Tap((Control)field.GetValue(taskMenu));
            return Harness.Find<MenuControl>(taskMenu);
        }

        /// <summary>
        /// Renders each row as its text, plus "+icon" when it has an image index and "(off)" when
        /// disabled, joined by "|". For example, a disabled row without an image gives "Change
        /// tip(off)".
        /// </summary>
        private static string Rows(ListView list)
        {
            List<string> rows = new List<string>();
            foreach (Tps.Windows.Forms.ListViewItem item in list.Items)
            {
                rows.Add(item.Text + (item.ImageIndex >= 0 ? "+icon" : "") + (item.Enabled ? "" : "(off)"));
            }
            return string.Join("|", rows.ToArray());
        }

        private static string[] Values(string literal)
        {
            string[] values;
            // Every literal in these tests reaches the MenuData constructor through GetSubValues
            // and then TrimArrayQuotes.
            StringHelper.GetSubValues(literal, out values);
            return StringHelper.TrimArrayQuotes(values);
        }

        private static void Declare(VirtualController controller, string task, string name, string value)
        {
            // Adds a PERS menudata named name to the task's CellData module, where opening the
            // menu or ReadMenuData can pick it up.
            controller.GetTask(task).GetModule("CellData").Declare("PERS", "menudata", name, value, false);
        }

        #endregion

        #region menu jobs

        /// <summary>
        /// service picks the menu and row is the entry tapped. rows is the expected list, written
        /// holds lines that must appear in the tap's trace, and notWritten is one that must not.
        /// </summary>
        [Theory]
        // Setup of T_ROB1: type 1 entries only; "Move both robots home" goes to both tasks.
        [InlineData(false, 2, "Check tool|Clean fixture 2(off)|Move both robots home|With image+icon|No image",
            new[] { "GapNextProc{1} := [\"HomeAll\",1,TRUE]", "GapCurrTaskList{1} := \"T_ROB1:T_ROB2\"",
                "GapNextProc{2} := [\"HomeAll\",1,TRUE]", "GapCurrTaskList{2} := \"T_ROB1:T_ROB2\"",
                "soGAP_EXTCMD0 reset", "soGAP_PART0 reset", "soGAP_GO0 set",
                "soGAP_EXTCMD1 reset", "soGAP_PART1 reset", "soGAP_GO1 set" }, "")]
        // Service of T_ROB1: type 2 entries only, a #text: description shows its text.
        [InlineData(true, 0, "Service|Change tip(off)|With image+icon|No image",
            new[] { "GapNextProc{1} := [\"ServicePos\",2,FALSE]", "GapCurrTaskList{1} := \"T_ROB1\"",
                "soGAP_EXTCMD0 reset", "soGAP_PART0 reset", "soGAP_GO0 set" }, "soGAP_GO1")]
        public void MenuListsTheTasksEntriesAndRunsOneInEveryTaskOfItsList(bool service, int row, string rows,
            string[] written, string notWritten)
        {
            VirtualController controller = Harness.NewController();
            // Type 1 is given to setup entries and 2 to service entries, so both added entries
            // land in the menu being opened.
            string type = service ? "2" : "1";
            Declare(controller, "T_ROB1", "mdWithImage",
                "[\"With image\",\"HOME:/parts/PartA.gif\",\"Img\",3,\"\",255,FALSE," + type + ",255,FALSE,0]");
            Declare(controller, "T_ROB1", "mdNoImage",
                "[\"No image\",\"HOME:/parts/None.gif\",\"NoImg\",3,\"\",255,FALSE," + type + ",255,FALSE,0]");
            TpsViewGapUI view;
            using (Start(out view))
            {
                TaskMenu taskMenu;
                MenuControl menu = Open(view, 0, service, out taskMenu);
                ListView list = Harness.Find<ListView>(menu);
                Assert.Equal(rows, Rows(list));

                // Only the tap is traced, so every written line comes from running the entry and
                // not from opening the menu.
                string trace = Harness.Trace(() => Harness.TapRow(list, row));

                // Only presence is checked, not order. In the setup case each of the two tasks
                // gets its GapNextProc element, its task list and its own EXTCMD, PART and GO
                // signals, numbered by task index.
                foreach (string line in written)
                {
                    Assert.Contains(line, trace);
                }
                // An empty notWritten skips the check, because every string contains the empty
                // string and DoesNotContain would always fail.
                if (notWritten.Length > 0)
                {
                    Assert.DoesNotContain(notWritten, trace);
                }
                // Running an entry closes the menu and removes it from the task menu.
                Assert.True(menu.IsDisposed, "the menu stays open");
                Assert.Null(Harness.Find<MenuControl>(taskMenu));
            }
        }

        [Fact]
        public void CloseLeavesTheMenuWithoutWritingAndShowsTheTaskMenu()
        {
            Harness.NewController();
            TpsViewGapUI view;
            using (Start(out view))
            {
                TaskMenu taskMenu;
                MenuControl menu = Open(view, 0, false, out taskMenu);

                string trace = Harness.Trace(() => Harness.Press(menu, "Close"));

                // No "controller:" line in the trace means Close wrote no data and set no signal.
                Assert.DoesNotContain("controller:", trace);
                Assert.True(menu.IsDisposed, "the menu stays open");
                Assert.Null(Harness.Find<MenuControl>(taskMenu));
                // The task menu's picture buttons are shown again once the menu is gone.
                Assert.NotNull(Harness.Find<Tps.Controls.TpsCtrlPicButtonEx>(taskMenu));
            }
        }

        #endregion

        #region rules

        /// <summary>
        /// tab is also the index in the GO signal name, and signal and value are the change made on
        /// the controller. before and after are the row's enabled state on either side of the
        /// change, and otherThread makes the change from a worker thread.
        /// </summary>
        [Theory]
        // T_ROB1 setup rows: 0 Check tool (stations 1+2), 1 Clean fixture 2 (station 2), 2 Move both
        // robots home (safe position only, tasks T_ROB1:T_ROB2); T_ROB1 is at station 1, at safe.
        [InlineData(0, false, 0, "soGAP_RUNNING0", 0, true, false, false)]
        [InlineData(0, false, 0, "soGAP_READY0", 0, true, false, false)]
        [InlineData(0, false, 0, "soGAP_BLOCK0", 1, true, false, false)]
        [InlineData(0, false, 0, "sgoGAP_STATION0", 2, true, false, false)]
        [InlineData(0, false, 1, "sgoGAP_STATION0", 1, false, true, false)]
        [InlineData(0, false, 2, "soGAP_SAFE0", 0, true, false, false)]
        // Service row 1 Change tip: service position only.
        [InlineData(0, true, 1, "soGAP_SERVICE0", 1, false, true, false)]
        // T_ROB2 setup row 2 Calibrate sensor: highest user level 0.
        [InlineData(1, false, 2, "sgoGAP_USERLEV", 0, false, true, false)]
        // Another task of the entry's task list changes: the entry follows its own task only.
        [InlineData(0, false, 2, "soGAP_RUNNING1", 0, true, true, false)]
        // The controller reports the change on another thread.
        [InlineData(0, false, 0, "soGAP_READY0", 0, true, false, true)]
        public void EntryFollowsItsTasksSignalsWhileTheMenuIsOpen(int tab, bool service, int row, string signal,
            long value, bool before, bool after, bool otherThread)
        {
            VirtualController controller = Harness.NewController();
            TpsViewGapUI view;
            using (Start(out view))
            {
                TaskMenu taskMenu;
                MenuControl menu = Open(view, tab, service, out taskMenu);
                ListView list = Harness.Find<ListView>(menu);
                Assert.Equal(before, list.Items[row].Enabled);

                VSignal vSignal = controller.GetSignal(signal);
                if (otherThread)
                {
                    // The worker sets the signal while the UI thread keeps pumping messages every
                    // 10 ms, so an update the view marshals to the UI thread can be handled while
                    // the worker waits.
                    Thread thread = new Thread(() => vSignal.SetValue(value));
                    thread.Start();
                    while (!thread.Join(10))
                    {
                        Application.DoEvents();
                    }
                }
                else
                {
                    vSignal.SetValue(value);
                }
                // Handles updates posted during SetValue before the row is read.
                Application.DoEvents();

                Assert.Equal(after, list.Items[row].Enabled);
                // The ListViewItem and the MenuData kept in its Tag must agree.
                Assert.Equal(after, ((MenuData)list.Items[row].Tag).Enabled);
                // A tap runs an enabled entry only.
                string trace = Harness.Trace(() => Harness.TapRow(list, row));
                // The GO signal is named by tab, relying on tab n being the task at index n. An
                // entry that is still disabled sets no GO and leaves the menu open.
                Assert.Equal(after, trace.Contains("controller: signal soGAP_GO" + tab + " set"));
                Assert.Equal(after, menu.IsDisposed);
            }
        }

        /// <summary>
        /// Each row gives the task state, then the entry's station, position, allow-after-error
        /// flag and minimum user level, and the reason MenuDisabledReason must return. In the
        /// ValidStation row the task is at station 4 while the entry carries 3; in the UserLevel
        /// row the task has level 5 against an entry minimum of 3.
        /// </summary>
        [Theory]
        [InlineData(false, false, true, false, 1, 0, false, false, 255, 255, false, 255, DisabledMenuReason.Running)]
        [InlineData(true, true, true, false, 1, 0, true, false, 255, 255, false, 255, DisabledMenuReason.BlockAllTasks)]
        [InlineData(false, true, false, false, 1, 0, true, false, 255, 255, false, 255, DisabledMenuReason.Ready)]
        [InlineData(false, true, true, false, 4, 0, true, false, 3, 255, false, 255, DisabledMenuReason.ValidStation)]
        [InlineData(false, true, true, false, 1, 5, true, false, 3, 255, false, 3, DisabledMenuReason.UserLevel)]
        [InlineData(false, true, true, false, 1, 0, false, true, 3, 1, false, 255, DisabledMenuReason.ValidPosition)]
        [InlineData(false, true, true, false, 1, 0, false, true, 3, 2, false, 255, DisabledMenuReason.Unknown)]
        [InlineData(false, true, true, false, 1, 0, false, false, 3, 255, false, 255, DisabledMenuReason.Unknown)]
        // After an error: an entry not allowed then falls through to Unknown, an allowed one is checked on.
        [InlineData(false, true, true, true, 1, 0, true, false, 3, 255, false, 255, DisabledMenuReason.Unknown)]
        [InlineData(false, true, true, true, 1, 0, false, false, 3, 1, true, 255, DisabledMenuReason.ValidPosition)]
        public void MenuDisabledReasonReportsTheFirstFailingCheck(bool block, bool running, bool ready, bool afterError,
            byte station, byte userLevel, bool atSafe, bool atService, byte menuStation, byte menuPosition,
            bool allowAfterError, byte minUserLevel, DisabledMenuReason expected)
        {
            Harness.NewController();
            // The format puts the station in the fourth value, the position in the sixth, TRUE or
            // FALSE for allowAfterError in the seventh and the minimum user level in the ninth;
            // the eighth, the type, is fixed at 1.
            MenuData menu = new MenuData("T_ROB1", Values(string.Format("[\"D\",\"\",\"P\",{0},\"\",{1},{2},1,{3},FALSE,0]",
                menuStation, menuPosition, allowAfterError ? "TRUE" : "FALSE", minUserLevel)));
            TaskState state = new TaskState();
            state.BlockAllTasks = block;
            state.Running = running;
            state.Ready = ready;
            state.AfterError = afterError;
            state.Station = station;
            state.UserLevel = userLevel;
            state.AtSafe = atSafe;
            state.AtService = atService;

            Assert.Equal(expected, Utilities.MenuDisabledReason(state, menu));
        }

        /// <summary>
        /// Each pair is a literal and the ToString it must give. A #text: description is shown as
        /// its text, and booleans print as True or False. A value that does not parse or fit takes
        /// its fallback: 0, 0, False, 1, 255, False and 0 from the fourth value on. The exception
        /// is 4294967296 in the last place, which is held at 4294967295. Five values are enough,
        /// but four make the constructor throw.
        /// </summary>
        [Theory]
        [InlineData("[\"#text:OPTGAP_SERVICE\",\"\",\"P\",3,\"T_ROB1\",2,TRUE,2,7,TRUE,42]",
            "[\"Service\",\"\",\"P\",3,\"T_ROB1\",2,True,2,7,True,42]")]
        [InlineData("[\"D\",\"\",\"P\",x,\"\",y,maybe,z,w,q,-1]",
            "[\"D\",\"\",\"P\",0,\"\",0,False,1,255,False,0]")]
        [InlineData("[\"D\",\"\",\"P\",300,\"\",256,FALSE,1,-1,FALSE,4294967296]",
            "[\"D\",\"\",\"P\",0,\"\",0,False,1,255,False,4294967295]")]
        [InlineData("[\"D\",\"\",\"P\",3,\"\"]",
            "[\"D\",\"\",\"P\",3,\"\",0,False,1,255,False,0]")]
        [InlineData("[\"D\",\"\",\"P\",3]", null)]
        public void FillFromStringTakesTheFallbackOfEachBadOrMissingValue(string literal, string expected)
        {
            Harness.NewController();
            // A null expectation marks a literal the constructor must reject with any exception.
            if (expected == null)
            {
                Assert.ThrowsAny<Exception>(() => new MenuData("T_ROB1", Values(literal)));
                return;
            }
            Assert.Equal(expected, new MenuData("T_ROB1", Values(literal)).ToString());
        }

        /// <summary>
        /// The entry is declared in T_ROB1 with the row's task list and type, and listed says
        /// whether T_ROB1's ReadMenuData returns it. A list naming only T_ROB2 drops it, while a
        /// list that includes T_ROB1 or an empty list keeps it. Type 2 is listed only as Service,
        /// and type 3 not even as Service.
        /// </summary>
        [Theory]
        [InlineData("T_ROB2", 1, MenuDataType.Setup, false)]
        [InlineData("T_ROB2:T_ROB1", 1, MenuDataType.Setup, true)]
        [InlineData("", 2, MenuDataType.Service, true)]
        [InlineData("", 2, MenuDataType.Setup, false)]
        [InlineData("", 3, MenuDataType.Service, false)]
        public void ReadMenuDataKeepsEntriesOfThisTaskAndType(string taskList, int type, MenuDataType menuType, bool listed)
        {
            VirtualController controller = Harness.NewController();
            Declare(controller, "T_ROB1", "mdProbe",
                "[\"Probe\",\"\",\"Probe\",255,\"" + taskList + "\",255,FALSE," + type + ",255,FALSE,0]");
            // ReadMenuData receives the whole link set, with T_ROB1 at index 0 and T_ROB2 at index
            // 1.
            TaskLinks links = new TaskLinks();
            links.Add(new TaskLink("T_ROB1", 0));
            links.Add(new TaskLink("T_ROB2", 1));
            try
            {
                List<MenuData> entries = links["T_ROB1"].ReadMenuData(links, menuType);
                Assert.Equal(listed, entries.Exists(md => md.Description == "Probe"));
            }
            finally
            {
                // The links are disposed in finally, so this runs even when the assertion fails.
                links.Dispose();
            }
        }

        [Fact]
        public void AnEntryMadeFromItsTaskNameAloneTakesATaskLink()
        {
            Harness.NewController();
            // Built from its task name alone, the entry has no values parsed from a literal.
            MenuData entry = new MenuData("T_ROB1");
            TaskLink link = new TaskLink("T_ROB1", 0);
            int changes = 0;
            entry.EnableChanged += sender => changes++;
            try
            {
                // Adding the link raises EnableChanged exactly once, as counted by the handler
                // subscribed before it.
                entry.AddTaskLink(link);
                Assert.Equal(1, changes);
            }
            finally
            {
                entry.Dispose();
                link.Dispose();
            }
        }

        [Fact]
        public void FailedSendSetsTheErrorSignalInsteadOfGo()
        {
            VirtualController controller = Harness.NewController();
            TpsViewGapUI view;
            using (Start(out view))
            {
                TaskMenu taskMenu;
                MenuControl menu = Open(view, 0, false, out taskMenu);
                // Deleting every shared GapNextProc after the menu opens makes writing the entry's
                // procedure fail when its row is tapped.
                foreach (VData data in controller.SharedPers("GapNextProc"))
                {
                    data.Delete();
                }

                string trace = Harness.Trace(() => Harness.TapRow(Harness.Find<ListView>(menu), 0));

                // The failed send sets the task's error signal and never its GO signal.
                Assert.Contains("controller: signal soGAP_ERR0 set", trace);
                Assert.DoesNotContain("soGAP_GO0", trace);
            }
        }

        #endregion
    }
}
