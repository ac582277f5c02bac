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
    }
}
