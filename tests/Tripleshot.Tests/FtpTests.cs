/*
 * Runs the FTP client against a real pyftpdlib server, started once for the test class as a
 * fixture, with a fresh server root and a fresh local folder. One test walks a session through
 * upload, listing, size, download, rename, folder changes and deletes, then expects the server
 * root empty again. Another expects a wrong password and missing remote files to raise
 * IOException. The last sorts FtpFile objects without a server.
 */
namespace Cappuccino.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using Xunit;

    using Cappuccino.Engine.Ftp;
    using Cappuccino.Engine.Tasks;

    /// <summary>
    /// A real FTP server (pyftpdlib) on a free port of this machine, serving a new folder.
    /// </summary>
    public class FtpServer : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public readonly int Port;
        private readonly Process _server;

        public FtpServer()
        {
            Directory.CreateDirectory(this.Root);
            // Binding to port 0 lets the system pick a free port; the listener is stopped so the
            // server can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            this.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // -w allows writes, -d serves the new root folder, and -u and -P set the login that
            // Client uses when given the right password.
            this._server = Process.Start("/usr/bin/python3", string.Format(
                "-m pyftpdlib -i 127.0.0.1 -p {0} -w -d {1} -u user -P secret", this.Port, this.Root));
            // The server starts asynchronously, so a connection is tried every 100 ms; after 101
            // failed tries, about ten seconds, the last error is rethrown.
            for (int i = 0; ; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", this.Port).Close();
                    return;
                }
                catch (SocketException)
                {
                    if (i == 100) throw;
                    Thread.Sleep(100);
                }
            }
        }

        public FtpClient Client(string password)
        {
            FtpClient client = new FtpClient("127.0.0.1", "user", password);
            client.ConnectionInfo.Port = this.Port;
            return client;
        }

        public void Dispose()
        {
            // The process is stopped and waited for, so it has exited before its root folder is
            // removed.
            this._server.Kill();
            this._server.WaitForExit();
            Directory.Delete(this.Root, true);
        }
    }

    public class FtpTests : IClassFixture<FtpServer>, IDisposable
    {
        private readonly FtpServer _server;
        private readonly string _local = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public FtpTests(FtpServer server)
        {
            this._server = server;
            Directory.CreateDirectory(this._local);
        }

        public void Dispose()
        {
            Directory.Delete(this._local, true);
        }

        [Fact]
        public void ClientUploadsListsDownloadsAndManagesRemoteFiles()
        {
            string upload = Path.Combine(this._local, "up.txt");
            string copy = Path.Combine(this._local, "copy.txt");
            File.WriteAllText(upload, "hi");
            FtpClient client = this._server.Client("secret");
            client.Login();
            client.BinaryMode = true;

            client.Upload(upload);
            Assert.Equal("hi", File.ReadAllText(Path.Combine(this._server.Root, "up.txt")));
            // Listed names are trimmed of '\r', since entries may keep the line ending from the
            // server's reply.
            Assert.Contains("up.txt", client.GetFileList("").Select(name => name.TrimEnd('\r')));
            Assert.Equal(2, client.GetFileSize("up.txt"));
            // A long listing arrives in several pieces, each under a large buffer.
            Directory.CreateDirectory(Path.Combine(this._server.Root, "many"));
            for (int i = 0; i < 2000; i++)
            {
                File.WriteAllText(Path.Combine(this._server.Root, "many", new string('a', 200) + i), "");
            }
            // 1 << 20 is 1,048,576 bytes; the block size goes back to 4096 after the listing, so
            // the downloads below use small blocks.
            client.BlockSize = 1 << 20;
            Assert.Equal(2001, client.GetFileList("many").Length);
            client.BlockSize = 4096;
            Directory.Delete(Path.Combine(this._server.Root, "many"), true);

            long received = 0;
            // The handler keeps total + bytes, so for "hi" delivered in one chunk starting at 0 it
            // holds 0 + 2 = 2, the value asserted after each download.
            client.DownloadedChunk += delegate(FtpClient sender, int bytes, long total, long length) { received = total + bytes; };
            // The reply that opens a transfer and the one that ends it often arrive together on
            // small files, so one download alone would not always show them read in turn.
            for (int i = 0; i < 10; i++)
            {
                // The local file is longer than the remote one, so "hi" is read back only if the
                // download replaced the whole file rather than writing over its start.
                File.WriteAllText(copy, "an older, longer file");
                client.Download("up.txt", copy);
                Assert.Equal("hi", File.ReadAllText(copy));
                Assert.Equal(2, received);
            }
            File.WriteAllText(copy, "h");
            // With the third argument true and a one-byte local file, the result must still be the
            // full two-byte text.
            client.Download("up.txt", copy, true);
            Assert.Equal("hi", File.ReadAllText(copy));

            client.RenameRemoteFile("up.txt", "renamed.txt");
            client.Mkdir("sub");
            client.Chdir("sub");
            // The PWD reply quotes the path, so the quoted "/sub" is searched for within the whole
            // reply.
            Assert.Contains("\"/sub\"", client.GetWorkingDirectory());
            client.Chdir("/");
            Assert.True(Directory.Exists(Path.Combine(this._server.Root, "sub")));
            client.Rmdir("sub");
            client.DeleteRemoteFile("renamed.txt");
            client.Close();

            Assert.Empty(Directory.GetFileSystemEntries(this._server.Root));
        }

        [Fact]
        public void WrongPasswordAndMissingFileThrow()
        {
            Assert.Throws<IOException>(() => this._server.Client("wrong").Login());

            FtpClient client = this._server.Client("secret");
            client.Login();
            string local = Path.Combine(this._local, "kept.txt");
            File.WriteAllText(local, "kept");
            Assert.Throws<IOException>(() => client.Download("missing.txt", local));
            // A refused download leaves the local file whole and free to open again.
            File.Open(local, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
            Assert.Equal("kept", File.ReadAllText(local));
            Assert.Throws<IOException>(() => client.DeleteRemoteFile("missing.txt"));
            client.Close();
        }

        [Fact]
        public void FtpFilesSortDirectoriesFirstThenByName()
        {
            List<FtpFile> files = new List<FtpFile>();
            foreach (string name in new[] { "b.txt", "dir-b", "a.txt", "dir-a" })
            {
                FtpFile file = new FtpFile();
                file.FileName = name;
                file.IsDirectory = name.StartsWith("dir");
                files.Add(file);
            }

            // Directories come before files, and each group is ordered by name, whatever the input
            // order.
            files.Sort();

            Assert.Equal(new[] { "dir-a", "dir-b", "a.txt", "b.txt" }, files.Select(file => file.FileName));
        }
    }
}
