// Stand-in: the SDK's controller file system domain, on the virtual controller's folder (HOME: = its HOME folder).
using System;
using System.IO;
using DRAVEVIO.Robotics.StandIn;

namespace DRAVEVIO.Robotics.Controllers.FileSystemDomain
{
    /// <summary>
    /// The controller's file system. Controller paths are local absolute paths under the controller
    /// folder, or "HOME:/rest" paths resolved through the HOME variable.
    /// </summary>
    public class FileSystem : IDisposable
    {
        private readonly VirtualController _controller;

        internal FileSystem(VirtualController controller)
        {
            _controller = controller;
        }

        /// <summary>True when a file or folder exists at the controller path.</summary>
        public bool Exists(string path)
        {
            string local = Resolve(path);
            return local != null && (File.Exists(local) || Directory.Exists(local));
        }

        /// <summary>Copies a controller file to a local path.</summary>
        public void GetFile(string controllerPath, string localPath)
        {
            string source = Resolve(controllerPath);
            if (source == null || !File.Exists(source))
            {
                throw new GeneralException("No controller file " + controllerPath + ".", Codes.PathNotFound);
            }
            File.Copy(source, Local(localPath), true);
        }

        /// <summary>Copies a local file to a controller path (its folder must exist).</summary>
        public void PutFile(string localPath, string controllerPath)
        {
            string target = Resolve(controllerPath);
            if (!File.Exists(Local(localPath)) || target == null || !Directory.Exists(Path.GetDirectoryName(target)))
            {
                throw new GeneralException("Cannot copy " + localPath + " to " + controllerPath + ".", Codes.PathNotFound);
            }
            File.Copy(Local(localPath), target, true);
        }

        /// <summary>Creates one folder level; throws GeneralException (SharingViolation) when it exists.</summary>
        public void CreateDirectory(string path)
        {
            string local = Resolve(path);
            if (local == null || !Directory.Exists(Path.GetDirectoryName(local)))
            {
                throw new GeneralException("No parent folder of " + path + ".", Codes.PathNotFound);
            }
            if (Directory.Exists(local) || File.Exists(local))
            {
                throw new GeneralException(path + " already exists.", Codes.SharingViolation);
            }
            Directory.CreateDirectory(local);
        }

        /// <summary>HOME gives the controller's HOME folder; other names null.</summary>
        public string GetEnvironmentVariableValue(string name)
        {
            return VirtualController.Same(name, "HOME") ? _controller.HomeFolder : null;
        }

        public void Dispose()
        {
        }

        /// <summary>A path with the platform's separators.</summary>
        internal static string Local(string path)
        {
            return Path.DirectorySeparatorChar == '/' ? (path ?? string.Empty).Replace('\\', '/') : path;
        }

        /// <summary>The full local path of a controller path, null when it is outside the controller folder.</summary>
        private string Resolve(string path)
        {
            string text = Local(path);
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            int colon = text.IndexOf(':');
            if (colon > 1)
            {
                string value = GetEnvironmentVariableValue(text.Substring(0, colon));
                if (value != null)
                {
                    text = value + "/" + text.Substring(colon + 1).TrimStart('/', '\\');
                }
            }
            string full;
            try
            {
                full = Path.GetFullPath(text).TrimEnd('/', '\\');
            }
            catch (Exception)
            {
                return null;
            }
            string root = _controller.Folder.TrimEnd('/', '\\');
            bool inside = string.Equals(full, root, StringComparison.OrdinalIgnoreCase)
                || (full.StartsWith(root, StringComparison.OrdinalIgnoreCase) && (full[root.Length] == '/' || full[root.Length] == '\\'));
            return inside ? full : null;
        }
    }
}
