// Stand-in: the SDK's Controllers.Controller (connection to the local robot controller) and its
// authorization, operating-mode and file-path helper types, as views on the virtual controller.
using System;
using System.IO;
using DRAVEVIO.Robotics.StandIn;

namespace DRAVEVIO.Robotics.Controllers
{
    /// <summary>Controller grants of the logged-in user.</summary>
    public enum Grant
    {
        FullAccess,
        ModifyRapidDataValue,
        WriteIO,
        EditRapidModule,
        ModifyRapidPosition
    }

    /// <summary>Operating modes of the controller.</summary>
    public enum ControllerOperatingMode
    {
        Auto,
        ManualReduced,
        ManualFull,
        Init
    }

    /// <summary>Handler of Controller.OperatingModeChanged.</summary>
    public delegate void OperatingModeChangedEventHandler(object sender, OperatingModeChangedEventArgs e);

    /// <summary>Arguments of Controller.OperatingModeChanged (the new mode is read from Controller.OperatingMode).</summary>
    public class OperatingModeChangedEventArgs : EventArgs
    {
        internal OperatingModeChangedEventArgs()
        {
        }
    }

    /// <summary>
    /// Connection to the local robot controller: a view on VirtualController.Current.
    /// </summary>
    public class Controller : IDisposable
    {
        private readonly VirtualController _controller;
        private IOSystemDomain.IOSystem _ioSystem;
        private FileSystemDomain.FileSystem _fileSystem;
        private RapidDomain.Rapid _rapid;
        private ConfigurationDomain.ConfigurationDatabase _configuration;
        private UserAuthorizationSystem _authorizationSystem;
        private OperatingModeChangedEventHandler _operatingModeChanged;
        private bool _attached;

        /// <summary>Connects to the local (virtual) controller.</summary>
        public Controller()
        {
            _controller = VirtualController.Current;
        }

        public string Name { get { return _controller.Name; } }

        public IOSystemDomain.IOSystem IOSystem
        {
            get { return _ioSystem ?? (_ioSystem = new IOSystemDomain.IOSystem(_controller)); }
        }

        public FileSystemDomain.FileSystem FileSystem
        {
            get { return _fileSystem ?? (_fileSystem = new FileSystemDomain.FileSystem(_controller)); }
        }

        public RapidDomain.Rapid Rapid
        {
            get { return _rapid ?? (_rapid = new RapidDomain.Rapid(_controller)); }
        }

        public ConfigurationDomain.ConfigurationDatabase Configuration
        {
            get { return _configuration ?? (_configuration = new ConfigurationDomain.ConfigurationDatabase(_controller)); }
        }

        public UserAuthorizationSystem AuthorizationSystem
        {
            get { return _authorizationSystem ?? (_authorizationSystem = new UserAuthorizationSystem(_controller)); }
        }

        public ControllerOperatingMode OperatingMode
        {
            get { return (ControllerOperatingMode)Enum.Parse(typeof(ControllerOperatingMode), _controller.OperatingMode, true); }
        }

        /// <summary>Raised (on the thread that changed it) when the controller's operating mode changes.</summary>
        public event OperatingModeChangedEventHandler OperatingModeChanged
        {
            add
            {
                _operatingModeChanged += value;
                if (!_attached && _operatingModeChanged != null)
                {
                    _controller.OperatingModeChanged += OnOperatingModeChanged;
                    _attached = true;
                }
            }
            remove
            {
                _operatingModeChanged -= value;
                if (_attached && _operatingModeChanged == null)
                {
                    _controller.OperatingModeChanged -= OnOperatingModeChanged;
                    _attached = false;
                }
            }
        }

        /// <summary>Releases the connection and its event subscriptions.</summary>
        public void Dispose()
        {
            if (_attached)
            {
                _controller.OperatingModeChanged -= OnOperatingModeChanged;
                _attached = false;
            }
            _operatingModeChanged = null;
        }

        private void OnOperatingModeChanged(object sender, EventArgs e)
        {
            OperatingModeChangedEventHandler handler = _operatingModeChanged;
            if (handler != null)
            {
                handler(this, new OperatingModeChangedEventArgs());
            }
        }
    }

    /// <summary>User authorization of the logged-in user, answered from the grants of controller.cfg.</summary>
    public class UserAuthorizationSystem
    {
        private readonly VirtualController _controller;

        internal UserAuthorizationSystem(VirtualController controller)
        {
            _controller = controller;
        }

        public bool CheckDemandGrant(Grant grant)
        {
            return _controller.HasGrant(grant.ToString());
        }

        /// <summary>True when the user holds the application grant of this name.</summary>
        public bool CheckDemandGrant(string grant)
        {
            return _controller.HasGrant(grant);
        }

        /// <summary>As CheckDemandGrant(string), and gives the grant's value ("255" with FullAccess, null when none).</summary>
        public bool CheckDemandGrant(string grant, ref string value)
        {
            value = _controller.GrantValue(grant);
            return _controller.HasGrant(grant);
        }
    }

    /// <summary>
    /// Local file-path helper: rewrites a path under the controller's HOME folder to "(HOME$)/rest".
    /// </summary>
    public class FileSystem : IDisposable
    {
        public FileSystem()
        {
        }

        /// <summary>"(HOME$)/rest" for a path under HOME; the path unchanged otherwise.</summary>
        public string ConvertFilePath2EnvironmentVariables(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            string full;
            string home;
            try
            {
                full = Path.GetFullPath(FileSystemDomain.FileSystem.Local(path)).TrimEnd('/', '\\');
                home = Path.GetFullPath(VirtualController.Current.HomeFolder).TrimEnd('/', '\\');
            }
            catch (Exception)
            {
                return path;
            }
            if (string.Equals(full, home, StringComparison.OrdinalIgnoreCase))
            {
                return "(HOME$)";
            }
            if (full.StartsWith(home, StringComparison.OrdinalIgnoreCase) && (full[home.Length] == '/' || full[home.Length] == '\\'))
            {
                return "(HOME$)" + full.Substring(home.Length).Replace('\\', '/');
            }
            return path;
        }

        public void Dispose()
        {
        }
    }
}
