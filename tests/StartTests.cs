/*
 * Checks how the view starts. Installing and activating must set an alive signal for each cell and
 * build one tab per production task. A tab's icon must follow that cell's running signal. A task
 * whose GAP_TASK_NO is below one must get no tab. Disposing one CellConfig twice must lower the
 * shared static reference count only once.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.StandIn;
using Xunit;
using TabControl = DRAVEVIO.Robotics.Tps.Windows.Forms.TabControl;

namespace DRAVEVIO.Robotics.Processes.Gap.Tests
{
    public class StartTests
    {
        [Fact]
        public void InstallShowsOneTabPerProductionTaskAndTheIconFollowsTheTask()
        {
            VirtualController controller = Harness.NewController();
            TpsViewGapUI view = new TpsViewGapUI();
            // The trace covers install and activation, where both alive signals must be set.
            string trace = Harness.Trace(() =>
            {
                Assert.True(view.Install(null, null), "install failed");
                view.Activate();
            });
            Form host = Harness.Show(view);
            try
            {
                Assert.Contains("controller: signal soGAP_ALIVE0 set", trace);
                Assert.Contains("controller: signal soGAP_ALIVE1 set", trace);
                TabControl tabs = Harness.Find<TabControl>(view);
                Assert.Equal(2, tabs.TabPages.Count);
                Assert.Equal("Left cell", tabs.TabPages[0].Text);
                Assert.Equal("Right cell", tabs.TabPages[1].Text);
                // The right cell's tab has no icon (-1) until its running signal changes; setting
                // it to 0 gives icon 0.
                Assert.Equal(-1, tabs.TabPages[1].ImageIndex);

                controller.GetSignal("soGAP_RUNNING1").SetValue(0);
                Application.DoEvents();
                Assert.Equal(0, tabs.TabPages[1].ImageIndex);
            }
            finally
            {
                host.Dispose();
            }
        }

        [Fact]
        public void ANormalTaskWhoseGapTaskNoIsBelowOneGetsNoTab()
        {
            VirtualController controller = Harness.NewController();
            // Declaring GAP_TASK_NO as 0 in T_LOGGER keeps the tab count at two. The names are
            // sorted because the tab order isn't asserted here.
            controller.GetTask("T_LOGGER").GetModule("Logger").Declare("CONST", "num", "GAP_TASK_NO", "0", false);
            TpsViewGapUI view = new TpsViewGapUI();
            Harness.Trace(() => Assert.True(view.Install(null, null), "install failed"));
            Form host = Harness.Show(view);
            try
            {
                TabControl tabs = Harness.Find<TabControl>(view);
                Assert.Equal(2, tabs.TabPages.Count);
                Assert.Equal("Left cell|Right cell", string.Join("|", new[] { tabs.TabPages[0].Text, tabs.TabPages[1].Text }.OrderBy(t => t)));
            }
            finally
            {
                host.Dispose();
            }
        }

        [Fact]
        public void ASecondDisposeOfOneCellConfigDoesNotCountDownTheOthers()
        {
            Harness.NewController();
            // The static count is read before the two instances add to it, so leftovers from other
            // tests don't matter. After the double dispose it must be one above the start, and the
            // second instance must still map T_ROB1.
            FieldInfo count = typeof(CellConfig).GetField("_refCount", BindingFlags.Static | BindingFlags.NonPublic);
            int before = (int)count.GetValue(null);
            CellConfig first = new CellConfig();
            CellConfig second = new CellConfig();

            first.Dispose();
            first.Dispose();

            Assert.Equal(before + 1, (int)count.GetValue(null));
            Assert.Equal("Left cell", second.GetGapTaskNameMapping("T_ROB1").common_name);
            second.Dispose();
        }
    }
}
