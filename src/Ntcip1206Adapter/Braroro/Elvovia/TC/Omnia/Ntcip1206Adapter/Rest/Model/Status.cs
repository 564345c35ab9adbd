using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Rest.Model
{
    /// <summary>
    /// Status
    /// </summary>
    public class Status
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Status()
        {
            // Both lists start empty rather than null, so a status with no alarms or parameters
            // still holds two empty lists.
            Alarms = new List<Alarm>();
            StatusParameters = new List<StatusParameter>();
        }

        /// <summary>
        /// Update time in UTC
        /// </summary>
        public string LastUpdateTimeUTC { get; set; }
        /// <summary>
        /// List of status parameter
        /// </summary>
        public List<StatusParameter> StatusParameters { get; set; }
        /// <summary>
        /// List of alarm
        /// </summary>
        public List<Alarm> Alarms { get; set; }
    }
}
