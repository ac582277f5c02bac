/*
 * Exercises the production window of the GAP view against a virtual controller. Most tests create
 * a controller, install and show the view, and tap Production in the task menu. They then change
 * signals, RAPID data, task execution states or emitted interpreter messages, and assert on
 * labels, list items, buttons and popups. Private fields of the windows are read by reflection, so
 * renaming one breaks these tests. The window reacts through posted UI updates, so every change is
 * followed by DoEvents or Pump before the asserts. The host form is disposed in finally so no
 * window outlives its test.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.StandIn;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using PictureBox = DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox;

namespace DRAVEVIO.Robotics.Processes.Gap.Tests
{
    /// <summary>
    /// The production window of task T_ROB1 (opened from its task menu): production state, the
    /// log of interpreter messages, Move PP to main and the status window.
    /// </summary>
    public class ProductionTests
    {
        #region helpers

        /// <summary>
        /// Installs the view, runs the action (if any), taps Production on the first tab and
        /// returns the window.
        /// </summary>
        private static ProductionWindow OpenProduction(out Form host, Action beforeProduction = null)
        {
            // The install result is asserted, so a failed install stops the test here rather than
            // at a missing control later.
            TpsViewGapUI view = new TpsViewGapUI();
            Assert.True(view.Install(null, null), "install failed");
            view.Activate();
            // The caller owns the returned host form and must dispose it.
            host = Harness.Show(view);
            // The action runs after the view is shown but before the window opens. This lets tests
            // check what the window picks up on opening, as opposed to changes it follows later.
            if (beforeProduction != null)
            {
                beforeProduction();
            }
            TaskMenu menu = Harness.Find<TaskMenu>(view);
            // The Production button is taken from the menu's private field and tapped directly,
            // not looked up by its text.
            Harness.Tap(Field<Control>(menu, "_productionPicButtonEx"));
            ProductionWindow window = Harness.Find<ProductionWindow>(menu);
            Assert.NotNull(window);
            return window;
        }

        /// <summary>
        /// A wrong field name makes GetField return null, so GetValue throws
        /// NullReferenceException. A field of another type makes the cast throw.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        private static string Text(Control owner, string label)
        {
            return Field<Label>(owner, label).Text;
        }

        /// <summary>Sets a signal and lets the posted UI updates run.</summary>
        private static void Signal(VirtualController controller, string name, long value)
        {
            // Only one message pass runs here, which is enough for posted updates but not for
            // timer-driven refreshes; those need Pump.
            controller.GetSignal(name).SetValue(value);
            Application.DoEvents();
        }

        /// <summary>Pumps messages (timers included) for about this many milliseconds.</summary>
        private static void Pump(int milliseconds)
        {
            // Sleeping 20 ms between passes lets timers come due. The loop can overrun the limit
            // by about one sleep; Pump(700) gives roughly 35 passes.
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        /// <summary>The shown log messages, newest first.</summary>
        private static string[] Log(ProductionWindow window)
        {
            // The message text is read from the second column (SubItems[1]). An item with fewer
            // than two subitems would throw here.
            ListView list = Field<ListView>(window, "_logListView");
            string[] texts = new string[list.Items.Count];
            for (int i = 0; i < texts.Length; i++)
            {
                texts[i] = list.Items[i].SubItems[1].Text;
            }
            return texts;
        }

        private static void Filter(ProductionWindow window, string item)
        {
            // Picking an item by its text, such as "Right cell", toggles that task in the log's
            // selection, as the log tests show.
            Harness.Press(window, "Task filter");
            Harness.Answer("MenuPopup", item);
        }

        /// <summary>
        /// Depth-first search that returns the first visible control whose runtime type name
        /// matches, or null. The tests use the null result to confirm the status window has gone.
        /// </summary>
        private static Control FindByTypeName(Control root, string typeName)
        {
            foreach (Control child in root.Controls)
            {
                if (child.GetType().Name == typeName && child.Visible)
                {
                    return child;
                }
                Control found = FindByTypeName(child, typeName);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        #endregion

        [Fact]
        public void State3ShowsIndexingStationPartAndCycleTimes()
        {
            VirtualController controller = Harness.NewController();
            Form host;
            ProductionWindow window = OpenProduction(out host);
            try
            {
                // State 3 is set before the station, so the station text must be recomputed when
                // either signal changes. The expected cycle times are not written by this test.
                Signal(controller, "sgoGAP_STATE0", 3);
                Signal(controller, "sgoGAP_STATION0", 1);

                Assert.Equal("Station: moving to 1", Text(window, "_lblAtStation"));
                Assert.Equal("Part: PartA", Text(window, "_lblPart"));
                Assert.Equal("42.5", Text(window, "_lblPartCycleTimeVal"));
                Assert.Equal("41.8", Text(window, "_lblPartCycleTimePrevVal"));
            }
            finally
            {
                host.Dispose();
            }
        }

        [Fact]
        public void WindowOpenedInState3ShowsStationAndPartAtOnce()
        {
            VirtualController controller = Harness.NewController();
            Form host;
            ProductionWindow window = OpenProduction(out host, () =>
            {
                // Both signals are set before the window exists, in the opposite order to the
                // previous test, so the window must read current values when it opens.
                Signal(controller, "sgoGAP_STATION0", 1);
                Signal(controller, "sgoGAP_STATE0", 3);
            });
            try
            {
                Assert.Equal("Station: moving to 1", Text(window, "_lblAtStation"));
                Assert.Equal("Part: PartA", Text(window, "_lblPart"));
            }
            finally
            {
                host.Dispose();
            }
        }

        [Fact]
        public void LogShowsCheckedTasksNewestFirstAndFollowsTheFilter()
        {
            VirtualController controller = Harness.NewController();
            // A fresh tag marks this test's messages, so entries left by earlier tests can be
            // ignored with EndsWith.
            string tag = Guid.NewGuid().ToString("N");
            Form host;
            ProductionWindow window = OpenProduction(out host, () =>
            {
                // Both messages are emitted before the window opens. Only the T_ROB1 one is
                // expected at first, since the window's own task is the only one selected.
                Tpx.Emit("T_ROB1", "left 1 " + tag);
                Tpx.Emit("T_ROB2", "right 1 " + tag);
            });
            try
            {
                Tpx.Emit("T_ROB1", "left 2 " + tag);
                Application.DoEvents();

                string[] log = Log(window);
                // "left 2" came after "left 1", so newest-first puts it on top.
                Assert.Equal("left 2 " + tag, log[0]);
                Assert.Equal("left 1 " + tag, log[1]);
                Assert.DoesNotContain("right 1 " + tag, log);

                // Adding "Right cell" brings in the earlier T_ROB2 message, merged by age between
                // the two left messages.
                Filter(window, "Right cell");
                log = Log(window);
                Assert.Equal(new[] { "left 2 " + tag, "right 1 " + tag, "left 1 " + tag }, Array.FindAll(log, s => s.EndsWith(tag)));

                // Picking "Left cell" again deselects T_ROB1, so "left 3" is not listed while both
                // right messages are.
                Filter(window, "Left cell");
                Tpx.Emit("T_ROB1", "left 3 " + tag);
                Tpx.Emit("T_ROB2", "right 2 " + tag);
                Application.DoEvents();
                Assert.Equal(new[] { "right 2 " + tag, "right 1 " + tag }, Array.FindAll(Log(window), s => s.EndsWith(tag)));

                // A UI message is listed by the header of its <UIData> node.
                Tpx.Emit("T_ROB2", "<UIData><Header>ui " + tag + "</Header></UIData>");
                Application.DoEvents();
                Assert.Equal("ui " + tag, Log(window)[0]);
            }
            finally
            {
                host.Dispose();
            }
        }

        [Theory]
        [InlineData("Yes", null, true, null)]
        [InlineData("No", null, false, null)]
        [InlineData("Yes", "T_LOGGER", false, "A task is running. Stop it first.")]
        public void MovePPResetsEveryNormalTaskAfterYesUnlessRapidRuns(string answer, string runningTask, bool reset, string refusal)
        {
            // Row one: Yes resets all three tasks and shows no refusal. Row two: No resets none.
            // Row three: Yes while T_LOGGER runs resets none and shows the refusal. A running task
            // other than the window's own still blocks the move, though the button stays enabled
            // for it.
            VirtualController controller = Harness.NewController();
            Form host;
            ProductionWindow window = OpenProduction(out host);
            try
            {
                if (runningTask != null)
                {
                    // The running state is set and pumped before the press, so the window sees it
                    // when the answer comes.
                    controller.GetTask(runningTask).ExecutionState = "Running";
                    Application.DoEvents();
                }
                Harness.Press(window, "PP to Main");
                Form box = Harness.Popup("GTPUMessageBox");
                Assert.Equal("The program pointer of all tasks will be moved to Main. Continue?", box.Controls["MessageText"].Text);

                // The trace captures the controller calls made while answering, so each task's
                // reset can be checked.
                string trace = Harness.Trace(() => Harness.Answer("GTPUMessageBox", answer));

                foreach (string task in new[] { "T_ROB1", "T_ROB2", "T_LOGGER" })
                {
                    // Each of the three tasks must show a reset line exactly when reset is
                    // expected; one missing or extra line fails the row.
                    Assert.Equal(reset, trace.Contains("controller: program pointer reset " + task));
                }
                // A second message box appears only for a refusal. It is answered with OK before
                // the host is disposed.
                box = Harness.Popup("GTPUMessageBox");
                Assert.Equal(refusal, box == null ? null : box.Controls["MessageText"].Text);
                if (box != null)
                {
                    Harness.Answer("GTPUMessageBox", "OK");
                }
            }
            finally
            {
                host.Dispose();
            }
        }

        [Fact]
        public void MovePPIsDisabledWhileTheWindowsTaskRuns()
        {
            VirtualController controller = Harness.NewController();
            Form host;
            ProductionWindow window = OpenProduction(out host);
            try
            {
                // Only the window's own task T_ROB1 disables the button, and stopping it enables
                // the button again.
                controller.GetTask("T_ROB1").ExecutionState = "Running";
                Application.DoEvents();
                Assert.False(Harness.FindButton(window, "PP to Main").Enabled);

                controller.GetTask("T_ROB1").ExecutionState = "Stopped";
                Application.DoEvents();
                Assert.True(Harness.FindButton(window, "PP to Main").Enabled);
            }
            finally
            {
                host.Dispose();
            }
        }

        [Fact]
        public void StatusInfoShowsLightsEventAndProcessAndFollowsChangesUntilClosed()
        {
            VirtualController controller = Harness.NewController();
            // Loop index 0 here still gives "Part: Producing part", because the running signal is
            // on by default; compare the row in the theory below where running is 0.
            controller.FindData("RAPID/T_ROB1/#SYS/nProdLoopIndex").Write("0");
            Form host;
            ProductionWindow window = OpenProduction(out host);
            try
            {
                Harness.Press(window, "Status Info");
                Control status = FindByTypeName(window, "StatusInfoWindow");
                Assert.NotNull(status);
                // The status window is refreshed by timers, so the test pumps for a while instead
                // of calling DoEvents once.
                Pump(700);

                ListView signals = Field<ListView>(status, "_listViewStateSignals");
                string[] names = { "Running", "Ready", "At safe position", "At service position", "At station 1", "At station 2" };
                // ImageIndex 1 is a lit light and 0 a dark one; setting the service signal to 1
                // later turns item 3 from 0 to 1.
                int[] lights = { 1, 1, 1, 0, 1, 0 };
                for (int i = 0; i < names.Length; i++)
                {
                    Assert.Equal(names[i], signals.Items[i].Text);
                    Assert.Equal(lights[i], signals.Items[i].ImageIndex);
                }
                Assert.Equal("Part: Producing part", Text(status, "_lblProcessInfo"));
                Assert.Same(Field<object>(status, "_greenCircleImage"), Field<PictureBox>(status, "_picBoxPart").Image);

                // Station signal 1 moves the light from "At station 1" to "At station 2", so the
                // lights are indexed one above the signal value.
                Signal(controller, "sgoGAP_STATION0", 1);
                Signal(controller, "soGAP_SERVICE0", 1);
                controller.FindData("RAPID/T_ROB1/#SYS/nProdLoopIndex").Write("6");
                // The second row of this context names T_ROB1 with PartA, which the status shows
                // as the running process.
                controller.FindData("RAPID/PMgrContext").Write("[[\"\",\"\",\"\"],[\"T_ROB1\",\"\",\"PartA\"],[\"T_ROB2\",\"\",\"\"]]");
                Pump(700);

                Assert.Equal(1, signals.Items[3].ImageIndex);
                Assert.Equal(0, signals.Items[4].ImageIndex);
                Assert.Equal(1, signals.Items[5].ImageIndex);
                // Loop index 6 gives "Event: Index", lights the pre-part event picture and turns
                // the part picture gray.
                Assert.Equal("Event: Index", Text(status, "_lblProcessInfo"));
                Assert.Equal("PartA", Text(status, "_lblProcRunning"));
                Assert.Same(Field<object>(status, "_greenCircleImage"), Field<PictureBox>(status, "_picBoxPrePartEvt").Image);
                Assert.Same(Field<object>(status, "_grayCircleImage"), Field<PictureBox>(status, "_picBoxPart").Image);

                // Close must dispose the status window and take it out of the control tree,
                // leaving the Status Info button usable.
                Harness.Press(status, "Close");
                Assert.True(status.IsDisposed);
                Assert.Null(FindByTypeName(window, "StatusInfoWindow"));
                Assert.NotNull(Harness.FindButton(window, "Status Info"));
            }
            finally
            {
                host.Dispose();
            }
        }

        /// <summary>
        /// Index 21 gives a menu text and 14 an event text. Index 17 has no text and shows
        /// "Undefined". Index 0 with running off shows that production is not running.
        /// </summary>
        [Theory]
        [InlineData(21, 1, "Menu: Menu")]
        [InlineData(14, 1, "Event: After menu")]
        [InlineData(17, 1, "Undefined")]
        [InlineData(0, 0, "Production is not running")]
        public void StatusEventTextFollowsLoopIndexAndRunning(int loopIndex, long running, string expected)
        {
            VirtualController controller = Harness.NewController();
            controller.FindData("RAPID/T_ROB1/#SYS/nProdLoopIndex").Write(loopIndex.ToString());
            // Both values are set before the window opens; the status window reads them on its own
            // timed refresh.
            controller.GetSignal("soGAP_RUNNING0").SetValue(running);
            Form host;
            ProductionWindow window = OpenProduction(out host);
            try
            {
                Harness.Press(window, "Status Info");
                Control status = FindByTypeName(window, "StatusInfoWindow");
                Pump(700);
                Assert.Equal(expected, Text(status, "_lblProcessInfo"));
            }
            finally
            {
                host.Dispose();
            }
        }

        [Fact]
        public void CycleTimeRunsPausesResumesAndEndsWithTheControllersValues()
        {
            VirtualController controller = Harness.NewController();
            Form host;
            ProductionWindow window = OpenProduction(out host);
            try
            {
                // A part starts (1 -> 3): the controller's time, then the running clock.
                Signal(controller, "sgoGAP_STATE0", 3);
                // The controller's stored time shows at once on the change. After the pump the
                // label holds the running clock, checked between 0.4 and 5.0 s to allow for slow
                // runs.
                Assert.Equal("42.5", Text(window, "_lblPartCycleTimeVal"));
                Pump(700);
                double running = double.Parse(Text(window, "_lblPartCycleTimeVal"), System.Globalization.CultureInfo.InvariantCulture);
                Assert.InRange(running, 0.4, 5.0);

                // Paused (3 -> 0): the clock stops; resumed (0 -> 3): it goes on from the same start.
                Signal(controller, "sgoGAP_STATE0", 0);
                // While paused, the label must not change over the whole pump.
                string paused = Text(window, "_lblPartCycleTimeVal");
                Pump(700);
                Assert.Equal(paused, Text(window, "_lblPartCycleTimeVal"));
                Signal(controller, "sgoGAP_STATE0", 3);
                double resumed = double.Parse(Text(window, "_lblPartCycleTimeVal"), System.Globalization.CultureInfo.InvariantCulture);
                // The clock keeps its original start, so the pause counts. For example, a first
                // reading of 0.7 s plus the 0.7 s pause gives about 1.4 s, above the 0.5 s margin
                // required.
                Assert.InRange(resumed, running + 0.5, 5.0);

                // The part ends (3 -> 1): the controller's values, a zero previous time shown empty.
                controller.FindData("RAPID/T_ROB1/#SYS/nGapPartCycTime").Write("43.5");
                // A previous time of 0 is shown as an empty label, not "0".
                controller.FindData("RAPID/T_ROB1/#SYS/nGapPartCycTimePrev").Write("0");
                Signal(controller, "sgoGAP_STATE0", 1);
                Pump(700);
                Assert.Equal("43.5", Text(window, "_lblPartCycleTimeVal"));
                Assert.Equal("", Text(window, "_lblPartCycleTimePrevVal"));

                // Straight from 0 to 3 with nothing paused (a start-up): no time.
                Signal(controller, "sgoGAP_STATE0", 0);
                Signal(controller, "sgoGAP_STATE0", 3);
                Pump(700);
                // "-" means no cycle time is shown.
                Assert.Equal("-", Text(window, "_lblPartCycleTimeVal"));
            }
            finally
            {
                host.Dispose();
            }
        }

        [Theory]
        [InlineData(3, 1, 1, "Station: 2")]
        [InlineData(1, 1, 0, "Station: 2")]
        public void StationTextIndexesOnlyInState3BetweenDifferentStations(long state, long station, long next, string expected)
        {
            // Row one: in state 3 with station equal to next there is no move, so the text is the
            // station plus one. Row two: in state 1 the next station is ignored, and station 1
            // again shows "Station: 2".
            VirtualController controller = Harness.NewController();
            Form host;
            ProductionWindow window = OpenProduction(out host);
            try
            {
                Signal(controller, "sgoGAP_STATE0", state);
                Signal(controller, "sgoGAP_STATION0", station);
                Signal(controller, "sgoGAP_NEXTSTN0", next);
                Assert.Equal(expected, Text(window, "_lblAtStation"));
            }
            finally
            {
                host.Dispose();
            }
        }

        [Fact]
        public void LogKeepsTheLoggersMaximumAndDropsEmptyMessages()
        {
            VirtualController controller = Harness.NewController();
            string tag = Guid.NewGuid().ToString("N");
            Form host;
            ProductionWindow window = OpenProduction(out host);
            try
            {
                // With a maximum of 100, the 105 messages keep the newest: 104 down to 5. The
                // quoted blank message comes last; if it were kept, it would sit at log[0] and
                // push out "5".
                for (int i = 0; i < 105; i++)
                {
                    Tpx.Emit("T_ROB1", i + " " + tag);
                }
                Tpx.Emit("T_ROB1", "\"  \"");
                Application.DoEvents();

                string[] log = Log(window);
                Assert.Equal(100, log.Length);
                Assert.Equal("104 " + tag, log[0]);
                Assert.Equal("5 " + tag, log[99]);

                // After adding "Right cell", the merged list is still capped at 100 and begins
                // with the same newest message.
                Filter(window, "Right cell");
                log = Log(window);
                Assert.Equal(100, log.Length);
                Assert.Equal("104 " + tag, log[0]);
                Assert.Equal("5 " + tag, log[99]);
            }
            finally
            {
                host.Dispose();
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ProductionScreenModeHasNoClose(bool prodScreenMode)
        {
            Harness.NewController();
            // The window is built directly and bound to T_ROB1 by Init, without the task menu. The
            // Close button exists only when production screen mode is off.
            ProductionWindow window = new ProductionWindow(prodScreenMode);
            window.Init("T_ROB1");
            Form host = Harness.Show(window);
            try
            {
                Assert.NotNull(Harness.FindButton(window, "Task filter"));
                Assert.NotNull(Harness.FindButton(window, "PP to Main"));
                Assert.NotNull(Harness.FindButton(window, "Status Info"));
                Assert.Equal(!prodScreenMode, Harness.FindButton(window, "Close") != null);
            }
            finally
            {
                host.Dispose();
            }
        }
    }
}
