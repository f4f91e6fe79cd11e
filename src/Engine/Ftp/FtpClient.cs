namespace Cappuccino.Engine.Ftp
{
	using System;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.IO;

	/// <summary>
	///	 Simple FTP client class with support of FTP resume
	/// </summary>
	/// <example>
	/// FtpClient client=new FtpClient("ftp.microsoft.com","user","password");
	/// client.BinaryMode=true;
	/// client.UploadStarted+=new UploadStartedEvent(client_UploadStarted);
	/// client.UploadedChunk+=new DownloadedChunkEvent(client_UploadedChunk);
	/// client.Upload("ResumeBigFile.txt",true);
	/// client.Close();	
	/// </example>
	public class FtpClient : IDisposable
	{
		
		#region Class fields
		protected FtpConnectionInfo _connectionInfo;
		
		protected string _message=null;
		protected string _reply=null;
		/// <summary>
		/// Received on the control socket and not read yet: the replies after the current one.
		/// </summary>
		protected string _received="";
		protected Socket _clientSocket=null;
		/// <summary>
		/// Size of every receive and send buffer, and of the reply buffer.
		/// </summary>
		protected int _blockSize;	   // temporary buffer size
		protected bool _loggedIn=false;

		/// <summary>
		/// ASCII maps non-ASCII characters in commands and replies to '?'.
		/// </summary>
		protected System.Text.Encoding _encoding;

		/// <summary>
		/// Status code of the last reply read, checked after each command.
		/// </summary>
		protected FtpStatusCode _retValue;
		#endregion

		#region Constructors

        public FtpClient()
        {
            this._blockSize = 4096;
            this._encoding = Encoding.ASCII;
            this._connectionInfo = new FtpConnectionInfo();
        }

        public FtpClient(string host, string username, string password)
            : this()
        {
            this._connectionInfo.Host = host;
            this._connectionInfo.UserName = username;
            this._connectionInfo.SetPassword(password);
        }


        /// <summary>
        /// Creates client for the given connection parameters
        /// </summary>        
        public FtpClient(FtpConnectionInfo connectionInfo)
            : this()
        {
            this._connectionInfo = connectionInfo;
        }


		#endregion

        public int BlockSize
        {
            get { return _blockSize; }
            set { _blockSize = value; }
        }

        /// <summary>
        /// Takes effect on the current session only and throws unless the server answers with 200.
        /// </summary>
        public bool BinaryMode
        {
            set
            {
                if (value)
                    SendCommand("TYPE I");
                else
                    SendCommand("TYPE A");
                if (_retValue != FtpStatusCode.CommandOK)
                    throw new IOException(_reply.Substring(4));
            }
        }

        public FtpConnectionInfo ConnectionInfo
        {
            get { return _connectionInfo; }
            set { _connectionInfo = value; }
        }


		#region Ftp Functions 
		/// <summary>
		/// Returns the remote file list by mask
		/// </summary>
        public string[] GetFileList(string mask)
        {
            Socket socketData;
            // The passive data connection must be opened before NLST so the server has somewhere
            // to send the listing.
            socketData = CreateDataSocket();
            SendCommand("NLST " + mask);
            if (!(_retValue == FtpStatusCode.OpeningData || _retValue == FtpStatusCode.DataAlreadyOpen))
            {
                socketData.Close();
                throw new IOException(_reply.Substring(4));
            }

            _message = "";

            // read in block by block
            byte[] buffer = new byte[_blockSize];
            int read;
            // Reading continues until the server closes the data connection, seen as a receive of
            // 0 bytes.
            do
            {
                read = socketData.Receive(
                    buffer,
                    buffer.Length,
                    System.Net.Sockets.SocketFlags.None);

                _message += _encoding.GetString(buffer, 0, read);
            } while (read > 0);

            // Split only on '\n', so entries keep any trailing '\r' and the last element is empty
            // when the listing ends in a newline.
            string[] result = _message.Split('\n');
            socketData.Close();
            // The final 226 reply arrives on the control socket only after the data socket is
            // closed.
            ReadReply();
            if (_retValue != FtpStatusCode.ClosingData)
            {
                throw new IOException(_reply.Substring(4));
            }

            return result;
        }

        /// <summary>
        /// Returns the size of remote file on FTP server
        /// </summary>
        /// <param name="fileName">Remote file name</param>
        /// <returns>res - file size</returns>
        public long GetFileSize(string fileName)
        {
            SendCommand("SIZE " + fileName);
            long size = 0;
            if (_retValue == FtpStatusCode.FileStatus)
            {
                // Everything after the three-digit code and separator must be a plain number or
                // long.Parse throws.
                size = long.Parse(_reply.Substring(4));
            }
            else
            {
                throw new IOException(_reply.Substring(4));

            }
            return size;

        }

        /// <summary>
        /// Returns working directory
        /// </summary>
        /// <returns>res - remote working directory</returns>
        public string GetWorkingDirectory()
        {

            SendCommand("PWD");

            // Returns the whole reply line, code included, not just the path.
            return this._reply;

        }


		#endregion

        /// <summary>
        /// Log in to server
        /// </summary>
        public void Login()
        {
            _clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _received = "";

            IPHostEntry host = Dns.GetHostEntry(_connectionInfo.Host);
            // Only the first resolved address is tried, and the socket is IPv4 only, so a host
            // resolving to IPv6 first fails.
            IPEndPoint socketIpEndPoint = new IPEndPoint(host.AddressList[0], _connectionInfo.Port);

            try
            {
                _clientSocket.Connect(socketIpEndPoint);
            }
            catch (Exception exc)
            {
                Cleanup();
                throw new IOException("Couldn't connect to remote server", exc);
            }

            // The server greets first; nothing may be sent until the 220 is read.
            ReadReply();
            if (_retValue != FtpStatusCode.SendUserCommand)
            {
                Close();
                throw new IOException(_reply.Substring(4));
            }

            SendCommand("USER " + _connectionInfo.UserName);

            if (!(_retValue == FtpStatusCode.SendPasswordCommand || _retValue == FtpStatusCode.LoggedInProceed))
            {
                Cleanup();
                throw new IOException(_reply.Substring(4));
            }

            // A 230 right after USER means no password is needed, so PASS is skipped.
            if (_retValue != FtpStatusCode.LoggedInProceed)
            {
                SendCommand("PASS " + _connectionInfo.GetPassword());

                if (!(_retValue == FtpStatusCode.LoggedInProceed || _retValue == FtpStatusCode.CommandExtraneous))
                {
                    Cleanup();
                    throw new IOException(_reply.Substring(4));
                }
            }

            _loggedIn = true;

            // Login ends by moving to the configured path; an empty or wrong path makes Login
            // throw though the session is open.
            Chdir(_connectionInfo.Path);
        }



        /// <summary>
        /// Download remote file
        /// </summary>
        /// <param name="remoteFileName">Remote file name</param>
        public void Download(string remoteFileName)
        {
            Download(remoteFileName, "", false);
        }

        /// <summary>
        /// Download remote file  with resume
        /// </summary>
        /// <param name="remoteFileName">Remote file name</param>
        /// <param name="resume">if true resume download</param>
        public void Download(string remoteFileName, bool resume)
        {
            Download(remoteFileName, "", resume);
        }

        /// <summary>
        /// Download remote file
        /// </summary>
        /// <param name="remoteFileName">Remote file name</param>
        /// <param name="localFileName">
        /// Local file name. If it is equal empty string <c>""</c> local
        /// file name will be equal remote file name
        /// </param>		
        public void Download(string remoteFileName, string localFileName)
        {
            Download(remoteFileName, localFileName, false);
        }

        /// <summary>
        /// Download remote file  with resume
        /// </summary>
        /// <param name="remoteFileName">Remote file name</param>
        /// <param name="localFileName">
        /// Local file name. If it is equal empty string <c>""</c> local
        /// file name will be equal remote file name
        /// </param>
        /// <param name="resume">
        /// If it is true and local file exists resume download
        /// </param>
        public void Download(string remoteFileName, string localFileName, bool resume)
        {
            // Binary mode is set first so the REST offset counts raw bytes, matching the local
            // file length.
            BinaryMode = true;
            if (localFileName.Equals(""))
            {
                localFileName = remoteFileName;
            }
            // The file is created empty so it can be opened with FileMode.Open, which needs an
            // existing file.
            if (!File.Exists(localFileName))
            {
                File.Create(localFileName).Close();
            }

            // Without resume the file is written from the start and cut where the data ends, so an
            // older longer file keeps no old tail and a refused download leaves it whole.
            FileStream output = new
                FileStream(localFileName, FileMode.Open);
            // The data connection is opened before REST and RETR, as passive mode requires.
            Socket socketData = CreateDataSocket();
            long offset = 0;

            if (resume)
            {
                // try to resume download

                offset = output.Length;

                if (offset > 0)
                {
                    SendCommand("REST " + offset);

                    // When the server rejects REST the whole file is fetched again from the start
                    // of the local file.
                    if (_retValue != FtpStatusCode.FileCommandPending)
                    {
                        offset = 0;
                    }

                }
                if (offset > 0)
                {
                    // seek file
                    output.Seek(offset, SeekOrigin.Begin);
                }
            }

            SendCommand("RETR " + remoteFileName);

            if (!(_retValue == FtpStatusCode.OpeningData || _retValue == FtpStatusCode.DataAlreadyOpen))
            {
                output.Close();
                socketData.Close();
                throw new IOException(_reply.Substring(4));
            }

            // Download raises UploadStarted too, with remote name then local name.
            if (UploadStarted != null)
            {
                this.UploadStarted(this, remoteFileName, localFileName);
            }

            // Each event reports the total received before its chunk, so after reading 4096 bytes
            // then 100 bytes the events report totals 0 and 4096; file length is always -1.
            long totalBytes = 0;
            long fileLength = -1;
            int read = -1;
            // read in block by block
            byte[] buffer = new byte[_blockSize];
            // Reading continues until the server closes the data connection, seen as a receive of
            // 0 bytes.
            do
            {
                read = socketData.Receive(buffer, buffer.Length, System.Net.Sockets.SocketFlags.None);
                output.Write(buffer, 0, read);
                FireDownload(read, totalBytes, fileLength);
                totalBytes += read;
            } while (read > 0);
            output.SetLength(output.Position);
            output.Close();


            socketData.Close();

            ReadReply();

            // Either 226 or 250 counts as a finished transfer.
            if (!(_retValue == FtpStatusCode.ClosingData || _retValue == FtpStatusCode.FileActionOK))
            {
                throw new IOException(_reply.Substring(4));
            }

        }

        /// <summary>
        /// Upload local file 
        /// (<see cref="FtpClient.Upload(string)">Read more and example</see>)
        /// </summary>
        /// <param name="fileName">Local file name</param>
        public void Upload(string fileName)
        {
            Upload(fileName, false);
        }


        /// <summary>
        /// Upload local file 
        /// (<see cref="FtpClient.Upload(string,bool)">Read more and example</see>)
        /// </summary>
        /// <param name="fileName">Local file name</param>
        /// <param name="resume">If it is true and file exists on the server
        /// that upload will be resumed</param>
        public void Upload(string fileName, bool resume)
        {

            // Only the bare name is sent to the server, so the file lands in the current remote
            // directory.
            FileInfo fi = new FileInfo(fileName);
            Socket socketData = CreateDataSocket();

            long offset = 0;

            if (resume)
            {
                try
                {
                    BinaryMode = true;
                    // On resume the remote size is the offset; any failure, such as the file being
                    // absent, starts from 0.
                    offset = GetFileSize(fi.Name);
                }
                catch
                {
                    offset = 0;
                }

            }

            if (offset > 0)
            {
                SendCommand("REST " + offset);
                // If REST is refused the upload restarts at 0 and the remote copy is replaced.
                if (_retValue != FtpStatusCode.FileCommandPending)
                {
                    offset = 0;
                }
            }

            SendCommand("STOR " + fi.Name);

            if (!(_retValue == FtpStatusCode.DataAlreadyOpen || _retValue == FtpStatusCode.OpeningData))
            {
                socketData.Close();
                throw new IOException(_reply.Substring(4));
            }


            FileStream input = new
                FileStream(fileName, FileMode.Open);


            // The local file skips the bytes already on the server, so both sides stay in step.
            if (offset != 0)
            {
                input.Seek(offset, SeekOrigin.Begin);
            }

            if (UploadStarted != null)
            {
                this.UploadStarted(this, _connectionInfo.Path + "/" + fi.Name, fileName);
            }

            // Unlike download, the totals start at 0 and file length is the whole local size even
            // when resuming.
            long totalBytes = 0;
            long fileLength = fi.Length;
            int read = -1;
            // read in block by block
            byte[] buffer = new byte[_blockSize];
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                socketData.Send(buffer, read, System.Net.Sockets.SocketFlags.None);
                FireUpload(read, totalBytes, fileLength);
                totalBytes += read;
            }
            input.Close();


            // Closing the data socket marks end of file for the server; the final reply only comes
            // after it.
            socketData.Close();

            ReadReply();

            if (!(_retValue == FtpStatusCode.ClosingData || _retValue == FtpStatusCode.FileActionOK))
            {
                throw new IOException(_reply.Substring(4));
            }

        }

        /// <summary>
        /// Raises the DownloadedChunk event
        /// </summary>
        /// 
        private void FireDownload(int bytes, long totalDownloadedBytes, long fileLength)
        {
            if (this.DownloadedChunk != null)
            {
                this.DownloadedChunk(this, bytes, totalDownloadedBytes, fileLength);
            }
        }
        /// <summary>
        /// Raises the UploadedChunk event
        /// </summary>
        private void FireUpload(int bytes, long totalUploadedBytes, long fileLength)
        {
            if (this.UploadedChunk != null)
            {
                this.UploadedChunk(this, bytes, totalUploadedBytes, fileLength);
            }

        }

        /// <summary>
        /// Delete remote file
        /// </summary>
        /// <param name="fileName">file to be deleted</param>
        public void DeleteRemoteFile(string fileName)
        {
            SendCommand("DELE " + fileName);
            if (_retValue != FtpStatusCode.FileActionOK)
            {
                throw new IOException(_reply.Substring(4));
            }
        }

        /// <summary>
        /// Rename file
        /// </summary>
        /// <param name="oldFileName">file to be renamed</param>
        /// <param name="newFileName">new name</param>
        public void RenameRemoteFile(string oldFileName, string newFileName)
        {
            SendCommand("RNFR " + oldFileName);
            if (_retValue != FtpStatusCode.FileCommandPending)
            {
                throw new IOException(_reply.Substring(4));
            }
            SendCommand("RNTO " + newFileName);
            if (_retValue != FtpStatusCode.FileActionOK)
            {
                throw new IOException(_reply.Substring(4));
            }

        }

        /// <summary>
        /// Create directory
        /// </summary>
        /// <param name="dirName">new directory name</param>
        public void Mkdir(string dirName)
        {
            SendCommand("MKD " + dirName);
            if (_retValue != FtpStatusCode.PathnameCreated)
            {
                throw new IOException(_reply.Substring(4));
            }
        }

        /// <summary>
        /// Delete remote directory
        /// </summary>
        /// <param name="dirName">directory to be deleted</param>
        public void Rmdir(string dirName)
        {

            SendCommand("RMD " + dirName);
            if (_retValue != FtpStatusCode.FileActionOK)
            {
                throw new IOException(_reply.Substring(4));
            }
        }

        /// <summary>
        /// Change current directory
        /// </summary>
        /// <param name="dirName">New current directory</param>
        public void Chdir(string dirName)
        {
            SendCommand("CWD " + dirName);
            if (_retValue != FtpStatusCode.FileActionOK)
            {
                throw new IOException(_reply.Substring(4));
            }
            // The stored path is updated only after the server accepts the change.
            _connectionInfo.Path = dirName;
        }


        #region Event handling
        /// <summary>
        /// Closes FTP control socket
        /// </summary>
        public void Close()
        {
            if (_clientSocket != null)
            {
                // QUIT is sent only when a control connection exists; its reply is read before the
                // socket is closed.
                SendCommand("QUIT");
            }
            Cleanup();


        }

        public delegate void UploadStartedEvent(FtpClient client, string remoteFileName, string localFileName);
        public event UploadStartedEvent UploadStarted;


        public delegate void DownloadedChunkEvent(FtpClient client, int bytes, long totalBytes, long fileLength);
        public event DownloadedChunkEvent DownloadedChunk;

        public event DownloadedChunkEvent UploadedChunk;

        public delegate void MessageReceivedEvent(FtpClient client, FtpStatusCode returnValue, string reply);
        public event MessageReceivedEvent MessageReceived;

        public delegate void SendingCommandEvent(FtpClient client, string command);
        public event SendingCommandEvent SendingCommand;


        #endregion

        private void ReadReply()
        {

            _message = "";
            _reply = ReadLine();
            // The first three characters must be digits, or int.Parse throws.
            _retValue = (FtpStatusCode)int.Parse(_reply.Substring(0, 3));

            if (MessageReceived != null)
            {
                this.MessageReceived(this, _retValue, _reply);
            }
        }



        private void Cleanup()
        {
            if (_clientSocket != null)
            {
                _clientSocket.Close();
                _clientSocket = null;
            }
            _loggedIn = false;

        }

        /// <summary>
        /// Read reply from server
        /// </summary>
        /// <returns>res - single string</returns>
        private string ReadLine()
        {
            byte[] buffer = new byte[_blockSize];

            int read = -1;
            // Receives only until a complete line is held or the server closes; what follows the
            // line is kept for the next read, so replies that arrive together are each read in
            // their turn.
            while (read != 0 && _received.IndexOf('\n') < 0)
            {
                read = _clientSocket.Receive(buffer, buffer.Length, SocketFlags.None);

                _received += _encoding.GetString(buffer, 0, read);
            }

            int end = _received.IndexOf('\n');
            _message = _received.Substring(0, end);
            _received = _received.Substring(end + 1);
            // A space in the fourth column marks the last line of a reply; a '-' there marks a
            // multi-line reply, so reading goes on; a line under four characters throws.
            if (!_message.Substring(3, 1).Equals(" "))
            {
                return ReadLine();
            }
            return _message;

        }

        /// <summary>
        /// Sends specified command to server
        /// </summary>
        /// <param name="command">Command for execute</param>
        private void SendCommand(string command)
        {
            if (SendingCommand != null)
            {
                SendingCommand(this, command);
            }


            // Every command ends in CRLF as FTP requires.
            Byte[] cmdBytes = _encoding.GetBytes(command + "\r\n");
            _clientSocket.Send(cmdBytes, cmdBytes.Length, SocketFlags.None);
            // Every command waits for its reply, so _retValue and _reply always describe the last
            // command.
            ReadReply();

        }

        /// <summary>
        /// Create a data connection socket to the FTP server
        /// </summary>
        /// <returns>res - connected socket</returns>
        private Socket CreateDataSocket()
        {
            SendCommand("PASV");
            if (_retValue != FtpStatusCode.EnteringPassive)
            {
                throw new IOException(_reply.Substring(4));
            }
            // The reply holds "h1,h2,h3,h4,p1,p2" between brackets; anything else throws.
            int index1 = _reply.IndexOf('(');
            int index2 = _reply.IndexOf(')');
            string ipData =
                    _reply.Substring(index1 + 1, index2 - index1 - 1);
            int[] parts = new int[6];

            int len = ipData.Length;
            int partCount = 0;
            string buf = "";

            for (int i = 0; i < len && partCount <= 6; i++)
            {

                char ch = ipData[i];
                if (char.IsDigit(ch))
                    buf += ch;
                else if (ch != ',')
                {
                    throw new IOException("Malformed PASV reply: " + _reply);
                }

                // A number ends at each comma and at the last character.
                if (ch == ',' || i + 1 == len)
                {
                    try
                    {
                        // More than six numbers overrun the array and throw as a malformed reply.
                        parts[partCount++] = int.Parse(buf);
                        buf = "";
                    }
                    catch
                    {
                        throw new IOException("Malformed PASV reply: " + _reply);
                    }
                }
            }
            string ipAddress = parts[0] + "." + parts[1] + "." +
                    parts[2] + "." + parts[3];

            // The port is p1*256+p2, so for example 19,136 gives 19*256+136 = 5000.
            int port = (parts[4] << 8) + parts[5];

            Socket socketData = new Socket(AddressFamily.InterNetwork,
                                        SocketType.Stream, ProtocolType.Tcp);
            IPEndPoint ep = new IPEndPoint
                    (Dns.GetHostEntry(ipAddress).AddressList[0], port);


            try
            {
                socketData.Connect(ep);
            }
            catch
            {
                socketData.Close();
                throw new IOException("Can't connect to remote server");
            }

            return socketData;
        }

        #region IDisposable Members

        /// <summary>
        /// Unlike Close, this drops the socket without sending QUIT.
        /// </summary>
        public void Dispose()
        {
            if (_clientSocket != null)
            {
                _clientSocket.Close();
                _clientSocket = null;

            }
        }

        #endregion
    }

}
