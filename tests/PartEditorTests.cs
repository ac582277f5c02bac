/*
 * Walks the part editor the way an operator does. Open builds a TpsViewGapUI with a recording
 * Host, picks a task tab, taps the task menu's private parts button and a station row, and returns
 * the SelectPartDialog. From there the tests press New..., use Edit through the MenuPopup or
 * tap-and-hold a part, and fill editor rows through their panels, the AlphaPad and the NumPad.
 * They check the trace of controller calls, the message box text and the listed titles. Every test
 * ends in CloseAll inside finally, and Open calls it first, so windows from one test do not reach
 * the next.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.StandIn;
using DRAVEVIO.Robotics.Tps.Taf;
using Xunit;
using NumPad = DRAVEVIO.Robotics.Tps.Controls.TpsCtrlNumPadWrapper;
using PendantList = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using TabControl = DRAVEVIO.Robotics.Tps.Windows.Forms.TabControl;

namespace DRAVEVIO.Robotics.Processes.Gap.Tests
{
    /// <summary>
    /// The part editor as the operator reaches it: a task tab, Part handling, a station, then New,
    /// Edit > Change value, Edit > Delete or tap-and-hold > Edit program in SelectPartDialog.
    /// </summary>
    public class PartEditorTests
    {
        // Rows of the editor for a part of one task.
        private const int ProcRow = 0, DescriptionRow = 1, TasksRow = 2, FoundRow = 3, StationsRow = 4,
            PlcRow = 5, DataNameRow = 6, ModuleRow = 7, AdvancedRow = 8, ImageRow = 9;

        /// <summary>The host's launch service: records what it is asked to open.</summary>
        private sealed class Host : ITpsViewLaunchServices
        {
            /// <summary>
            /// Every initData passed to the standard-view overload, in call order; the Edit program
            /// test expects exactly one.
            /// </summary>
            public readonly List<RapidEditorInitData> Editors = new List<RapidEditorInitData>();

            /// <summary>
            /// Launching by assembly and class name is refused: no view object and false returned.
            /// </summary>
            public bool LaunchView(string assemblyName, string className, object initData, bool allowMultiple, out object viewObject)
            {
                viewObject = null;
                return false;
            }

            /// <summary>
            /// This overload accepts every request and records its initData, which must be a
            /// RapidEditorInitData or the cast throws InvalidCastException.
            /// </summary>
            public bool LaunchView(FpStandardView view, object initData, bool allowMultiple, out object viewObject)
            {
                viewObject = null;
                Editors.Add((RapidEditorInitData)initData);
                return true;
            }
        }

        #region Helpers

        /// <summary>Shows the view, taps the tab's Part handling button and the station row.</summary>
        private static SelectPartDialog Open(Host host, int tab, int stationRow)
        {
            // Windows left open earlier are closed first, so the controls found below belong to
            // this view.
            CloseAll();
            TpsViewGapUI view = new TpsViewGapUI();
            view.Install(host, null);
            view.Activate();
            Harness.Show(view);
            TabControl tabs = Harness.Find<TabControl>(view);
            tabs.SelectedIndex = tab;
            // DoEvents lets the tab change be handled before the page's TaskMenu is looked up.
            Application.DoEvents();
            TaskMenu menu = Harness.Find<TaskMenu>(tabs.TabPages[tab]);
            // The parts button is a private field read by reflection; a field name that no longer
            // matches makes GetField return null and GetValue throw.
            Harness.Tap((Control)typeof(TaskMenu).GetField("_partsPicButtonEx", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu));
            PartHandlerDialog handler = Harness.Find<PartHandlerDialog>(menu);
            // Tapping the station row at index stationRow opens the SelectPartDialog under the
            // PartHandlerDialog.
            Harness.TapRow(Harness.Find<PendantList>(handler), stationRow);
            return Harness.Find<SelectPartDialog>(handler);
        }

        /// <summary>Closes every open window: pop-ups first, while their owner still runs.</summary>
        private static void CloseAll()
        {
            // Forms are copied first because closing removes them from Application.OpenForms.
            List<Form> forms = new List<Form>();
            foreach (Form form in Application.OpenForms)
            {
                // An owned form is inserted at the front and an unowned one appended, so each
                // pop-up closes before its owner. With a view and its AlphaPad open, the list
                // becomes AlphaPad, then view.
                forms.Insert(form.Owner == null ? forms.Count : 0, form);
            }
            foreach (Form form in forms)
            {
                form.Close();
                form.Dispose();
            }
            // Handles the messages the closes posted before the next view is opened.
            Application.DoEvents();
        }

        private static List<string> Titles(SelectPartDialog dialog)
        {
            List<string> titles = new List<string>();
            foreach (Tps.Windows.Forms.ListViewItem item in Harness.Find<PendantList>(dialog).Items)
            {
                titles.Add(item.Text);
            }
            return titles;
        }

        /// <summary>
        /// Taps the row only when it is not already selected; an unknown title fails the test with
        /// its name.
        /// </summary>
        private static void Select(SelectPartDialog dialog, string title)
        {
            PendantList list = Harness.Find<PendantList>(dialog);
            int index = Titles(dialog).IndexOf(title);
            Assert.True(index >= 0, "no part " + title);
            if (list.SelectedIndex != index)
            {
                Harness.TapRow(list, index);
            }
        }

        /// <summary>Edit > item on the selected part.</summary>
        private static void Edit(SelectPartDialog dialog, string item)
        {
            // Edit opens a MenuPopup, whose item is then chosen by its text.
            Harness.Press(dialog, "Edit");
            Harness.Answer("MenuPopup", item);
        }

        private static EditDeclarationBase Editor(SelectPartDialog dialog)
        {
            return Harness.Find<EditDeclarationBase>(dialog);
        }

        private static PendantList Rows(EditDeclarationBase editor)
        {
            return Harness.Find<PendantList>(editor);
        }

        /// <summary>
        /// Second column of the row, where the tests read each row's value.
        /// </summary>
        private static string Row(EditDeclarationBase editor, int row)
        {
            return Rows(editor).Items[row].SubItems[1].Text;
        }

        /// <summary>The open pop-up panel of this class below the editor.</summary>
        private static Control Panel(Control root, string className)
        {
            // Searches depth first and returns the first visible control whose type name matches.
            // A matching but hidden control is skipped, its children are still searched, and null
            // comes back when nothing matches.
            foreach (Control child in root.Controls)
            {
                if (child.GetType().Name == className && child.Visible)
                {
                    return child;
                }
                Control found = Panel(child, className);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Types the text in the open AlphaPad and presses OK.</summary>
        private static void Type(string text)
        {
            Form pad = Harness.Popup("AlphaPad");
            Assert.True(pad != null, "no open AlphaPad");
            // Sets the pad's text box directly, replacing whatever it held, and then presses OK.
            pad.Controls["AlphaPadText"].Text = text;
            Harness.Press(pad, "OK");
        }

        /// <summary>Text of the open message box, null when none.</summary>
        private static string Message()
        {
            // Tests compare with null to assert that no message box opened.
            Form box = Harness.Popup("GTPUMessageBox");
            return box == null ? null : box.Controls["MessageText"].Text;
        }

        /// <summary>A part whose procedure sits beside it in CellData, as the editor creates one.</summary>
        private static void AddPart(VirtualController controller, string task, string name, string proc, string value)
        {
            VModule module = controller.GetTask(task).GetModule("CellData");
            module.Declare("PERS", "partdata", name, value, false);
            // The routine is created only when missing, so two parts that share one procedure
            // create it once.
            if (module.GetRoutine(proc) == null)
            {
                module.CreateRoutine(proc, false);
            }
        }

        /// <summary>Gives the logged-in user these grants (controller.cfg of the test's copy).</summary>
        private static void SetGrants(VirtualController controller, string grants)
        {
            string folder = controller.Folder;
            string cfg = Path.Combine(folder, "controller.cfg");
            string[] lines = File.ReadAllLines(cfg);
            for (int i = 0; i < lines.Length; i++)
            {
                // Every line starting with "grants" is replaced by "grants = " plus the list; a
                // file without such a line is written back unchanged.
                if (lines[i].StartsWith("grants"))
                {
                    lines[i] = "grants = " + grants;
                }
            }
            File.WriteAllLines(cfg, lines);
            // Reloading the folder makes the controller use the rewritten configuration.
            VirtualController.Load(folder);
        }

        /// <summary>Right click (tap-and-hold) on a part; returns whether Edit program is enabled.</summary>
        private static bool HoldPart(SelectPartDialog dialog, string title, bool choose)
        {
            PendantList list = Harness.Find<PendantList>(dialog);
            System.Drawing.Rectangle bounds = list.Items[Titles(dialog).IndexOf(title)].Bounds;
            // OnMouseUp is protected, so it is invoked by reflection with a right-button event 5
            // pixels inside the item's bounds, which brings up the MenuPopup.
            typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list,
                new object[] { new MouseEventArgs(MouseButtons.Right, 1, bounds.X + 5, bounds.Y + 5, 0) });
            Form popup = Harness.Popup("MenuPopup");
            // The enabled state is read before any choice, so it reflects the menu as first shown.
            bool enabled = popup.Controls["Edit program"].Enabled;
            if (choose)
            {
                Harness.Press(popup, "Edit program");
            }
            else
            {
                // Without a choice the popup is closed unused, and its messages are handled before
                // returning.
                popup.Close();
                Application.DoEvents();
            }
            return enabled;
        }

        #endregion

        #region The four jobs

        [Fact]
        public void NewDeclaresThePartWithItsMissingProcedureAndListsIt()
        {
            Harness.NewController();
            SelectPartDialog dialog = Open(new Host(), 0, 0);
            try
            {
                Harness.Press(dialog, "New...");
                EditDeclarationBase editor = Editor(dialog);
                // Defaults for a new part in T_ROB1: procedure partdata1, data name pd_partdata1,
                // station value 1 and module CellData.
                Assert.Equal("partdata1", Row(editor, ProcRow));
                Assert.Equal("pd_partdata1", Row(editor, DataNameRow));
                Assert.Equal("1", Row(editor, StationsRow));
                Assert.Equal("CellData", Row(editor, ModuleRow));

                string trace = Harness.Trace(() => Harness.Press(editor, "OK"));

                // The declared partdata holds, in order, the procedure, description, task list,
                // stations, PLC code, image and advanced value. A new part gets empty strings, 1
                // and 0.
                Assert.Contains("controller: declare RAPID/T_ROB1/CellData/pd_partdata1 : PERS partdata := [\"partdata1\",\"\",\"\",1,0,\"\",\"\"]", trace);
                // The procedure did not exist, so OK also creates it beside the data.
                Assert.Contains("controller: routine created RAPID/T_ROB1/CellData/partdata1", trace);
                Assert.Null(Editor(dialog));
                Assert.Contains("partdata1", Titles(dialog));
            }
            finally
            {
                CloseAll();
            }
        }

        [Theory]
        [InlineData("PartA", true)]
        [InlineData("PartBoth", false)]
        public void ChangeValueWritesThePartAndGapNextPartOnlyForTheActivePart(string title, bool active)
        {
            Harness.NewController();
            SelectPartDialog dialog = Open(new Host(), 0, 0);
            try
            {
                Select(dialog, title);
                Edit(dialog, "Change value...");
                EditDeclarationBase editor = Editor(dialog);
                // Tapping the description row opens the AlphaPad that Type fills.
                Harness.TapRow(Rows(editor), DescriptionRow);
                Type("Changed");

                string trace = Harness.Trace(() => Harness.Press(editor, "OK"));

                // Either part gets its own declaration rewritten with the new description first.
                Assert.Contains("controller: write RAPID/T_ROB1/CellData/pd" + title + " := [\"" + title + "\",\"Changed\",", trace);
                if (active)
                {
                    // Only the PartA case expects GapNextPart{1,1} to be rewritten with pdPartA
                    // and its new value; for PartBoth no GapNextPart write may appear at all.
                    Assert.Contains("controller: write RAPID/T_ROB1/GAP_USER/GapNextPart{1,1} := [\"pdPartA\",[\"PartA\",\"Changed\",", trace);
                }
                else
                {
                    Assert.DoesNotContain("GapNextPart", trace);
                }
            }
            finally
            {
                CloseAll();
            }
        }

        [Fact]
        public void DeleteRemovesTheDeclarationInEachTaskAndTheUnusedProcedure()
        {
            VirtualController controller = Harness.NewController();
            // The same value, whose task list names both tasks, is declared in each task.
            string value = "[\"Twin\",\"Twin part\",\"T_ROB1:T_ROB2\",1,7,\"\",\"\"]";
            AddPart(controller, "T_ROB1", "pdTwin", "Twin", value);
            AddPart(controller, "T_ROB2", "pdTwin", "Twin", value);
            SelectPartDialog dialog = Open(new Host(), 0, 0);
            try
            {
                Select(dialog, "Twin");
                Edit(dialog, "Delete");
                // The question names every task of the part before anything is removed.
                Assert.Equal("The part Twin will be removed in task(s) T_ROB1:T_ROB2.", Message());

                // Only the OK answer is traced, so both deletes come from confirming.
                string trace = Harness.Trace(() => Harness.Answer("GTPUMessageBox", "OK"));

                Assert.Contains("controller: delete RAPID/T_ROB1/CellData/pdTwin", trace);
                Assert.Contains("controller: delete RAPID/T_ROB2/CellData/pdTwin", trace);
                // No other part uses Twin, so its routine is removed in both tasks.
                Assert.Null(controller.GetTask("T_ROB1").FindRoutine("Twin"));
                Assert.Null(controller.GetTask("T_ROB2").FindRoutine("Twin"));
                Assert.DoesNotContain("Twin", Titles(dialog));
            }
            finally
            {
                CloseAll();
            }
        }

        [Fact]
        public void EditProgramAsksTheHostForTheRapidEditorAtTheRoutine()
        {
            VirtualController controller = Harness.NewController();
            AddPart(controller, "T_ROB1", "pdPartE", "PartE", "[\"PartE\",\"Part E\",\"\",1,5,\"\",\"\"]");
            Host host = new Host();
            SelectPartDialog dialog = Open(host, 0, 0);
            try
            {
                // Tap-and-hold on PartE shows Edit program enabled and chooses it.
                Assert.True(HoldPart(dialog, "PartE", true));

                RapidEditorInitData request = Assert.Single(host.Editors);
                Assert.Equal("T_ROB1", request.TaskName);
                Assert.Equal("CellData", request.ModuleName);
                // The requested row is one past the routine's StartRow.
                Assert.Equal(controller.GetTask("T_ROB1").FindRoutine("PartE").StartRow + 1, request.Row);
            }
            finally
            {
                CloseAll();
            }
        }

        #endregion

        #region Rules, branches and error paths

        [Theory]
        [InlineData(0, 0, " <empty>")]
        [InlineData(0, 0, "PartOld")]
        [InlineData(1, 0, "@PartDyn")]
        public void EditProgramIsDisabledForBuiltInBrokenAndDynamicParts(int tab, int stationRow, string title)
        {
            Harness.NewController();
            SelectPartDialog dialog = Open(new Host(), tab, stationRow);
            try
            {
                Assert.False(HoldPart(dialog, title, false));
            }
            finally
            {
                CloseAll();
            }
        }

        [Fact]
        public void EveryRowEditsThroughItsOwnPanel()
        {
            Harness.NewController();
            SelectPartDialog dialog = Open(new Host(), 0, 0);
            try
            {
                Harness.Press(dialog, "New...");
                EditDeclarationBase editor = Editor(dialog);
                PendantList rows = Rows(editor);

                Harness.TapRow(rows, ProcRow);
                Harness.Press(editor, "Browse...");
                // The dynamic procedure panel's "..." button opens a file dialog. Choosing a
                // module file and then the panel's first row gives HOME:/, the file path, @ and
                // the procedure.
                Control panel = Panel(editor, "DynamicProcListPanel");
                Harness.Press(panel, "...");
                ListBox files = (ListBox)Harness.Popup("GTPUOpenFileDialog").Controls["FileList"];
                files.SelectedItem = "DynParts/T_ROB2/PartDynMod.mod";
                Harness.Answer("GTPUOpenFileDialog", "OK");
                Harness.TapRow(Harness.Find<PendantList>(panel), 0);
                Harness.Press(panel, "OK");
                Assert.Equal("HOME:/DynParts/T_ROB2/PartDynMod.mod@PartDyn", Row(editor, ProcRow));

                // Select... then replaces that dynamic value with PartB, the second row of the
                // procedure list.
                Harness.Press(editor, "Select...");
                panel = Panel(editor, "ProcListPanel");
                Harness.TapRow(Harness.Find<PendantList>(panel), 1);
                Harness.Press(panel, "OK");
                Assert.Equal("PartB", Row(editor, ProcRow));

                Harness.TapRow(rows, DescriptionRow);
                Type("Every row");

                Harness.TapRow(rows, TasksRow);
                panel = Panel(editor, "TaskListPanel");
                // Row 1 of the task list adds T_ROB2, giving T_ROB1:T_ROB2 in the declaration.
                Harness.TapRow(Harness.Find<PendantList>(panel), 1);
                Harness.Press(panel, "OK");

                Harness.TapRow(rows, StationsRow);
                panel = Panel(editor, "StationListPanel");
                Harness.TapRow(Harness.Find<PendantList>(panel), 1);
                Harness.Press(panel, "OK");

                Harness.TapRow(rows, PlcRow);
                NumPad numPad = Harness.Find<NumPad>(editor);
                // "<-" first removes the default 0, so 4 and 2 give 42.
                Harness.Press(numPad, "<-");
                Harness.Press(numPad, "4");
                Harness.Press(numPad, "2");
                Harness.Press(numPad, "OK");

                Harness.TapRow(rows, DataNameRow);
                Type("pdEvery");

                Harness.TapRow(rows, ModuleRow);
                panel = Panel(editor, "ModuleListPanel");
                // The module named here through New... only shows up as created, in both tasks, in
                // the trace taken when the editor's OK is pressed.
                Harness.Press(panel, "New...");
                Type("EveryMod");
                Harness.Press(panel, "OK");

                Harness.TapRow(rows, AdvancedRow);
                panel = Panel(editor, "AdvancedPartListPanel");
                // Row 0 of the advanced panel gives paTwoLayers, the last value of the
                // declaration.
                Harness.TapRow(Harness.Find<PendantList>(panel), 0);
                Harness.Press(panel, "OK");

                Harness.TapRow(rows, ImageRow);
                Harness.Press(editor, "Browse...");
                files = (ListBox)Harness.Popup("GTPUOpenFileDialog").Controls["FileList"];
                // The path relative to the home folder is stored as HOME:/parts/PartA.gif.
                files.SelectedItem = "parts/PartA.gif";
                Harness.Answer("GTPUOpenFileDialog", "OK");

                string trace = Harness.Trace(() => Harness.Press(editor, "OK"));

                Assert.Contains("controller: module created RAPID/T_ROB1/EveryMod", trace);
                Assert.Contains("controller: module created RAPID/T_ROB2/EveryMod", trace);
                // In this declaration the fourth value, 3, is what the station row holds after the
                // station panel's row 1 was tapped; 42 is the PLC code typed above.
                Assert.Contains("controller: declare RAPID/T_ROB1/EveryMod/pdEvery : PERS partdata := [\"PartB\",\"Every row\",\"T_ROB1:T_ROB2\",3,42,\"HOME:/parts/PartA.gif\",\"paTwoLayers\"]", trace);
                Assert.Contains("controller: declare RAPID/T_ROB2/EveryMod/pdEvery", trace);
                Assert.Contains("controller: routine created RAPID/T_ROB2/EveryMod/PartB", trace);
                Assert.Contains("PartB", Titles(dialog));
            }
            finally
            {
                CloseAll();
            }
        }

        [Fact]
        public void TheOtherTasksRowOfADynamicPartFollowsTheEditedProcedure()
        {
            Harness.NewController();
            // Tab 1 is used, and @PartDyn is one of its parts.
            SelectPartDialog dialog = Open(new Host(), 1, 0);
            try
            {
                Select(dialog, "@PartDyn");
                Edit(dialog, "Change value...");
                EditDeclarationBase editor = Editor(dialog);
                Harness.TapRow(Rows(editor), TasksRow);
                Control panel = Panel(editor, "TaskListPanel");
                // Adding the task list's row 0 gives the part a second task, and index 1 of the
                // editor then shows that task's procedure path. The row constants hold only for a
                // part of one task, hence the literal 1.
                Harness.TapRow(Harness.Find<PendantList>(panel), 0);
                Harness.Press(panel, "OK");
                Assert.Equal("HOME:/DynParts/T_ROB1/PartDynMod.mod@PartDyn", Row(editor, 1));

                Harness.TapRow(Rows(editor), ProcRow);
                Harness.Press(editor, "ABC...");
                Type("HOME:/DynParts/T_ROB2/OtherMod.mod@Other");

                // A path typed under T_ROB2 is mirrored in that row as the same module and
                // procedure under T_ROB1's folder.
                Assert.Equal("HOME:/DynParts/T_ROB1/OtherMod.mod@Other", Row(editor, 1));
            }
            finally
            {
                CloseAll();
            }
        }

        [Fact]
        public void AProcedureThatCannotBeCreatedKeepsTheEditorOpen()
        {
            VirtualController controller = Harness.NewController();
            // Hidden is created with true as the second argument, where AddPart passes false.
            // Answering Yes to creating it still leaves the editor open.
            controller.GetTask("T_ROB1").GetModule("CellData").CreateRoutine("Hidden", true);
            SelectPartDialog dialog = Open(new Host(), 0, 0);
            try
            {
                Select(dialog, "PartA");
                Edit(dialog, "Change value...");
                EditDeclarationBase editor = Editor(dialog);
                Harness.TapRow(Rows(editor), ProcRow);
                Harness.Press(editor, "ABC...");
                Type("Hidden");
                Harness.Press(editor, "OK");
                Assert.Equal("The procedure does not exist in task(s) T_ROB1. Create it there?", Message());

                Harness.Answer("GTPUMessageBox", "Yes");

                Assert.NotNull(Editor(dialog));
            }
            finally
            {
                CloseAll();
            }
        }

        [Fact]
        public void ProcedureFoundChecksTheEditedProcedureInTheEditorsOwnTask()
        {
            Harness.NewController();
            SelectPartDialog dialog = Open(new Host(), 0, 0);
            try
            {
                Select(dialog, "PartBoth");
                Edit(dialog, "Change value...");
                EditDeclarationBase editor = Editor(dialog);
                // Found reads Yes for PartBoth's procedure in T_ROB1, and No as soon as the
                // procedure row names one that is absent, without pressing OK.
                Assert.Equal("Yes", Row(editor, FoundRow));
                Harness.TapRow(Rows(editor), ProcRow);
                Harness.Press(editor, "ABC...");
                Type("NoSuchProc");

                Assert.Equal("No", Row(editor, FoundRow));
            }
            finally
            {
                CloseAll();
            }
        }

        [Fact]
        public void CancelWritesNothing()
        {
            Harness.NewController();
            SelectPartDialog dialog = Open(new Host(), 0, 0);
            try
            {
                Harness.Press(dialog, "New...");
                EditDeclarationBase editor = Editor(dialog);
                Harness.TapRow(Rows(editor), DescriptionRow);
                Type("Not saved");

                // Cancel writes nothing, closes the editor and adds no partdata1 to the list.
                string trace = Harness.Trace(() => Harness.Press(editor, "Cancel"));

                Assert.DoesNotContain("controller:", trace);
                Assert.Null(Editor(dialog));
                Assert.DoesNotContain("partdata1", Titles(dialog));
            }
            finally
            {
                CloseAll();
            }
        }

        /// <summary>
        /// bothTasks adds T_ROB2 first, so a name that clashes only there is reported for
        /// T_ROB2/CellData; the other rows are refused in T_ROB1 alone. partdata1, the new part's
        /// default procedure name, is refused as a data name already in use.
        /// </summary>
        [Theory]
        [InlineData(false, DataNameRow, "1abc", "The name 1abc is not valid.")]
        [InlineData(false, DataNameRow, "", "Enter a name that is not already in use.")]
        [InlineData(false, DataNameRow, "partdata1", "Enter a name that is not already in use.")]
        [InlineData(false, DataNameRow, "pdPartA", "The name pdPartA is not valid in T_ROB1/CellData.")]
        [InlineData(true, DataNameRow, "pdPartC", "The name pdPartC is not valid in T_ROB2/CellData.")]
        [InlineData(false, ProcRow, "PROC", "The name PROC is not valid.")]
        [InlineData(false, ProcRow, "nGapPartCycTime", "The name nGapPartCycTime is not valid in T_ROB1/CellData.")]
        public void InvalidOrClashingNamesAreRefusedAndTheEditorStaysOpen(bool bothTasks, int row, string name, string message)
        {
            Harness.NewController();
            SelectPartDialog dialog = Open(new Host(), 0, 0);
            try
            {
                Harness.Press(dialog, "New...");
                EditDeclarationBase editor = Editor(dialog);
                if (bothTasks)
                {
                    Harness.TapRow(Rows(editor), TasksRow);
                    Control panel = Panel(editor, "TaskListPanel");
                    Harness.TapRow(Harness.Find<PendantList>(panel), 1);
                    Harness.Press(panel, "OK");
                }
                // The row's value is kept so the test can show that a refused name leaves it as it
                // was.
                string before = Row(editor, row);
                Harness.TapRow(Rows(editor), row);
                // Only the procedure row needs ABC... to open the AlphaPad; the data name row
                // opens it on tap.
                if (row == ProcRow)
                {
                    Harness.Press(editor, "ABC...");
                }
                Type(name);

                Assert.Equal(message, Message());
                Harness.Answer("GTPUMessageBox", "OK");
                // After the message is dismissed, the AlphaPad is still open for another try.
                Assert.NotNull(Harness.Popup("AlphaPad"));
                Assert.Equal(before, Row(editor, row));
            }
            finally
            {
                CloseAll();
            }
        }

        /// <summary>
        /// Each row gets its own message: the empty name, a leading digit, a 34-character name, a
        /// reserved word, an existing program module of T_ROB1, a system module and the new part's
        /// default procedure name.
        /// </summary>
        [Theory]
        [InlineData("", "The module name  is not valid.\n\nThe name is empty.")]
        [InlineData("1Mod", "The module name 1Mod is not valid.\n\nThe name contains a character that is not allowed.")]
        [InlineData("M234567890123456789012345678901234", "The module name M234567890123456789012345678901234 is not valid.\n\nThe name is too long.")]
        [InlineData("PROC", "The module name PROC is not valid.\n\nThe name is a reserved word.")]
        [InlineData("PartProcs", "A program module named PartProcs already exists in task T_ROB1.")]
        [InlineData("GAP_USER", "A system module named GAP_USER already exists.")]
        [InlineData("partdata1", "Enter a name that is not already in use.")]
        public void NewModuleNamesAreChecked(string name, string message)
        {
            Harness.NewController();
            SelectPartDialog dialog = Open(new Host(), 0, 0);
            try
            {
                Harness.Press(dialog, "New...");
                EditDeclarationBase editor = Editor(dialog);
                Harness.TapRow(Rows(editor), ModuleRow);
                Control panel = Panel(editor, "ModuleListPanel");
                Harness.Press(panel, "New...");
                Type(name);

                Assert.Equal(message, Message());
                Assert.NotNull(Harness.Popup("AlphaPad"));
            }
            finally
            {
                CloseAll();
            }
        }

        /// <summary>
        /// 4294967295, the largest unsigned 32-bit value, is accepted and shown. One more is out of
        /// range and an empty entry is not valid; both leave the row at its default 0.
        /// </summary>
        [Theory]
        [InlineData("4294967295", null)]
        [InlineData("4294967296", "The value is out of range.")]
        [InlineData("", "The value is not valid.")]
        public void PlcCodeOutsideUnsignedRangeOrEmptyIsRefused(string text, string message)
        {
            Harness.NewController();
            SelectPartDialog dialog = Open(new Host(), 0, 0);
            try
            {
                Harness.Press(dialog, "New...");
                EditDeclarationBase editor = Editor(dialog);
                Harness.TapRow(Rows(editor), PlcRow);
                NumPad numPad = Harness.Find<NumPad>(editor);
                // "<-" removes the default 0 before the keys are pressed, so the row holds exactly
                // the keyed text.
                Harness.Press(numPad, "<-");
                foreach (char key in text)
                {
                    Harness.Press(numPad, key.ToString());
                }
                Harness.Press(numPad, "OK");

                Assert.Equal(message, Message());
                Assert.Equal(message == null ? text : "0", Row(editor, PlcRow));
            }
            finally
            {
                CloseAll();
            }
        }

        /// <summary>
        /// The first row must write NewDynMod.mod under DynParts/T_ROB1 with MODULE NewDynMod and
        /// PROC NewDyn() in it. The second names an existing file of T_ROB2, so the message is
        /// shown and the editor stays open.
        /// </summary>
        [Theory]
        [InlineData("HOME:/DynParts/T_ROB1/NewDynMod.mod@NewDyn", null)]
        [InlineData("HOME:/DynParts/T_ROB2/PartDynMod.mod@Other", "The module file HOME:/DynParts/T_ROB2/PartDynMod.mod with procedure Other could not be created.")]
        public void DynamicProcedureIsCreatedFromTheTemplateUnlessTheFileExists(string procedure, string message)
        {
            VirtualController controller = Harness.NewController();
            SelectPartDialog dialog = Open(new Host(), 0, 0);
            try
            {
                Harness.Press(dialog, "New...");
                EditDeclarationBase editor = Editor(dialog);
                Harness.TapRow(Rows(editor), ProcRow);
                Harness.Press(editor, "ABC...");
                Type(procedure);

                Harness.Press(editor, "OK");

                Assert.Equal(message, Message());
                // A message and an open editor go together: without a message, OK has closed the
                // editor.
                Assert.Equal(message != null, Editor(dialog) != null);
                if (message == null)
                {
                    string text = File.ReadAllText(Path.Combine(controller.HomeFolder, "DynParts/T_ROB1/NewDynMod.mod"));
                    Assert.Contains("MODULE NewDynMod", text);
                    Assert.Contains("PROC NewDyn()", text);
                }
            }
            finally
            {
                CloseAll();
            }
        }

        [Fact]
        public void DeleteKeepsAProcedureThatAnotherPartStillUses()
        {
            VirtualController controller = Harness.NewController();
            // Two parts name the same procedure PartE, so deleting one must keep it.
            AddPart(controller, "T_ROB1", "pdPartE", "PartE", "[\"PartE\",\"Part E\",\"\",1,5,\"\",\"\"]");
            AddPart(controller, "T_ROB1", "pdPartE2", "PartE", "[\"PartE\",\"Part E again\",\"\",1,6,\"\",\"\"]");
            SelectPartDialog dialog = Open(new Host(), 0, 0);
            try
            {
                Select(dialog, "PartE");
                Edit(dialog, "Delete");

                string trace = Harness.Trace(() => Harness.Answer("GTPUMessageBox", "OK"));

                Assert.Contains("controller: delete RAPID/T_ROB1/CellData/pdPartE", trace);
                // No "module text changed" line: the module holding PartE is left as it was.
                Assert.DoesNotContain("module text changed", trace);
                Assert.Equal("The partdata was removed, but not all of its procedures in task(s) T_ROB1.", Message());
                Assert.NotNull(controller.GetTask("T_ROB1").FindRoutine("PartE"));
            }
            finally
            {
                CloseAll();
            }
        }

        [Fact]
        public void DataInUseIsRemovedOnlyWhenForced()
        {
            VirtualController controller = Harness.NewController();
            AddPart(controller, "T_ROB1", "pdPartE", "PartE", "[\"PartE\",\"Part E\",\"\",1,5,\"\",\"\"]");
            VModule module = controller.GetTask("T_ROB1").GetModule("CellData");
            module.CreateRoutine("UsePartE", false);
            int row = module.GetRoutine("UsePartE").StartRow + 1;
            // UsePartE gets a line reading pdPartE.plc in the row after its start, so program code
            // refers to the data.
            module.ReplaceRows(row, row, "    TPWrite \"PLC\" \\Num:=pdPartE.plc;");
            SelectPartDialog dialog = Open(new Host(), 0, 0);
            try
            {
                Select(dialog, "PartE");
                Edit(dialog, "Delete");
                // The first OK writes nothing and asks again because the data is in use.
                string trace = Harness.Trace(() => Harness.Answer("GTPUMessageBox", "OK"));
                Assert.DoesNotContain("controller:", trace);
                Assert.Equal("The data is in use. Removing it will lose the program pointer. Continue?", Message());

                // The second OK forces the delete.
                trace = Harness.Trace(() => Harness.Answer("GTPUMessageBox", "OK"));

                Assert.Contains("controller: delete RAPID/T_ROB1/CellData/pdPartE", trace);
                // With pdPartE gone and no other part using PartE, the routine is removed too.
                Assert.Null(controller.GetTask("T_ROB1").FindRoutine("PartE"));
                Assert.DoesNotContain("PartE", Titles(dialog));
            }
            finally
            {
                CloseAll();
            }
        }

        [Theory]
        [InlineData("New...", "ModifyRapidDataValue EditRapidModule", false)]
        [InlineData("Change value...", "ModifyRapidDataValue EditRapidModule", false)]
        [InlineData("Delete", "ModifyRapidDataValue EditRapidModule", false)]
        [InlineData("New...", "ModifyRapidDataValue PM_EDIT_PARTS", false)]
        [InlineData("New...", "FullAccess", true)]
        public void EditingNeedsThePartEditGrant(string item, string grants, bool allowed)
        {
            VirtualController controller = Harness.NewController();
            // The grants are rewritten before the view opens; only the FullAccess row may open the
            // editor, and no row writes to the controller by opening it.
            SetGrants(controller, grants);
            SelectPartDialog dialog = Open(new Host(), 0, 0);
            try
            {
                // PartA is selected so that Change value... and Delete have a part to act on.
                Select(dialog, "PartA");
                string trace = Harness.Trace(() =>
                {
                    if (item == "New...")
                    {
                        Harness.Press(dialog, item);
                    }
                    else
                    {
                        Edit(dialog, item);
                    }
                });

                Assert.Equal(allowed ? null : "Access denied. You need the right: Edit parts.", Message());
                Assert.Equal(allowed, Editor(dialog) != null);
                Assert.DoesNotContain("controller:", trace);
            }
            finally
            {
                CloseAll();
            }
        }

        [Fact]
        public void NewIsRefusedWhileRapidRuns()
        {
            VirtualController controller = Harness.NewController();
            SelectPartDialog dialog = Open(new Host(), 0, 0);
            try
            {
                // Setting T_LOGGER running after the dialog opened is enough for New... to be
                // refused with a message and no editor.
                controller.GetTask("T_LOGGER").ExecutionState = VTask.Running;

                Harness.Press(dialog, "New...");

                Assert.Equal("You are not allowed to create a new part.", Message());
                Assert.Null(Editor(dialog));
            }
            finally
            {
                CloseAll();
            }
        }

        #endregion
    }
}
