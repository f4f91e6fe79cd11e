namespace Cappuccino.Engine.Ftp
{
    using System;

    /// <summary>
    /// Where and as whom an FtpClient connects, and the folder that Login changes to.
    /// </summary>
    public class FtpConnectionInfo
    {
        private string _password;

        public string Host { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Path { get; set; }

        public FtpConnectionInfo()
        {
            this.Port = 21;
            this.Path = "/";
        }

        public void SetPassword(string password)
        {
            this._password = password;
        }

        public string GetPassword()
        {
            return this._password;
        }
    }
}
