using System.Linq;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.DataModel;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Rest.Model;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Logic
{
    internal static class AlarmExtensions
    {
        /// <summary>
        /// The unit alarm of this type for the central server; its StartTime is null when the alarm
        /// is not open.
        /// </summary>
        public static Alarm NewAlarm(this AlarmType type, System.DateTime? time)
            => new Alarm { Code = type.ToString(), StartTime = time.ToStringAlarm() };

        public static bool IsPlateAlarm(this Alarm alarm) => alarm.GetParameter(ConstantsParameter.ParamPlate) != null;

        /// <summary>
        /// The value of the first parameter with this name, or null.
        /// </summary>
        public static string GetParameter(this Alarm alarm, string name)
            => alarm.AlarmParameters?.FirstOrDefault(p => p.Parameter == name)?.Value;

        public static WellKnownTrafficDetectorStatusType ToDetectorStatus(this AlarmType type)
            => type == AlarmType.None ? WellKnownTrafficDetectorStatusType.Normal : WellKnownTrafficDetectorStatusType.Down;
    }
}
