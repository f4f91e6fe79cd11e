/*
 * Saves each given file into one folder under its own name, and shares a single settings control
 * among all copy tasks, pointing it at whichever task asks for it.
 */
namespace Cappuccino.Engine.Tasks
{
    using System;
    using System.IO;
    using System.Windows.Forms;

    using Cappuccino.Tripleshot.Controls;
    [TaskSettings("Save", "Media/disk.png")]
    public class CopyTask : Task
    {
        private static EditCopyControl _editCopyControl;

        public static EditCopyControl EditCopyControl
        {
            get
            {
                // The shared control is built again once it has been disposed, so a caller never
                // gets back a disposed control.
                if (_editCopyControl == null ||
                    _editCopyControl.IsDisposed)
                {
                    _editCopyControl = new EditCopyControl();
                }
                return _editCopyControl;
            }
        }
              

        public string Directory { get; set; }

        public bool IsOverwrite { get; set; }

        public CopyTask()
        {
            this.Directory = ".\\";
            this.IsOverwrite = true;
        }

        public override Control CreateSettingsControl()
        {
            EditCopyControl.CopyTask = this;
            return EditCopyControl;
        }

        public override string GenerateDescription()
        {
            if (this.Directory != null)
            {
                return String.Format("Save to {0}", this.Directory);
            }
            return base.GenerateDescription();
        }

        public override void PerformTask(string[] fileNames)
        {
            foreach (string file in fileNames)
            {
                string fileName = Path.GetFileName(file);
                // The target is the folder, a backslash, then the bare name: folder C:\Out and
                // file D:\a\shot.png give C:\Out\shot.png; with IsOverwrite false an existing
                // target makes File.Copy throw.
                File.Copy(file, this.Directory + @"\" + fileName, this.IsOverwrite);
            }
        }
    }
}
