namespace Cappuccino.Engine.Tasks
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Base of every task that the engine performs on the files given to it.
    /// </summary>
    public abstract class Task
    {
        /// <summary>
        /// Returns a control that edits this task's public properties.
        /// </summary>
        public virtual Control CreateSettingsControl()
        {
            PropertyGrid grid = new PropertyGrid();
            grid.SelectedObject = this;
            return grid;
        }

        /// <summary>
        /// Returns the name given in the task type's [TaskSettings].
        /// </summary>
        public virtual string GenerateDescription()
        {
            return TaskSettingsAttribute.Get(this.GetType()).Name;
        }

        public abstract void PerformTask(string[] fileNames);
    }
}
