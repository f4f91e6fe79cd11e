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
                    // with IsWaitForExit the program must exit before the next file is opened.
                    Process process = Process.Start(Executable, "\"" + file + "\"");
                    if (this.IsWaitForExit && process != null)
                    {
                        process.WaitForExit();
                    }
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
