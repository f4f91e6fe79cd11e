/*
 * Describes a remote entry by name and kind, ordered so that directories sort before files.
 */
namespace Cappuccino.Engine.Tasks
{
    using System;

    public class FtpFile : IComparable<FtpFile>
    {
        public string FileName { get; set; }
        public bool IsDirectory { get; set; }

		public FtpFile()
		{
			this.FileName = string.Empty;
		}

        #region IComparable<FtpFile> Members

        public int CompareTo(FtpFile other)
        {

            // Entries of the same kind compare by name with culture-sensitive string ordering, so
            // a sorted list shows folders by name, then files by name.
            if (this.IsDirectory && other.IsDirectory)
                return this.FileName.CompareTo(other.FileName);
            else if (this.IsDirectory )
                return -1;
            else if (other.IsDirectory)
                return 1;
            else
            {
                return this.FileName.CompareTo(other.FileName);
            }
        }

        #endregion
    }
}
