namespace Cappuccino.Engine.Tasks
{
    using System;

    /// <summary>
    /// Marks a task type that the user can add, with its display name and the path of its icon,
    /// relative to the program's folder.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TaskSettingsAttribute : Attribute
    {
        public string Name { get; private set; }
        public string IconPath { get; private set; }

        public TaskSettingsAttribute(string name, string iconPath)
        {
            this.Name = name;
            this.IconPath = iconPath;
        }

        /// <summary>
        /// Returns the attribute on the given type, or null when it has none.
        /// </summary>
        public static TaskSettingsAttribute Get(Type type)
        {
            return (TaskSettingsAttribute)Attribute.GetCustomAttribute(type, typeof(TaskSettingsAttribute));
        }
    }
}
