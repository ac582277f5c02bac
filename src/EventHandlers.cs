/*
 * Callback signatures that pass the TaskLink or MenuData whose state, enable or result changed.
 */
namespace DRAVEVIO.Robotics.Processes.Gap
{
    public delegate void StateChangeHandler(TaskLink sender);
    public delegate void EnableChangeHandler(MenuData sender);
    public delegate void ResultReturnedHandler(MenuData menuData);
}
