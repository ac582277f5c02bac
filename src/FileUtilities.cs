/*
 * Resolves files and images for the production manager. It loads part images by file name,
 * translates between RAPID paths that begin with an environment-variable prefix and plain
 * controller paths, and checks whether a procedure named in a dynamic path exists in its file.
 * Each method opens and disposes its own controller or file-system objects, and callers reach the
 * class through the static Instance, since the constructor is private. DynamicProcExists relies on
 * ConvertRapidFilePathToControllerFilePath to locate the file before parsing it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using DRAVEVIO.Robotics.Controllers;
using Controller = DRAVEVIO.Robotics.Controllers.Controller;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Processes.ProductionManager;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Processes.Gap
{
    public sealed class FileUtilities
    {
        /// <summary>
        /// Number of RemovableDiskN names tried: RemovableDisk1 through RemovableDisk10, mapping to
        /// /bd0/ through /bd9/.
        /// </summary>
        private const int _NoOfRapidRemovableDiskConstants = 10;

        // singleton FileUtilities object
        public static readonly FileUtilities Instance = new FileUtilities();

        public const string EmptyPartDefaultImageName = "GapEmptyPart200.gif";

        private FileUtilities()
        {
        }

        /// <summary>
        /// Looks up the image by the file name after the last '/'; for example, "dir/parts/a.gif"
        /// gives "a.gif". If the resource manager has no such image, on Windows CE the file is
        /// copied from the controller into /Windows/ and looked up again, and elsewhere the full
        /// path is loaded as a Bitmap. Returns null for an empty path, for a path ending in '/', or
        /// on any failure, which is traced.
        /// </summary>
        public Image GetImage(string path)
        {
            Image image = null;
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    string sImageName = path.Substring(path.LastIndexOf('/') + 1);
                    if (!string.IsNullOrEmpty(sImageName))
                    {
                        TpsResourceManager tpsResourceManager = new TpsResourceManager();
                        image = tpsResourceManager.GetImage(sImageName);

                        if (image == null)
                        {

                            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                            {
                                // Copy the file from the controller to the local /Windows/ folder.
                                StringBuilder sbFileFullPath = new StringBuilder(sImageName);
                                // The local target is /Windows/ plus the bare name, for example
                                // /Windows/a.gif; the second lookup below uses the same bare name.
                                sbFileFullPath.Insert(0, @"/Windows/");
                                string sFileFullPathOnUnit = sbFileFullPath.ToString();
                                using (Controller myController = new Controller())
                                {
                                    myController.FileSystem.GetFile(path, sFileFullPathOnUnit);
                                }
                                image = tpsResourceManager.GetImage(sImageName);
                            }
                            else
                            {
                                image = new Bitmap(path);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "GetImage", e);
            }
            return image;
        }

        #region Rapid File API

        /// <summary>
        /// Converts a RAPID file path to the corresponding controller file path.
        /// </summary>
        public string ConvertRapidFilePathToControllerFilePath(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    // extract the environment variable part from path
                    // and convert it to controller path format
                    int colonIdx = path.IndexOf(':');
                    // A path with no colon, or with a colon at index 0, is returned unchanged.
                    if (colonIdx > 0)
                    {
                        // get the part before the colon
                        string macroName = path.Substring(0, colonIdx);

                        string filePath = string.Empty;

                        using (Controller con = new Controller())
                        {
                            // The prefix is looked up in upper case, so "home:" and "HOME:"
                            // resolve alike.
                            filePath = con.FileSystem.GetEnvironmentVariableValue(macroName.ToUpper());
                        }

                        if (string.IsNullOrEmpty(filePath))
                        {
                            // Unresolved prefixes fall back to the RemovableDisk names. This
                            // StartsWith test is case-sensitive, while the name match below
                            // ignores case. A prefix that matches neither is returned unchanged.
                            if (path.StartsWith("RemovableDisk"))
                            {
                                for (int rdid = 0; rdid < _NoOfRapidRemovableDiskConstants; rdid++)
                                {
                                    string diskName = string.Format("RemovableDisk{0}", rdid + 1);

                                    if (macroName.Equals(diskName, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // RemovableDisk3:dir/f.mod becomes /bd2/dir/f.mod; the +1
                                        // also drops the colon.
                                        return string.Format("/bd{0}/", rdid) + path.Remove(0, diskName.Length + 1);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The prefix and its colon are replaced by the variable's value, so
                            // HOME:dir/f.mod becomes that value followed by dir/f.mod.
                            return filePath + path.Remove(0, macroName.Length + 1);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Failures go to ExceptionHelp.GenerateException; if that call returns, the input
                // path is returned unchanged.
                ExceptionHelp.GenerateException(this, "ConvertRapidFilePathToControllerFilePath", ex);
            }
            return path;
        }

        /// <summary>
        /// Convert the Controller File Path to corresponding Rapid File Path
        /// when a file is copied from the controller to PC 
        /// </summary>
        /// <returns string></returns>
        public string ConvertControllerFilePathToRapidFilePath(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    using (FileSystem fs = new FileSystem())
                    {
                        // path now holds the converted text, and that text is what gets returned
                        // when it does not start with '('.
                        path = fs.ConvertFilePath2EnvironmentVariables(path);
                        if (path.StartsWith("("))
                        {
                            int dollerIndex = path.IndexOf('$');
                            // The text between '(' and '$' becomes the prefix, and everything from
                            // two characters past '$' follows a colon; a converted text such as
                            // "(HOME$)dir/f" gives "HOME:dir/f". A '(' with no later '$' makes
                            // IndexOf return -1, so Substring throws and control reaches the
                            // handler below.
                            return path.Substring(1, dollerIndex - 1) + ":" + path.Substring(dollerIndex + 2);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If the handler returns, the result is whatever path held when the failure
                // happened: either the input or the converted text.
                ExceptionHelp.GenerateException(this, "ConvertControllerFilePathToRapidFilePath", ex);
            }
            return path;
        }

        /// <summary>
        /// Returns true only when pathProcName is a dynamic procedure name and its file, after path
        /// conversion, declares procName. A name that is not dynamic, or any exception, gives
        /// false.
        /// </summary>
        public bool DynamicProcExists(string pathProcName)
        {
            try
            {
                string filePath;
                string procName;
                if (!ProductionManagerData.IsDynamicProcName(pathProcName, out filePath, out procName))
                    return false;

                string controllerFilePath = Instance.ConvertRapidFilePathToControllerFilePath(filePath);

                using (Controller myController = new Controller())
                using (DRAVEVIO.Robotics.Controllers.FileSystemDomain.FileSystem fileSystem = myController.FileSystem)
                using (ProcedureParser procParser = ProcedureParser.CreateInstance())
                    return procParser.GetProcedureNames(controllerFilePath, false).Contains(procName);
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion
    }
}
