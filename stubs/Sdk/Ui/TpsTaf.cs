// Stand-in for the vendor SDK's pendant view framework (Tps.Taf): view setup and the host's launch services.
namespace DRAVEVIO.Robotics.Tps.Taf
{
    /// <summary>A pendant view that the host installs and uninstalls.</summary>
    public interface ITpsViewSetup
    {
        /// <summary>Called once after creation; sender is the host (ITpsViewLaunchServices).</summary>
        bool Install(object sender, object data);

        void Uninstall();
    }

    /// <summary>The host's services for opening further views.</summary>
    public interface ITpsViewLaunchServices
    {
        /// <summary>Opens the class of an assembly file as a view; false on failure.</summary>
        bool LaunchView(string assemblyName, string className, object initData, bool allowMultiple, out object viewObject);

        /// <summary>Opens a standard pendant view (the RAPID editor) with its init data; false on failure.</summary>
        bool LaunchView(FpStandardView view, object initData, bool allowMultiple, out object viewObject);
    }

    /// <summary>The standard pendant views.</summary>
    public enum FpStandardView
    {
        RapidEditor
    }

    /// <summary>Where the RAPID editor opens: task, module and 1-based row.</summary>
    public class RapidEditorInitData
    {
        public RapidEditorInitData(string taskName, string moduleName, int row)
        {
            TaskName = taskName;
            ModuleName = moduleName;
            Row = row;
        }

        internal string TaskName { get; private set; }

        internal string ModuleName { get; private set; }

        internal int Row { get; private set; }

        /// <summary>"task T_ROB1, module PartMod, row 12".</summary>
        public override string ToString()
        {
            return string.Format("task {0}, module {1}, row {2}", TaskName, ModuleName, Row);
        }
    }
}
