using System;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps;

namespace DRAVEVIO.Robotics.Processes.Gap
{
    /// <summary>
    /// Helper class to automate mastership for RAPID write and read operations. 
    /// It can request mastership at construction, releases it in the destructor or 
    /// <see cref="MastershipHelper.Dispose()"/>.
    /// </summary>
    public sealed class MastershipHelper : IDisposable
    {
        /// <summary>
        /// Creates the instance.
        /// </summary>
        public MastershipHelper() : this(false)
        {
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <param name="requestMastership">If <c>true</c> then the constructor will request mastership automatically.</param>
        public MastershipHelper(bool requestMastership)
        {
            // Each instance owns its own controller connection, which Dispose releases.
            _dclController = new DRAVEVIO.Robotics.Dcl.Controller();
            if(requestMastership)
            {
                RequestMaster();
            }
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~MastershipHelper()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Requests RAPID mastership on the underlying controller.
        /// </summary>
        /// <returns><c>true</c> if the mastership is granted; otherwise, <c>false</c>.</returns>
        public bool RequestMaster()
        {
            bool isMasterSuccess = true;
            try
            {
                // Mastership is requested only in Auto mode. In any other mode the method returns
                // true without requesting, and nothing is released later.
                if(_dclController.OperatingMode == Controller.OperatingModeType.Auto)
                {
                    _dclController.RequestMaster(MastershipResource.Rapid);
                    _mastershipRequested = true;
                }
            }
            catch(GeneralException)
            {
                // Failures are reported through the return value and are never thrown to the
                // caller.
                isMasterSuccess = false;
            }
            catch(Exception)
            {
                isMasterSuccess = false;
            }
            return isMasterSuccess;
        }

        /// <summary>
        /// Releases RAPID mastership on the underlying controller.
        /// </summary>
        /// <returns><c>true</c> if the mastership is released; otherwise, <c>false</c>.</returns>
        public bool ReleaseMaster()
        {
            bool isReleaseMasterSuccess = true;
            try
            {
                if(_dclController.OperatingMode == Controller.OperatingModeType.Auto)
                {
                    _dclController.ReleaseMaster(MastershipResource.Rapid);
                }
                // The flag is cleared even when nothing was released outside Auto mode.
                _mastershipRequested = false;
            }
            catch(GeneralException)
            {
                isReleaseMasterSuccess = false;
            }
            catch(Exception)
            {
                isReleaseMasterSuccess = false;
            }
            return isReleaseMasterSuccess;
        }

        /// <summary>
        /// Releases controller resources and mastership.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Core dispose method.
        /// </summary>
        /// <param name="disposing">If <c>true</c> then the method is invoked by 
        /// <see cref="MastershipHelper.Dispose()"/>; otherwise it is invoked from the 
        /// destructor.</param>
        private void Dispose(bool disposing)
        {
            if(!_isDisposed)
            {
                // Release only mastership this instance took itself.
                if(_mastershipRequested)
                {
                    ReleaseMaster();
                }
                if(_dclController != null)
                {
                    _dclController.Dispose();
                    _dclController = null;
                }
            }
            // Later Dispose calls, including from the finalizer, do nothing once this is set.
            _isDisposed = true;
        }

        private bool _isDisposed = false;
        private Controller _dclController;
        private bool _mastershipRequested;
    }
}
