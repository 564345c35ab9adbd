/*
 * Describes an operational alarm raised for a vehicle at a detection unit, with a timestamp.
 * Description turns the alarm type into a readable sentence that always starts with "Vehicle has
 * been detected".
 */
using System;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.DataModel
{
    public class OperationalAlarmDto
    {
        public string DetectionUnit { get; set; }
        public OperationalAlarmType AlarmType { get; set; }
        public string VehicleId { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public enum OperationalAlarmType
    {
        /// <summary>
        /// Members have no explicit values, so they are numbered 0, 1 and 2 in declaration order;
        /// reordering them changes any stored numeric value.
        /// </summary>
        OverHeight,
        NotWimLane,
        OverWeight
    }

    public static class OperationalAlarmTypeExtensions
    {
        /// <summary>
        /// For example, OverWeight gives "Vehicle has been detected being over weight". An integer
        /// cast to an undefined value gets an empty description, which leaves the sentence ending
        /// in a space.
        /// </summary>
        public static string Description(this OperationalAlarmType type)
        {
            string description;
            switch (type)
            {
                case OperationalAlarmType.NotWimLane:
                    description = "being not in the WIM lane";
                    break;
                case OperationalAlarmType.OverHeight:
                    description = "being over height";
                    break;
                case OperationalAlarmType.OverWeight:
                    description = "being over weight";
                    break;
                default:
                    description = "";
                    break;

            }
            return $"Vehicle has been detected {description}";
        }

    }

}
