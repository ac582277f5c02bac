using DRAVEVIO.Robotics.Processes.ProductionManager;

namespace DRAVEVIO.Robotics.Processes.Gap
{
	/// <summary>
	/// One task's result from CrossCheckProc. Data is null when no matching data was found in that
	/// task.
	/// </summary>
	public class CrossCheckItem
	{
		string _taskName;
		IProductionManagerData _data;
		bool _procExists;

		public bool ProcExists
		{
			get 
			{ 
				return _procExists; 
			}
			set
			{
				_procExists = value;
			}
		}
    /// <summary>
    /// The name of the task to check
    /// </summary>
		public string TaskName
		{
			get 
			{
				return _taskName;
			}
		}
    /// <summary>
    /// Data to be written for this Task
    /// </summary>
		public IProductionManagerData Data
		{
			get
			{
				return _data;
			}
		}
		public CrossCheckItem(string taskName, IProductionManagerData data, bool procExists)
		{
			_taskName = taskName;
			_data = data;
			_procExists = procExists;
		}
		/// <summary>
		/// ProcExists starts false; CrossCheckProc sets it true only after the proc check passes.
		/// </summary>
		public CrossCheckItem(string taskName, IProductionManagerData data)
			: this(taskName, data, false)
		{
		}
	}
}
