/*
 * Value type that pairs a task name with an EditMode and an Edited flag, which starts false; the
 * one-argument constructor leaves TaskName null.
 */
namespace DRAVEVIO.Robotics.Processes.Gap
{
    internal struct ItemEditMode
    {
        public string TaskName;
        public EditMode EditMode;
        public bool Edited;

        public ItemEditMode(string taskName, EditMode editMode)
        {
            TaskName = taskName;
            EditMode = editMode;
            Edited = false;
        }

        public ItemEditMode(EditMode editMode)
            : this(null, editMode)
        {
        }
    }
}
