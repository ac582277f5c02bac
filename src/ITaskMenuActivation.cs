/*
 * Declares parameterless TaskMenuActivate and TaskMenuDeactivate calls for implementing classes.
 */
namespace DRAVEVIO.Robotics.Processes.Gap
{
	interface ITaskMenuActivation
	{
		void TaskMenuActivate();
		void TaskMenuDeactivate();
	}
}
