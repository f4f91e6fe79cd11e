/*
 * Checks the window and the copy editor through their controls. Clicking toolbar buttons must add
 * tasks to the shared engine in click order, and the copy editor must show a task's values and
 * write edits back.
 */
namespace Cappuccino.Tests
{
    using System;
    using System.Linq;
    using System.Windows.Forms;
    using Xunit;

    using Cappuccino.Engine;
    using Cappuccino.Engine.Tasks;
    using Cappuccino.Tripleshot;
    using Cappuccino.Tripleshot.Controls;

    public class FormTests
    {
        [Fact]
        public void MainFormOffersEachTaskTypeAndChoosingOneAddsItToTheEngine()
        {
            // The engine is shared, so tasks left by other tests are cleared first, letting the
            // new tasks sit at indexes 0 and 1.
            CappuccinoEngine.Instance.Tasks.Clear();
            using (MainForm form = new MainForm())
            {
                ToolStrip toolStrip = form.Controls.OfType<ToolStrip>().Single();
                ToolStripItem save = toolStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == "Save");
                ToolStripItem program = toolStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == "Program");

                program.PerformClick();
                save.PerformClick();

                Assert.IsType<ExecuteProgramTask>(CappuccinoEngine.Instance.Tasks[0]);
                Assert.IsType<CopyTask>(CappuccinoEngine.Instance.Tasks[1]);
                // A non-null image shows that the icon file named in the task type's settings was
                // loaded.
                Assert.NotNull(save.Image);
            }
        }

        [Fact]
        public void EditCopyControlShowsItsTaskAndWritesEditsBack()
        {
            CopyTask task = new CopyTask();
            task.Directory = "/first";
            using (EditCopyControl control = new EditCopyControl())
            {
                control.CopyTask = task;
                TextBox directory = control.Controls.OfType<TextBox>().Single();
                CheckBox overwrite = control.Controls.OfType<CheckBox>().Single();
                Assert.Equal("/first", directory.Text);
                // No overwrite value is set here, so this expects a new CopyTask to start with
                // overwrite on.
                Assert.True(overwrite.Checked);

                directory.Text = "/second";
                overwrite.Checked = false;

                Assert.Equal("/second", task.Directory);
                Assert.False(task.IsOverwrite);
            }
        }
    }
}
