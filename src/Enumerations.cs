using System;

namespace DRAVEVIO.Robotics.Processes.Gap
{
    /// <summary>
    /// Enumeration for permits required in PMC for downloading data.
    /// </summary>
	public enum PMAppGrants
	{
		/// <summary>
		/// Members keep their default values 0 to 5, so reordering them changes their numeric
		/// values.
		/// </summary>
		PM_SEL_PARTS,
		PM_EDIT_PARTS,
		PM_RUNMENUUSERLEV,
		PM_EDIT_MENUS,
		PM_DBG_PARTS,
        PM_SEAMDISP,
        PM_SKIP
	}

    enum EditMode
    {
        /// <summary>
        /// Values are explicit and consecutive from 0; keep them fixed if they are stored or
        /// compared as numbers.
        /// </summary>
        Normal = 0,
        Num = 1,
        Dnum = 2,
        Bool = 3,
        String = 4,
        TaskList = 5,
        Station = 6,
        Module = 7,
        Proc = 8,
        SelectProc = 9,
        BrowseProc = 10,
        Image = 11,
        BrowseImage = 12,
		AdvPartMode = 13,
		PosListMode = 14
    }

    /// <summary>
    /// Valid identifier results for a RAPID identifier.
    /// </summary>
    public enum ValidIdentifierResult 
	{
		OK,
		Empty,
		InvalidChar,
		TooManyChars,
		ReservedWord,
		Unknown
	}

    /// <summary>
    /// Enumeration of the gap views types
    /// </summary>
    public enum MenuDataType
    {
	    /// <summary>
	    /// Numbering starts at 1, so Service is 2 and the default value 0 matches neither member.
	    /// </summary>
	    Setup = 1,
        Service
    }

	/// <summary>
	/// Enumeration for run mode operation.  States used to display status in gap view.
	/// </summary>
    public enum GapState
    {
        /// <summary>
        /// Not Executing - Default start-up state for gap view before anything is running.
        /// </summary>
        NotExecuting = 0,

        /// <summary>
        /// Ready - A grey indicator is shown if gap view is in state ready.  
        /// Both the Pick Part and Pick Misc Routine menu's are active when the indicator is in this state.
        /// </summary>
        Ready = 1,

        /// <summary>
        /// Executing Setup Routine - An orange indicator is shown when gap view is executing setup a routine.  
        /// The Pick Part and Pick Misc Routine menu's are disabled during this time.
        /// </summary>
        ExecSetupRoutine = 2,

        /// <summary>
        /// Executing Part - A yellow indicator is shown when gap view is executing a part.  
        /// The Pick Part and Pick Misc Routine menus are disabled during this time.
        /// </summary>
        ExecPart = 3,

        /// <summary>
        /// Executing Service Routine - A red indicator is shown when gap view is executing a miscellaneous routine using the service routine menu.  
        /// The Pick Part and Pick Misc Routine menus are disabled during this time.
        /// </summary>
        ExecServiceRoutine = 4,
    }

    /// <summary>
    /// A set of values that determine when a debug operation is considered allowable
    /// </summary>
    public enum DebugPartType
    {
        /// <summary>
        /// A TestPart statement was encountered in the RAPID program
        /// </summary>
        TestPart,
        /// <summary>
        /// The interpreter was executing towards a destination
        /// </summary>
        DebugToPart,
        /// <summary>
        /// A TestPart statement was encountered, or the interpreter was executing towards a destination
        /// </summary>
        DebugAll
    }

    /// <summary>
    /// Procedure type sent in the second field of GapNextProc. Setup (1) and Service (2) are sent
    /// as MenuDataType values; Startup runs a part procedure.
    /// </summary>
    public enum ProcType
    {
        Startup = 3
    }
}
