/*
 * Gives one CopyTask a small form: a text box for its folder and a check box for its overwrite
 * setting. Both fields write straight back to the task as they change. Assigning CopyTask fills
 * both fields from the task, and the change events this raises write the same values back, so the
 * task is left as it was.
 */
namespace Cappuccino.Tripleshot.Controls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using Cappuccino.Engine.Tasks;

    /// <summary>
    /// Edits the folder and the overwrite setting of one CopyTask.
    /// </summary>
    public class EditCopyControl : UserControl
    {
        private CopyTask _copyTask;
        private readonly TextBox _directoryBox = new TextBox();
        private readonly CheckBox _overwriteBox = new CheckBox();

        public EditCopyControl()
        {
            this.Size = new Size(300, 60);
            Label label = new Label();
            label.Text = "Folder:";
            label.SetBounds(3, 6, 60, 20);
            // The anchor lets the box widen with the control, while the label keeps its 60-pixel
            // column.
            this._directoryBox.SetBounds(66, 3, 231, 20);
            this._directoryBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            // Each keystroke writes the whole text back, so the task always holds what the box
            // shows.
            this._directoryBox.TextChanged += delegate { this._copyTask.Directory = this._directoryBox.Text; };
            this._overwriteBox.Text = "Overwrite existing files";
            this._overwriteBox.SetBounds(66, 29, 200, 20);
            this._overwriteBox.CheckedChanged += delegate { this._copyTask.IsOverwrite = this._overwriteBox.Checked; };
            this.Controls.AddRange(new Control[] { label, this._directoryBox, this._overwriteBox });
        }

        /// <summary>
        /// The task that the fields show and write back to.
        /// </summary>
        public CopyTask CopyTask
        {
            get { return this._copyTask; }
            set
            {
                this._copyTask = value;
                this._directoryBox.Text = value.Directory;
                this._overwriteBox.Checked = value.IsOverwrite;
            }
        }
    }
}
