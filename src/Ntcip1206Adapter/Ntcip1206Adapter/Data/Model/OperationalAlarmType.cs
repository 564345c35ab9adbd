namespace Ntcip1206Adapter.Data.Model
{
    /// <summary>
    /// operational alarm type (vehicle height, weight and axle weight)
    /// </summary>
    public enum OperationalAlarmType
    {
        /// <summary>
        /// Vehicle over height
        /// </summary>
        overHeight,
        /// <summary>
        /// Not wim lane
        /// </summary>
        notWimLane,
        /// <summary>
        /// Vehicle over weight
        /// </summary>
        overWeight
    }
}
