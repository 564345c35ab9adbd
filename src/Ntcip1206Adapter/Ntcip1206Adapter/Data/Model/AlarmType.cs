namespace Ntcip1206Adapter.Data.Model
{
    /// <summary>
    /// AlarmType
    /// </summary>
    public enum AlarmType
    {
        /// <summary>
        /// NotReachable
        /// </summary>
        NotReachable,
        /// <summary>
        /// DisabledIO
        /// </summary>
        DisabledIO,
        /// <summary>
        /// FaultIO
        /// </summary>
        FaultIO,
        /// <summary>
        /// NotConfigured
        /// </summary>
        NotConfigured
    }
}
