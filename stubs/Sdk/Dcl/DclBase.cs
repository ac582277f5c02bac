// Stand-in for the SDK's Dcl base class of controller objects.
using System;
using DRAVEVIO.Robotics.StandIn;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// Base class of Dcl objects bound to the local controller.
    /// </summary>
    public class DclBase : IDisposable
    {
        internal DclBase()
        {
        }

        /// <summary>
        /// Url prefix of the local controller, one path segment: "/" + controller name.
        /// </summary>
        public static string ControllerUrl
        {
            get { return "/" + VirtualController.Current.Name; }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
