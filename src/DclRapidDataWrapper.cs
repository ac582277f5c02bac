using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Processes.Gap
{
    /// <summary>
    /// Something to overcome a problem with how DRAVEVIO.Robotics.Dcl.Rapid.RapidData 
    /// determines whether a data declaration is real or not.
    /// </summary>
	public class DclRapidDataWrapper : RapidData
	{
	    /// <summary>
	    /// Private so the only way in is IsDataDeclared, which disposes the instance right after
	    /// reading one flag.
	    /// </summary>
	    private DclRapidDataWrapper(RapidDataInfo dataInfo)
            : base(dataInfo)
	    {
	    }

	    private bool IsDeclaredInternally
	    {
	        // Reads the base RapidData.IsDeclared through the wrapper so the check runs on a
	        // short-lived instance built from the given dataInfo.
	        get { return base.IsDeclared; }
	    }

		/// <summary>
		/// Determine whether or not the PERS/VAR/CONST in the program is declared.
		/// Bug in RAPID.NET returns RapidData.IsDeclared as true even if data 
		/// is declared without a value (VAR string path_gap;).
		/// </summary>
		/// <param name="dataInfo"></param>
		/// <returns>True if data is declared properly with a value</returns>
        public static bool IsDataDeclared(RapidDataInfo dataInfo)
        {
            // The using block disposes the wrapper once the flag is read, so no RapidData object
            // outlives the call.
            using (DclRapidDataWrapper dw = new DclRapidDataWrapper(dataInfo))
            {
                return dw.IsDeclaredInternally;
            }
        }
    }
}
