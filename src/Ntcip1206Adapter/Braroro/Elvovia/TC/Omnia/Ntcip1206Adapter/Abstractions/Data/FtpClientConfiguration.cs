namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Abstractions.Data
{
    /// <summary>
    /// FtpClientConfiguration
    /// </summary>
    public class FtpClientConfiguration : IFtpClientConfiguration
    {
        
        /// <summary>
        /// Host
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Username
        /// </summary>
        public string Username { get; set; }
        /// <summary>
        /// Port
        /// </summary>
        public int Port { get; set; }
    }
}
