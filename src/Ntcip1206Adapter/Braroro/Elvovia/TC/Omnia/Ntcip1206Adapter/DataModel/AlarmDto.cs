using System;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.DataModel
{
    /// <summary>
    /// A unit alarm that is open since Timestamp; one per unit and alarm type.
    /// </summary>
    public class AlarmDto
    {
        public string DetectionUnit { get; set; }
        public AlarmType AlarmType { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
