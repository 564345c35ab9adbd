using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Rest.Model
{
    /// <summary>
    /// AlarmCollection
    /// </summary>
    /// 
    public class AlarmCollection
    {
        /// <summary>
        /// Costructor
        /// </summary>
        public AlarmCollection()
        {
            // The list starts empty, never null, so callers can add alarms or serialize the
            // collection without a null check.
            Alarms = new List<Alarm>();
        }

        /// <summary>
        /// List of alarmms
        /// </summary>
        public List<Alarm> Alarms { get; set; }
    }

    
}
