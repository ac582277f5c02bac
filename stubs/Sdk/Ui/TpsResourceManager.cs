// Stand-in for the vendor SDK's TpsResourceManager: texts and images of a resource assembly, or the pendant's own texts.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace DRAVEVIO.Robotics.Tps.Resources
{
    /// <summary>
    /// Texts by key (a .resources set of an assembly) and images by file name (manifest
    /// resources whose logical name is the file name). The default instance reads the pendant's
    /// own texts from this assembly (Ui/PendantTexts.resx).
    /// </summary>
    public class TpsResourceManager
    {
        /// <summary>Base name of the pendant's own texts (the resx's logical name without ".resources").</summary>
        internal const string PendantTextsBaseName = "DRAVEVIO.Robotics.StandIn.PendantTexts";
        private readonly ResourceManager _resourceManager;
        private readonly Assembly _assembly;

        /// <summary>The pendant's own texts.</summary>
        public TpsResourceManager()
            : this(PendantTextsBaseName, typeof(TpsResourceManager).Assembly)
        {
        }

        /// <summary>The texts of baseName and the images of the assembly.</summary>
        public TpsResourceManager(string baseName, Assembly assembly)
        {
            _assembly = assembly;
            _resourceManager = new ResourceManager(baseName, assembly);
        }

        /// <summary>The text of the key, null when there is none.</summary>
        public string GetString(string key)
        {
            if (key == null)
            {
                return null;
            }
            try
            {
                return _resourceManager.GetString(key);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }

        /// <summary>The image embedded under the file name (case-insensitive), null when unknown.</summary>
        public Image GetImage(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            string name = _assembly.GetManifestResourceNames()
                .FirstOrDefault(n => string.Equals(n, fileName, StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                return null;
            }
            using (Stream stream = _assembly.GetManifestResourceStream(name))
            {
                MemoryStream copy = new MemoryStream();
                stream.CopyTo(copy);
                copy.Position = 0;
                // The image keeps reading its stream, so the copy stays open with it.
                return Image.FromStream(copy);
            }
        }
    }
}
