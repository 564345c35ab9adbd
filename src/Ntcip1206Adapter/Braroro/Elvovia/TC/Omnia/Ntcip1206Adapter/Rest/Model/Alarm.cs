using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Rest.Model
{
    /// <summary>
    /// Alarm
    /// </summary>
    public class Alarm
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Alarm()
        {
            // The parameter list starts empty, so an alarm with no extra parameters carries an
            // empty list rather than null.
            AlarmParameters = new List<AlarmParameter>();
        }

        /// <summary>
        /// Alarm unique identifier
        /// </summary>
        public string GUID { get; set; }

        /// <summary>
        /// Severity massage
        /// </summary>
        public string Severity { get; set; }
        /// <summary>
        /// Type of alarm
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Alarm code
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Alarm start date and time
        /// </summary>
        public string StartTime { get; set; }
         /// <summary>
        /// Alarm update date and time
        /// </summary>
        public string UpdateTime { get; set; }
        /// <summary>
        /// Alarm end date and time
        /// </summary>
        public string EndTime { get; set; }
        /// <summary>
        /// Description of alarm
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// list of more alarm parameters
        /// </summary>
        public List<AlarmParameter> AlarmParameters { get; set; }
        /// <summary>
        /// Determine whether this event is acknowledged
        /// </summary>
        public bool Acknowledged { get; set; }
        /// <summary>
        /// Determine whether this event is blocked
        /// </summary>
        public bool Blocked { get; set; }
    }
}
