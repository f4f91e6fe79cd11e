namespace Cappuccino.Engine
{
    using System;
    using System.Collections.Generic;

    using Cappuccino.Engine.Tasks;

    /// <summary>
    /// Holds the tasks that the user added and performs them in order on the files given.
    /// </summary>
    public class CappuccinoEngine
    {
        private static readonly CappuccinoEngine _instance = new CappuccinoEngine();

        public static CappuccinoEngine Instance
        {
            get { return _instance; }
        }

        public delegate void ExceptionEvent(Exception exception);

        /// <summary>
        /// Raised for each error that a task reports or throws.
        /// </summary>
        public event ExceptionEvent ExceptionRaised;

        public List<Task> Tasks { get; private set; }

        public CappuccinoEngine()
        {
            this.Tasks = new List<Task>();
        }

        /// <summary>
        /// The task types that can be added: each class deriving from Task that carries
        /// [TaskSettings].
        /// </summary>
        public Type[] TaskTypes
        {
            get
            {
                return Array.FindAll(typeof(Task).Assembly.GetTypes(), delegate(Type type)
                {
                    return type.IsSubclassOf(typeof(Task)) && TaskSettingsAttribute.Get(type) != null;
                });
            }
        }

        public void OnException(Exception ex)
        {
            if (this.ExceptionRaised != null)
            {
                this.ExceptionRaised(ex);
            }
        }

        /// <summary>
        /// Performs each task in order; an exception that one throws is reported and the next
        /// task still runs.
        /// </summary>
        public void PerformTasks(string[] fileNames)
        {
            foreach (Task task in this.Tasks)
            {
                try
                {
                    task.PerformTask(fileNames);
                }
                catch (Exception ex)
                {
                    this.OnException(ex);
                }
            }
        }
    }
}
