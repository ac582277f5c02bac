/*
 * Tests drive the GAP view's part handling the way a user does, each on a fresh virtual
 * controller. A test calls Start, opens a tab's part handler through the task menu, and opens a
 * station's SelectPartDialog. It then taps rows and buttons and checks list rows, button states,
 * message box text, RAPID data and signals. Controller writes are checked in the text
 * Harness.Trace returns for the wrapped actions, or by reading data back. Every test pairs Start
 * with Stop in a finally block, so leftover message boxes and the host form are disposed even when
 * an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.StandIn;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using TabControl = DRAVEVIO.Robotics.Tps.Windows.Forms.TabControl;

namespace DRAVEVIO.Robotics.Processes.Gap.Tests
{
    /// <summary>
    /// Part handling: choosing the part of a station (PartHandlerDialog, SelectPartDialog) and
    /// testing a part, driven from a task's tab as the user does.
    /// </summary>
    public class PartSelectionTests
    {
        /// <summary>
        /// Expected message texts are built from these resources, not from literal wording, so a
        /// changed translation does not break the tests.
        /// </summary>
        private static readonly TpsResourceManager Texts = new TpsResourceManager(
            "DRAVEVIO.Robotics.Processes.Gap.Resources.strings", TafAssembly.Load("ProdMgrTexts.dll"));

        /// <summary>
        /// Set by Start and used by the test and by Stop; xUnit builds a new class instance for
        /// each test, so these are never shared between tests.
        /// </summary>
        private VirtualController _controller;
        private TpsViewGapUI _view;
        private Form _host;

        [Fact]
        public void ChoosingAPartForAStationWritesItToGapNextPart()
        {
            Start();
            try
            {
                PartHandlerDialog handler = OpenPartHandling(0);
                // Station rows read as "station text|part name": station 1 holds pdPartA and
                // station 2 is empty before anything is chosen.
                Assert.Equal(new[] { "Station 1|pdPartA", "Station 2|pdEMPTY" }, Rows(Harness.Find<ListView>(handler)));

                // Row 1 is the second station, so the write below lands at GapNextPart{1,2}.
                SelectPartDialog dialog = OpenStation(handler, 1);
                string trace = Harness.Trace(() =>
                {
                    SelectRow(dialog, "pdPartB");
                    Harness.Press(dialog, "OK");
                });

                // The trace must show the full partdata value assigned, not just the name; the
                // next assertion reads the same value back from the controller.
                Assert.Contains("GapNextPart{1,2} := [\"pdPartB\",[\"PartB\",\"Part B, two layers\",\"\",2,2,\"\",\"paTwoLayers\"]]", trace);
                Assert.Equal("[\"pdPartB\",[\"PartB\",\"Part B, two layers\",\"\",2,2,\"\",\"paTwoLayers\"]]", NextPart(1, 2));
                // OK closes the selection dialog, and the handler's list then shows the new part
                // for station 2.
                Assert.Null(Harness.Find<SelectPartDialog>(handler));
                Assert.Equal(new[] { "Station 1|pdPartA", "Station 2|pdPartB" }, Rows(Harness.Find<ListView>(handler)));
            }
            finally
            {
                Stop();
            }
        }

        [Fact]
        public void TestPartRunsThePartInEachTaskOfIt()
        {
            Start();
            try
            {
                // Test part is enabled only while the task runs, so the state is set before the
                // dialog opens.
                _controller.GetTask("T_ROB1").ExecutionState = "Running";
                SelectPartDialog dialog = OpenStation(OpenPartHandling(0), 0);
                SelectRow(dialog, "pdPartBoth");

                string trace = Harness.Trace(() =>
                {
                    Harness.Press(dialog, "Test part");
                    // The warning is asserted while the box is still open; answering OK is what
                    // lets the test go on.
                    Assert.Equal(Texts.GetString("OPTGAP_TESTPARTWARN"), MessageText());
                    Harness.Answer("GTPUMessageBox", "OK");
                });

                // PartBoth's task list covers both robot tasks, so elements 1 and 2 get the same
                // procedure value and task list, and each task's command signal is reset and its
                // go signal set.
                Assert.Equal("[\"PartBoth\",3,FALSE]", Element("RAPID/GapNextProc", 1));
                Assert.Equal("[\"PartBoth\",3,FALSE]", Element("RAPID/GapNextProc", 2));
                Assert.Equal("\"T_ROB1:T_ROB2\"", Element("RAPID/GapCurrTaskList", 1));
                Assert.Equal("\"T_ROB1:T_ROB2\"", Element("RAPID/GapCurrTaskList", 2));
                Assert.Contains("controller: signal soGAP_EXTCMD0 reset", trace);
                Assert.Contains("controller: signal soGAP_EXTCMD1 reset", trace);
                Assert.Equal(1, _controller.GetSignal("soGAP_GO0").Value);
                Assert.Equal(1, _controller.GetSignal("soGAP_GO1").Value);
            }
            finally
            {
                Stop();
            }
        }

        /// <summary>
        /// A station lists the parts whose ValidStation bit is set, sorted, with pdEMPTY's text and
        /// the parts whose static procedure the task lacks marked; dynamic parts and local
        /// procedures ("module:proc") are not marked.
        /// </summary>
        [Theory]
        [InlineData(0, 1, new[] { " <empty>|No part", "PartB|Part B, two layers", "PartBoth|Part for both robots", "PartOld|<procedure missing>" })]
        [InlineData(1, 1, new[] { " <empty>|No part", "@PartDyn|Dynamic part", "PartBoth|Part for both robots", "PartD|Part D" })]
        public void AStationListsItsPartsAndMarksMissingProcedures(int tab, int stationRow, string[] rows)
        {
            Start();
            try
            {
                // Each tab opens its own station list, so the same part names can be shown
                // differently per tab.
                SelectPartDialog dialog = OpenStation(OpenPartHandling(tab), stationRow);

                // The whole list is compared in order, so an extra, missing or unsorted row fails
                // the test.
                Assert.Equal(rows, Rows(Harness.Find<ListView>(dialog)));
            }
            finally
            {
                Stop();
            }
        }

        [Theory]
        [InlineData("pdPartA", 120)]
        [InlineData("pdPartBoth", 200)]
        public void ThePreviewShowsThePartImageOrTheEmptyPartImage(string part, int width)
        {
            Start();
            try
            {
                SelectPartDialog dialog = OpenStation(OpenPartHandling(0), 0);
                SelectRow(dialog, part);

                // Only the image width tells the two previews apart; each part expects its own
                // width.
                Assert.Equal(width, Harness.Find<MyPictureBox>(dialog).Image.Width);
            }
            finally
            {
                Stop();
            }
        }

        /// <summary>
        /// UpdateCmdBar: New and Edit only while the task is stopped and not in mode Init, Edit not
        /// for a built-in part; Test only while the task runs, sgoGAP_STATE is 1, the part has a
        /// procedure and the robot is at the dialog's station; OK not for a part marked missing.
        /// </summary>
        [Theory]
        [InlineData("Stopped", "Auto", 1, 0, "pdPartA", false, true, true, true)]
        [InlineData("Stopped", "Init", 1, 0, "pdPartA", false, false, false, true)]
        [InlineData("Stopped", "Auto", 1, 0, "pdEMPTY", false, true, false, true)]
        [InlineData("Stopped", "Auto", 1, 0, "pdPartOld", false, true, true, false)]
        [InlineData("Running", "Auto", 1, 0, "pdPartA", true, false, false, true)]
        [InlineData("Running", "Auto", 0, 0, "pdPartA", false, false, false, true)]
        [InlineData("Running", "Auto", 1, 0, "pdEMPTY", false, false, false, true)]
        [InlineData("Running", "Auto", 1, 1, "pdPartA", false, false, false, true)]
        public void TheCommandBarFollowsTheRules(string execution, string mode, int gapState, int robotStation, string part,
            bool test, bool create, bool edit, bool ok)
        {
            Start();
            try
            {
                // Each case sets execution state, mode and both group signals before the dialog
                // opens, so the first UpdateCmdBar sees them all.
                _controller.GetTask("T_ROB1").ExecutionState = execution;
                _controller.OperatingMode = mode;
                _controller.GetSignal("sgoGAP_STATE0").SetValue(gapState);
                // The dialog is for station row 0. In the last case the robot reports station 1,
                // so Test stays off even though the task runs and sgoGAP_STATE is 1.
                _controller.GetSignal("sgoGAP_STATION0").SetValue(robotStation);
                SelectPartDialog dialog = OpenStation(OpenPartHandling(0), 0);
                SelectRow(dialog, part);

                // The expected array follows Enabled's order: Test part, New, Edit, OK.
                Assert.Equal(new[] { test, create, edit, ok }, Enabled(dialog));
            }
            finally
            {
                Stop();
            }
        }

        [Fact]
        public void TheCommandBarFollowsExecutionStateAndOperatingModeChanges()
        {
            Start();
            try
            {
                SelectPartDialog dialog = OpenStation(OpenPartHandling(0), 0);
                SelectRow(dialog, "pdPartA");
                Assert.Equal(new[] { false, true, true, true }, Enabled(dialog));

                _controller.GetTask("T_ROB1").ExecutionState = "Running";
                // Pumps pending messages so the dialog can react to the state change before the
                // buttons are read.
                Application.DoEvents();
                Assert.Equal(new[] { true, false, false, true }, Enabled(dialog));

                _controller.GetTask("T_ROB1").ExecutionState = "Stopped";
                // Init disables New and Edit even with the task stopped, and Test stays off
                // because the task no longer runs.
                _controller.OperatingMode = "Init";
                Application.DoEvents();
                Assert.Equal(new[] { false, false, false, true }, Enabled(dialog));
            }
            finally
            {
                Stop();
            }
        }

        /// <summary>
        /// OK cross-checks the part's procedure in every task of its task list: missing only in
        /// another task asks first (OK selects), missing in this task refuses; Cancel writes nothing.
        /// </summary>
        [Theory]
        [InlineData("pdLeftOnly", "OK", "OPTGAP_MSGPROCNAMENOTINALLTASKS", true)]
        [InlineData("pdDynGone", "OK", "OPTGAP_MSGPROCNAMENOTINTHISTASK", false)]
        [InlineData("pdPartBoth", "Cancel", null, false)]
        public void OkCrossChecksTheProcedureInTheTasksOfThePart(string part, string button, string message, bool written)
        {
            Start();
            try
            {
                // Both parts are declared before the handler opens, so they are in the lists the
                // dialogs load.
                Declare("pdLeftOnly", "[\"PartA\",\"Left only\",\"T_ROB1:T_ROB2\",1,5,\"\",\"\"]");
                Declare("pdDynGone", "[\"HOME:/DynParts/T_ROB1/Gone.mod@PartGone\",\"Gone\",\"\",1,6,\"\",\"\"]");
                PartHandlerDialog handler = OpenPartHandling(0);
                SelectPartDialog dialog = OpenStation(handler, 0);
                SelectRow(dialog, part);

                string trace = Harness.Trace(() =>
                {
                    Harness.Press(dialog, button);
                    // The message is formatted with the part's RAPID name; Cancel must show no box
                    // at all.
                    Assert.Equal(message == null ? null : String.Format(Texts.GetString(message), part), MessageText());
                    if (message != null)
                    {
                        Harness.Answer("GTPUMessageBox", "OK");
                    }
                });

                // Only an accepted OK writes GapNextPart{1,1}: after the confirmation for
                // pdLeftOnly, but not after the refusal for pdDynGone or after Cancel.
                Assert.Equal(written, trace.Contains("GapNextPart{1,1}"));
                // The dialog stays open only when OK was refused; an accepted OK and Cancel both
                // close it.
                Assert.Equal(button == "OK" && !written, Harness.Find<SelectPartDialog>(handler) != null);
            }
            finally
            {
                Stop();
            }
        }

        [Fact]
        public void ANeverFilledCrossCheckListEnumeratesNothing()
        {
            // A new list is enumerated through both interfaces it implements, and both must yield
            // nothing.
            CrossCheckList list = new CrossCheckList();
            Assert.Empty((IEnumerable<CrossCheckItem>)list);
            Assert.Empty((IEnumerable<string>)list);
        }

        [Fact]
        public void TestPartOfAPartOfOneTaskRunsOnlyThatTask()
        {
            Start();
            try
            {
                _controller.GetTask("T_ROB1").ExecutionState = "Running";
                SelectPartDialog dialog = OpenStation(OpenPartHandling(0), 0);
                SelectRow(dialog, "pdPartA");

                string trace = Harness.Trace(() =>
                {
                    Harness.Press(dialog, "Test part");
                    Harness.Answer("GTPUMessageBox", "OK");
                });

                // PartA runs only in T_ROB1: element 1 is written, GapNextProc{2} never appears in
                // the trace, and the second task's go signal stays 0.
                Assert.Equal("[\"PartA\",3,FALSE]", Element("RAPID/GapNextProc", 1));
                Assert.Equal("\"T_ROB1\"", Element("RAPID/GapCurrTaskList", 1));
                Assert.DoesNotContain("GapNextProc{2}", trace);
                Assert.Equal(1, _controller.GetSignal("soGAP_GO0").Value);
                Assert.Equal(0, _controller.GetSignal("soGAP_GO1").Value);
            }
            finally
            {
                Stop();
            }
        }

        [Fact]
        public void TestPartAtAnotherStationWarnsAndWritesNothing()
        {
            Start();
            try
            {
                _controller.GetTask("T_ROB1").ExecutionState = "Running";
                SelectPartDialog dialog = OpenStation(OpenPartHandling(0), 0);
                SelectRow(dialog, "pdPartA");
                // The robot moves on to station 2 while the dialog of station 1 is open.
                _controller.GetSignal("sgoGAP_STATION0").SetValue(1);

                string trace = Harness.Trace(() =>
                {
                    Harness.Press(dialog, "Test part");
                    // The message names the task and the station the robot reports, in that order.
                    Assert.Equal(String.Format(Texts.GetString("OPTGAP_DBGPARTINVALIDSTN"), "T_ROB1", "1"), MessageText());
                    Harness.Answer("GTPUMessageBox", "OK");
                });

                // No controller write appears in the trace, and after OK no further box opens.
                Assert.DoesNotContain("controller:", trace);
                Assert.Null(Harness.Popup("GTPUMessageBox"));
            }
            finally
            {
                Stop();
            }
        }

        [Fact]
        public void ComingBackToTheTabReloadsThePartsAndKeepsTheSelection()
        {
            Start();
            try
            {
                SelectPartDialog dialog = OpenStation(OpenPartHandling(0), 0);
                SelectRow(dialog, "pdPartBoth");
                // The part is declared while the dialog is already open, so it shows up only if
                // the lists are loaded again.
                Declare("pdPartNew", "[\"PartA\",\"New part\",\"\",1,7,\"\",\"\"]");

                TabControl tabs = Harness.Find<TabControl>(_view);
                // Leaving the tab and coming back is what triggers the reload; DoEvents lets each
                // tab change be handled.
                tabs.SelectedIndex = 1;
                Application.DoEvents();
                tabs.SelectedIndex = 0;
                Application.DoEvents();

                ListView list = Harness.Find<ListView>(dialog);
                Assert.Contains("PartA|New part", Rows(list));
                // The selection is checked by RAPID name, so it must survive the list being
                // rebuilt.
                Assert.Equal("pdPartBoth", ((PartData)list.SelectedItem.Tag).RapidDataInfo.Name);
            }
            finally
            {
                Stop();
            }
        }

        #region Helpers

        /// <summary>A fresh test controller and the view installed and shown, as the host does.</summary>
        private void Start()
        {
            // Install and Activate are called as the host would call them, inside Harness.Trace
            // like the other setup steps here.
            _controller = Harness.NewController();
            _view = new TpsViewGapUI();
            Harness.Trace(() =>
            {
                _view.Install(null, null);
                _view.Activate();
            });
            _host = Harness.Show(_view);
        }

        private void Stop()
        {
            // Application.OpenForms is copied first, because disposing a form removes it from that
            // collection during the loop. Message boxes left open by an unanswered step are closed
            // before the host goes.
            foreach (Form form in new List<Form>(Application.OpenForms.Cast<Form>()))
            {
                if (form.Name == "GTPUMessageBox")
                {
                    form.Dispose();
                }
            }
            _host.Dispose();
        }

        /// <summary>Selects the tab and taps its task menu's Part handling button.</summary>
        private PartHandlerDialog OpenPartHandling(int tab)
        {
            // DoEvents after the tab switch lets the view handle the change before the task menu
            // is looked up.
            Harness.Find<TabControl>(_view).SelectedIndex = tab;
            Application.DoEvents();
            TaskMenu menu = Harness.Find<TaskMenu>(_view);
            // The Part handling button is reached through a private field, so renaming
            // _partsPicButtonEx in TaskMenu breaks every test here.
            Control button = (Control)typeof(TaskMenu).GetField("_partsPicButtonEx", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(menu);
            Harness.Trace(() => Harness.Tap(button));
            return Harness.Find<PartHandlerDialog>(menu);
        }

        private static SelectPartDialog OpenStation(PartHandlerDialog handler, int row)
        {
            // Rows are counted from 0, and the dialog opened by the tap is then found under the
            // handler.
            Harness.Trace(() => Harness.TapRow(Harness.Find<ListView>(handler), row));
            return Harness.Find<SelectPartDialog>(handler);
        }

        /// <summary>Taps the row of the part with this RAPID name.</summary>
        private static void SelectRow(SelectPartDialog dialog, string part)
        {
            ListView list = Harness.Find<ListView>(dialog);
            for (int i = 0; i < list.Items.Count; i++)
            {
                // Rows are matched by the PartData in each item's Tag, not by displayed text,
                // because text differs for pdEMPTY and for missing procedures.
                if (((PartData)list.Items[i].Tag).RapidDataInfo.Name == part)
                {
                    Harness.TapRow(list, i);
                    return;
                }
            }
            // An unknown name fails loudly, so a mistyped part cannot pass as an unselected row.
            throw new Exception("no row " + part);
        }

        private static string[] Rows(ListView list)
        {
            List<string> rows = new List<string>();
            foreach (ListViewItem item in list.Items)
            {
                // Joins the item text and its first subitem, giving rows such as " <empty>|No
                // part".
                rows.Add(item.Text + "|" + item.SubItems[1].Text);
            }
            return rows.ToArray();
        }

        /// <summary>Enabled state of Test part, New, Edit and OK.</summary>
        private static bool[] Enabled(SelectPartDialog dialog)
        {
            // Buttons are found by caption, so the order of this array is the order of every
            // expected bool array in the tests.
            return new[] { "Test part", "New...", "Edit", "OK" }.Select(text => Harness.FindButton(dialog, text).Enabled).ToArray();
        }

        /// <summary>The text of the open message box, or null.</summary>
        private static string MessageText()
        {
            Form box = Harness.Popup("GTPUMessageBox");
            // Searches nested controls for the text label and takes the first match; returns null
            // when no box is open.
            return box == null ? null : box.Controls.Find("MessageText", true)[0].Text;
        }

        /// <summary>Declares a partdata in T_ROB1's CellData.</summary>
        private void Declare(string name, string value)
        {
            // Declares a PERS partdata in T_ROB1's CellData module, inside Harness.Trace like the
            // other setup steps.
            Harness.Trace(() => _controller.GetTask("T_ROB1").GetModule("CellData").Declare("PERS", "partdata", name, value, false));
        }

        private string Element(string url, int index)
        {
            // Reads one element of a one-dimensional RAPID array. RAPID indices start at 1, so 1
            // and 2 are the first two tasks.
            return _controller.FindData(url).ReadElement(new[] { index });
        }

        private string NextPart(int task, int station)
        {
            // Indexes GapNextPart by task, then station, both from 1; (1, 2) is T_ROB1's second
            // station.
            return _controller.FindData("RAPID/T_ROB1/GAP_USER/GapNextPart").ReadElement(new[] { task, station });
        }

        #endregion
    }
}
