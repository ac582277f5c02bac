// Stand-in: the SDK's configuration database, reading the virtual controller's SYSPAR/*.cfg.
using System;
using DRAVEVIO.Robotics.StandIn;

namespace DRAVEVIO.Robotics.Controllers.ConfigurationDomain
{
    /// <summary>The controller's configuration (CFG) database.</summary>
    public class ConfigurationDatabase : IDisposable
    {
        private readonly VirtualController _controller;

        internal ConfigurationDatabase(VirtualController controller)
        {
            _controller = controller;
        }

        /// <summary>Reads {domain, type, instance, attribute}; throws GeneralException when any part is missing.</summary>
        public string Read(string[] path)
        {
            if (path == null || path.Length != 4)
            {
                throw new ArgumentException("A configuration path is {domain, type, instance, attribute}.", "path");
            }
            return _controller.ReadConfig(path[0], path[1], path[2], path[3]);
        }

        public void Dispose()
        {
        }
    }
}
