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

    public sealed class FtpClient : IFtpClient, IDisposable
    {
        private FluentFTP.FtpClient client;

        public void Connect(IFtpConnection connection, int timeoutMs)
        {
            client?.Dispose();
            client = new FluentFTP.FtpClient(connection.Url, connection.Username, connection.Password, connection.Port);
            client.Config.ConnectTimeout = timeoutMs;
            client.Config.ReadTimeout = timeoutMs;
            client.Connect();
        }

        public bool TryDownload(string path, out byte[] data, out Exception exception)
        {
            try
            {
                exception = client.DownloadBytes(out data, path) ? null : new FileNotFoundException(path);
            }
            catch (Exception e)
            {
                data = null;
                exception = e;
            }
            return exception == null;
        }

        public void Dispose() => client?.Dispose();
    }

    public sealed class SFtpClient : ISFtpClient, IDisposable
    {
        private SftpClient client;

        public void Connect(IFtpConnection connection, int timeoutMs)
        {
            client?.Dispose();
            client = new SftpClient(connection.Url, connection.Port, connection.Username, connection.Password);
            client.ConnectionInfo.Timeout = TimeSpan.FromMilliseconds(timeoutMs);
            client.Connect();
        }

        public bool TryDownload(string path, out byte[] data, out Exception exception)
        {
            try
            {
                using var stream = new MemoryStream();
                client.DownloadFile(path, stream);
                data = stream.ToArray();
                exception = null;
            }
            catch (Exception e)
            {
                data = null;
                exception = e;
            }
            return exception == null;
        }

        public void Dispose() => client?.Dispose();
    }
}
