// Stand-in for the vendor SDK's pendant application framework base (Taf.Base): activation, setup, registration attributes, assembly loading.
using System;
using System.IO;
using System.Reflection;

namespace DRAVEVIO.Robotics.Taf.Base
{
    /// <summary>Loads the add-on assemblies that sit beside the SDK.</summary>
    public static class TafAssembly
    {
        /// <summary>Loads an assembly by file name from the folder of the SDK assembly (the program's folder).</summary>
        public static Assembly Load(string name)
        {
            string folder = Path.GetDirectoryName(typeof(TafAssembly).Assembly.Location);
            return Assembly.LoadFrom(Path.Combine(folder, name));
        }
    }

    /// <summary>A view that the host activates when it is shown and deactivates when it is hidden.</summary>
    public interface ITacActivation
    {
        void Activate();

        void Deactivate();
    }

    /// <summary>A view that the host installs after creating it and uninstalls before destroying it.</summary>
    public interface ITacSetup
    {
        /// <summary>Called once after creation; sender is the host (ITpsViewLaunchServices).</summary>
        bool Install(object sender, object data);

        void Uninstall();
    }

    /// <summary>Kind of container entry of a TacAttribute.</summary>
    public enum TacContainerType
    {
        OPTION
    }

    /// <summary>Where a start-panel entry appears.</summary>
    public enum TacStartPanelItemTag
    {
        OptionsController
    }

    /// <summary>Registers a view as an entry of a framework container (menu text key and icon).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TacAttribute : Attribute
    {
        public TacAttribute(TacContainerType containerType, string textKey, string imageFile)
        {
            ContainerType = containerType;
            TextKey = textKey;
            ImageFile = imageFile;
        }

        internal TacContainerType ContainerType { get; private set; }

        internal string TextKey { get; private set; }

        internal string ImageFile { get; private set; }
    }

    /// <summary>Registers a view as a start-panel (main menu) entry: text key, assembly and class to launch.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TacStartPanelInfoAttribute : Attribute
    {
        public TacStartPanelInfoAttribute(string textKey, string assemblyFile, string className)
        {
            TextKey = textKey;
            AssemblyFile = assemblyFile;
            ClassName = className;
        }

        /// <summary>Icon file name.</summary>
        public string ImagePath { get; set; }

        public TacStartPanelItemTag ItemTag { get; set; }

        /// <summary>File name of the assembly holding the entry's texts.</summary>
        public string ResourceAssembly { get; set; }

        /// <summary>Resource base name of the entry's texts.</summary>
        public string ResourceBaseName { get; set; }

        internal string TextKey { get; private set; }

        internal string AssemblyFile { get; private set; }

        internal string ClassName { get; private set; }
    }
}
