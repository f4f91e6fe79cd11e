namespace Cappuccino.Engine.Tasks
{
    using System;
    using System.Diagnostics;


    [TaskSettings("Program", "Media/application_osx_terminal.png")]
    public class ExecuteProgramTask : Task
    {
        
        public string Executable { get; set; }
		public bool IsWaitForExit { get; set; }

        public override void PerformTask(string[] fileNames)
        {
            try
            {
                foreach (string file in fileNames)
                {
                    // Each file is passed as one quoted argument so paths with spaces stay whole;
                    // the program is started and not waited for, so IsWaitForExit has no effect
                    // here.
                    Process.Start(Executable, "\"" + file + "\"");
                }
            }
            catch (Exception ex)
            {
                // The first failing start ends the loop, so later files are not opened.
                CappuccinoEngine.Instance.OnException(ex);
            }
        }

    }
}
