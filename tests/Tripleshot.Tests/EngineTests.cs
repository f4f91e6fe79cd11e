// The engine is one shared instance, so no two tests run at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Cappuccino.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Xunit;

    using Cappuccino.Engine;
    using Cappuccino.Engine.Tasks;

    public class EngineTests : IDisposable
    {
        /// <summary>
        /// Each test gets a fresh random folder under the temp path, since xUnit creates a new
        /// instance for each test; Dispose deletes the folder with all its contents.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public EngineTests()
        {
            Directory.CreateDirectory(this._dir);
        }

        public void Dispose()
        {
            Directory.Delete(this._dir, true);
        }

        private string MakeFile(string name, string text)
        {
            string path = Path.Combine(this._dir, name);
            // Creating the parent first lets names such as "in/a.txt" land in subfolders.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Runs the tasks through the engine and returns the errors that reached its event.
        /// </summary>
        private List<Exception> Run(string[] files, params Task[] tasks)
        {
            List<Exception> errors = new List<Exception>();
            CappuccinoEngine.ExceptionEvent record = errors.Add;
            // The shared engine keeps its tasks between tests, so they are cleared before this
            // test's tasks are added in the given order.
            CappuccinoEngine.Instance.Tasks.Clear();
            CappuccinoEngine.Instance.Tasks.AddRange(tasks);
            CappuccinoEngine.Instance.ExceptionRaised += record;
            try
            {
                CappuccinoEngine.Instance.PerformTasks(files);
            }
            finally
            {
                // Removed in finally, so a failing run does not leave this list subscribed for
                // later tests.
                CappuccinoEngine.Instance.ExceptionRaised -= record;
            }
            return errors;
        }

        [Fact]
        public void SaveCopiesEachFileIntoItsFolder()
        {
            // The second name has a space, so the copy must keep the name whole.
            string[] files = { this.MakeFile("in/a.txt", "one"), this.MakeFile("in/b c.txt", "two") };
            CopyTask save = new CopyTask();
            save.Directory = Path.Combine(this._dir, "out");
            Directory.CreateDirectory(save.Directory);

            Assert.Empty(this.Run(files, save));
            Assert.Equal("one", File.ReadAllText(Path.Combine(save.Directory, "a.txt")));
            Assert.Equal("two", File.ReadAllText(Path.Combine(save.Directory, "b c.txt")));
        }

        [Fact]
        public void SaveOntoAnExistingFileWithoutOverwriteReportsTheErrorAndTheNextTaskRuns()
        {
            string[] files = { this.MakeFile("in/a.txt", "new") };
            this.MakeFile("kept/a.txt", "old");
            CopyTask refused = new CopyTask();
            refused.Directory = Path.Combine(this._dir, "kept");
            // kept/a.txt already exists, so this task must fail without overwrite. The test
            // expects exactly one error, an IOException, with the old text kept and the next task
            // still copying the file.
            refused.IsOverwrite = false;
            CopyTask next = new CopyTask();
            next.Directory = Directory.CreateDirectory(Path.Combine(this._dir, "next")).FullName;

            List<Exception> errors = this.Run(files, refused, next);

            Assert.IsAssignableFrom<IOException>(Assert.Single(errors));
            Assert.Equal("old", File.ReadAllText(Path.Combine(refused.Directory, "a.txt")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(next.Directory, "a.txt")));
        }

        [Fact]
        public void ProgramStartsTheExecutableOncePerFileWithTheQuotedPathAndWaits()
        {
            string log = Path.Combine(this._dir, "args.log");
            ExecuteProgramTask program = new ExecuteProgramTask();
            // The script sleeps half a second, then appends its first argument as one line; "b
            // c.txt" arrives as one argument only if the path was quoted.
            program.Executable = this.MakeFile("record.sh", "#!/bin/sh\nsleep 0.5\necho \"$1\" >> '" + log + "'\n");
            program.IsWaitForExit = true;
            // The written script has no execute bit until chmod runs, and WaitForExit makes sure
            // chmod has finished before the task starts the script.
            System.Diagnostics.Process.Start("chmod", "+x " + program.Executable).WaitForExit();
            string[] files = { this.MakeFile("in/a.txt", "one"), this.MakeFile("in/b c.txt", "two") };

            Assert.Empty(this.Run(files, program));
            // Each run sleeps before it writes, so the lines are there only if each was waited for.
            Assert.Equal(files, File.ReadAllLines(log));
        }

        [Theory]
        [InlineData("")]
        [InlineData("/no/such/program")]
        public void ProgramWithoutAnExecutableReportsTheError(string executable)
        {
            ExecuteProgramTask program = new ExecuteProgramTask();
            program.Executable = executable;

            Assert.Single(this.Run(new[] { this.MakeFile("a.txt", "one") }, program));
        }
    }
}
