using DRAVEVIO.Robotics.Processes.ProductionManager;

namespace DRAVEVIO.Robotics.Processes.Gap
{
    /// <summary>
    /// Method signature for the callout to a RAPID data modifier for adv part/pos list employed by ProductionManager
    /// </summary>
	/// <param name="taskName">The task in the robot whose data is to be modified</param>
	/// <param name="data">The generic data structure that uniquely identifies the procedure to be modified</param>
    public delegate void OnDataModifier(string taskName, IProductionManagerData data);
}
