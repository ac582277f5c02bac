/*
 * Hosts the task menu view. Its attributes register it as an option in the start panel. The host
 * calls Install to build a TaskMenus child control, Activate and Deactivate to pass focus changes
 * on to that child, and Uninstall or Dispose to release it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Processes.Gap
{
    [Tac(TacContainerType.OPTION,
        "OPTGAP_ABBMENU",
        "GapIcon16.png")]
    [TacStartPanelInfo("OPTGAP_ABBMENU",
        "TpsViewProductionManager.dll",
        "DRAVEVIO.Robotics.Processes.Gap.TpsViewGapUI",
        ImagePath = "GapIcon32.png",
        ItemTag = TacStartPanelItemTag.OptionsController,
        ResourceAssembly = "ProdMgrTexts.dll",
        ResourceBaseName = "DRAVEVIO.Robotics.Processes.Gap.Resources.strings")]

    public class TpsViewGapUI : TpsControl, ITacSetup, ITacActivation, ITpsViewSetup
    {
        /// <summary>
        /// Created by Install and released by Uninstall or Dispose; null outside that span.
        /// </summary>
        private TaskMenus _taskMenus = null;

        public TpsViewGapUI()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            // TpsViewGapUI
            this.ClientSize = new System.Drawing.Size(640, 440);
        }

        /// <summary>
        /// Releases the child menu only on explicit disposal. The IsDisposed check keeps a second
        /// call from reaching base.Dispose again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    if (null != _taskMenus)
                    {
                        _taskMenus.Dispose();
                        _taskMenus = null;
                    }
                }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// When sender implements ITpsViewLaunchServices it supplies the launch services; otherwise
        /// TaskMenus receives null. Errors are written to the console and reported as false.
        /// </summary>
        public bool Install(object sender, object data)
        {
            try
            {
                ITpsViewLaunchServices launchServices = null;
                if (sender is ITpsViewLaunchServices)
                {
                    launchServices = sender as ITpsViewLaunchServices;
                }

                _taskMenus = new TaskMenus(launchServices);

                this.Controls.Add(_taskMenus);
                // The child is sized to fill the view's size at install time.
                _taskMenus.ClientSize = new System.Drawing.Size(this.Width, this.Height);

                return true;
            }
            catch (Exception ex)
            {
                DclConsole.WriteLine("[TpsViewProductionManager] Error: Install failed with message '{0}'", ex.Message);
                return false;
            }

        }

        public void Uninstall()
        {

            if (null != _taskMenus)
            {
                _taskMenus.Dispose();
                _taskMenus = null;
            }
        }

        public void Deactivate()
        {
            // Activate and Deactivate need a successful Install with no Uninstall since, because
            // _taskMenus is used without a null check.
            _taskMenus.Deactivate();
        }

        public void Activate()
        {
            _taskMenus.Activate();
        }

    }
}
