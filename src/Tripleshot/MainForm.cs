/*
 * Builds the main window from the task types the engine finds, giving each a toolbar button and an
 * icon. Clicking a button creates a new task and adds it to the shared engine and to the list.
 * Selecting a list item puts that task's settings control into the right-hand panel, and leaving
 * the panel refreshes the list texts. Run asks for files and hands them to the engine. Errors the
 * engine reports come back through its event and are shown as message boxes while the form lives.
 */
namespace Cappuccino.Tripleshot
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    using Cappuccino.Engine;
    using Cappuccino.Engine.Tasks;

    /// <summary>
    /// The window where the user adds tasks, edits their settings and runs them on chosen files.
    /// </summary>
    public class MainForm : Form
    {
        private readonly ToolStrip _toolStrip = new ToolStrip();
        private readonly ListView _taskList = new ListView();
        private readonly SplitContainer _split = new SplitContainer();
        private readonly ImageList _icons = new ImageList();

        public MainForm()
        {
            this.Text = "Tripleshot";
            this.ClientSize = new Size(640, 400);

            foreach (Type type in CappuccinoEngine.Instance.TaskTypes)
            {
                TaskSettingsAttribute settings = TaskSettingsAttribute.Get(type);
                // IconPath is taken relative to the program's folder, not the working directory; a
                // missing file makes Image.FromFile throw, and the constructor fails.
                Image icon = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings.IconPath));
                // Keyed by the type's full name, the same key AddTask gives each list item, so an
                // item picks its icon without keeping an index.
                this._icons.Images.Add(type.FullName, icon);
                // A separate local per iteration, so each button's handler creates the type it was
                // made for.
                Type taskType = type;
                this._toolStrip.Items.Add(settings.Name, icon, delegate { this.AddTask((Task)Activator.CreateInstance(taskType)); });
            }
            this._toolStrip.Items.Add(new ToolStripSeparator());
            this._toolStrip.Items.Add("Run...", null, delegate { this.RunTasks(); });

            this._taskList.Dock = DockStyle.Fill;
            this._taskList.View = View.Details;
            this._taskList.HeaderStyle = ColumnHeaderStyle.None;
            this._taskList.Columns.Add("Task", 300);
            this._taskList.FullRowSelect = true;
            this._taskList.HideSelection = false;
            this._taskList.MultiSelect = false;
            this._taskList.SmallImageList = this._icons;
            this._taskList.SelectedIndexChanged += delegate { this.ShowSettings(); };

            this._split.Dock = DockStyle.Fill;
            this._split.Panel1.Controls.Add(this._taskList);
            // Settings are written back as they are edited; the descriptions follow once the
            // user leaves the settings.
            this._split.Panel2.Leave += delegate { this.RefreshDescriptions(); };
            this.Controls.Add(this._split);
            this.Controls.Add(this._toolStrip);

            CappuccinoEngine.Instance.ExceptionRaised += this.ShowException;
            // The engine is a static instance that outlives the form, so the handler is removed on
            // dispose; otherwise the engine would keep showing errors on a closed form.
            this.Disposed += delegate { CappuccinoEngine.Instance.ExceptionRaised -= this.ShowException; };
        }

        private void AddTask(Task task)
        {
            CappuccinoEngine.Instance.Tasks.Add(task);
            ListViewItem item = this._taskList.Items.Add(task.GenerateDescription(), task.GetType().FullName);
            item.Tag = task;
            // Selecting the new item raises SelectedIndexChanged, which opens its settings at
            // once.
            item.Selected = true;
        }

        private void ShowSettings()
        {
            this._split.Panel2.Controls.Clear();
            // With MultiSelect off, the count is 0 or 1; it is 0 when the selection is cleared,
            // which leaves the panel empty.
            if (this._taskList.SelectedItems.Count == 1)
            {
                Control settings = ((Task)this._taskList.SelectedItems[0].Tag).CreateSettingsControl();
                settings.Dock = DockStyle.Fill;
                this._split.Panel2.Controls.Add(settings);
            }
        }

        private void RefreshDescriptions()
        {
            foreach (ListViewItem item in this._taskList.Items)
            {
                item.Text = ((Task)item.Tag).GenerateDescription();
            }
        }

        private void RunTasks()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Multiselect = true;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    CappuccinoEngine.Instance.PerformTasks(dialog.FileNames);
                }
            }
        }

        private void ShowException(Exception ex)
        {
            MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
