// Stand-in for the maker's FTP library: FTP through FluentFTP, SFTP through SSH.NET.
using System;
using System.IO;
using FluentFTP;
using Renci.SshNet;

namespace Braroro.Elvovia.Libs.Net.Ftp
{
    public interface IFtpConnection
    {
        string Url { get; }
        string Username { get; }
        string Password { get; }
        int Port { get; }
    }

    public class FtpConnection : IFtpConnection
    {
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public int Port { get; set; }
    }

    public interface IFtpClient
    {
        void Connect(IFtpConnection connection, int timeoutMs);

        bool TryDownload(string path, out byte[] data, out Exception exception);
    }

    public interface ISFtpClient : IFtpClient
    {
    }

    /// <summary>A client whose sessions last one call: Connect checks the connection and closes it, each download opens its own.</summary>
    public abstract class OneSessionClient<TSession> where TSession : IDisposable
    {
        protected IFtpConnection Connection { get; private set; }

        protected int TimeoutMs { get; private set; }

        public void Connect(IFtpConnection connection, int timeoutMs)
        {
            Connection = connection;
            TimeoutMs = timeoutMs;
            using var session = Open();
        }

        public bool TryDownload(string path, out byte[] data, out Exception exception)
        {
            try
            {
                using var session = Open();
                data = Download(session, path);
                exception = null;
            }
            catch (Exception e)
            {
                data = null;
                exception = e;
            }
            return exception == null;
        }

        protected abstract TSession Open();

        protected abstract byte[] Download(TSession session, string path);
    }

    public sealed class FtpClient : OneSessionClient<FluentFTP.FtpClient>, IFtpClient
    {
        protected override FluentFTP.FtpClient Open()
        {
            var client = new FluentFTP.FtpClient(Connection.Url, Connection.Username, Connection.Password, Connection.Port);
            client.Config.ConnectTimeout = TimeoutMs;
            client.Config.ReadTimeout = TimeoutMs;
            client.Connect();
            return client;
        }

        protected override byte[] Download(FluentFTP.FtpClient session, string path)
            => session.DownloadBytes(out var data, path) ? data : throw new FileNotFoundException(path);
    }

    public sealed class SFtpClient : OneSessionClient<SftpClient>, ISFtpClient
    {
        protected override SftpClient Open()
        {
            var client = new SftpClient(Connection.Url, Connection.Port, Connection.Username, Connection.Password);
            client.ConnectionInfo.Timeout = TimeSpan.FromMilliseconds(TimeoutMs);
            client.Connect();
            return client;
        }

        protected override byte[] Download(SftpClient session, string path)
        {
            using var stream = new MemoryStream();
            session.DownloadFile(path, stream);
            return stream.ToArray();
        }
    }
}
