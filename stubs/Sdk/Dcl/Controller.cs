// Stand-in for the SDK's Dcl controller object, mastership resources and RobAPI return codes.
using System;
using DRAVEVIO.Robotics.StandIn;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// Mastership domains of the controller.
    /// </summary>
    public enum MastershipResource
    {
        Rapid
    }

    /// <summary>
    /// RobAPI return codes, as carried in GeneralException.HResult (the values of the stand-in's Codes).
    /// </summary>
    public enum ReturnCodeRobAPI
    {
        SystemFailure = Codes.SystemFailure,
        RapidNonExist = Codes.RapidNonExist,
        UnableToOpenFile = Codes.UnableToOpenFile
    }

    /// <summary>
    /// Dcl view of the local (virtual) controller: its name, operating mode and mastership.
    /// </summary>
    public class Controller : IDisposable
    {
        /// <summary>
        /// Operating mode of the controller.
        /// </summary>
        public enum OperatingModeType
        {
            Init,
            Auto,
            ManualReduced,
            ManualFull
        }

        /// <summary>
        /// Connects to the local controller.
        /// </summary>
        public Controller()
        {
        }

        /// <summary>
        /// Controller name (the first segment of every RAPID url).
        /// </summary>
        public string Name
        {
            get { return VirtualController.Current.Name; }
        }

        /// <summary>
        /// Current operating mode, mapped from the controller's mode text; an unknown text reads as Init.
        /// </summary>
        public OperatingModeType OperatingMode
        {
            get
            {
                string mode = VirtualController.Current.OperatingMode;
                foreach (OperatingModeType value in Enum.GetValues(typeof(OperatingModeType)))
                {
                    if (string.Equals(value.ToString(), mode, StringComparison.OrdinalIgnoreCase))
                    {
                        return value;
                    }
                }
                return OperatingModeType.Init;
            }
        }

        /// <summary>
        /// Requests write mastership of the resource; throws GeneralException when it is held.
        /// </summary>
        public void RequestMaster(MastershipResource resource)
        {
            VirtualController.Current.RequestMaster(resource.ToString());
        }

        /// <summary>
        /// Releases mastership of the resource.
        /// </summary>
        public void ReleaseMaster(MastershipResource resource)
        {
            VirtualController.Current.ReleaseMaster(resource.ToString());
        }

        public void Dispose()
        {
        }
    }
}
