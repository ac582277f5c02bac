using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Processes.ProductionManager
{
    /// <summary>
    /// Read/write interface for all kinds of Process data that can be defined in gapview ProductionManager ui
    /// </summary>
	public interface IProductionManagerData
	{
        /// <summary>
        /// The full name of the actual procedure in the program, including module name.
        /// (i.e. "myModule:myRoutine") gives procname = myRoutine and path = myModule
        /// </summary>
		string PathProcName { get; set; }
        /// <summary>
        /// The routine name, excluding any module, read-only, i.e. the last part of
        /// PathProcName
        /// </summary>
		string ProcName { get; }
        /// <summary>
        /// The routine title, or the same as Procname if no title, read-only,
        /// i.e. some programs have a different string to show on the gapview part menu button.
        /// </summary>
		string ProcTitle { get; }
        /// <summary>
        /// The long description of the procedure
        /// </summary>
		string Description { get; set; }
        /// <summary>
        /// The printed Tasklist value, containing the bitmask symbolic references
        /// as it appears in the program.
        /// </summary>
		string TaskList { get; }
        /// <summary>
        /// The array of string tasks that represents which task references are
        /// valid for this procedure, i.e. the last argument to the RoboticsProcess()
        /// call in the program.
        /// </summary>
        string[] TaskListItems { get; set; }
        /// <summary>
        /// Bitmask determining to what robot tasks the procedure is valid
        /// </summary>
		byte ValidStation { get; set; }
        /// <summary>
        /// PLC code of the procedure
        /// </summary>
		uint PlcCode { get; set; }
        /// <summary>
        /// URI to an image to display on gapview for this procedure
        /// </summary>
		string ImageRapidFileName { get; set; }
        /// <summary>
        /// A native object from the underlying RAPID Data Library, that is used to
        /// read (or write) data from the robot during the gapview session.
        /// </summary>
        RapidDataInfo RapidDataInfo { get; set; }

        /// <summary>
        /// Initialize the data item from the raw values array passed to the RAPID modifier
        /// </summary>
        /// <param name="valueAsArray">must be valid RAPID string constant content in array form, i.e. splitted around the RAPID string delimiter</param>
        void FillFromString(string[] valueAsArray);
    }
}
