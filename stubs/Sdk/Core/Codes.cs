// Stand-in: the controller return codes that the stand-in SDK throws in GeneralException.HResult.
namespace DRAVEVIO.Robotics.StandIn
{
    /// <summary>
    /// Return codes of the virtual controller. Dcl.ReturnCodeRobAPI names those the view tests by name.
    /// </summary>
    internal static class Codes
    {
        internal const int SystemFailure = -1073445879;
        internal const int RapidNonExist = -1073445886;
        internal const int UnableToOpenFile = -1073445860;
        internal const int ReservedWord = -1073442816;
        internal const int DataInUse = -1073442805;
        internal const int NameTaken = -1073442812;
        internal const int PathNotFound = -1073478141;
        internal const int SharingViolation = -1073438712;
        internal const int SearchNotFound = -1073414145;
        internal const int ProgramRunning = -1073442787;
        internal const int MastershipHeld = -1073445862;
    }
}
