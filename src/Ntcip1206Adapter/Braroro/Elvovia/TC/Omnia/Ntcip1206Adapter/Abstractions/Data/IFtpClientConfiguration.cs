namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Abstractions.Data
{
    /// <summary>
    /// IFtpClientConfiguration
    /// </summary>
    public interface IFtpClientConfiguration
    {
        /// <summary>
        /// Host
        /// </summary>
        string Host { get; }

        /// <summary>
        /// Password
        /// </summary>
        string Password { get; }

        /// <summary>
        /// Username
        /// </summary>
        string Username { get; }
        /// <summary>
        /// Port
        /// </summary>
        int Port { get; }
    }
}
