/*
 * Converts raw values into measurement records and formats alarm timestamps. ToMeasures maps each
 * dictionary of SNMP values, keyed by dotted OID strings, to a MeasurementDto through ToMeasure.
 * That method copies only the keys that are present, so any missing key leaves its field at the
 * default. SetUtcKind relabels the DateTime fields of a batch as UTC, and both ToStringAlarm
 * overloads share one format in the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.DataModel
{
    internal static class DataModelExtensions
    {
        /// <summary>
        /// The invariant culture keeps digits and separators fixed whatever the machine's regional
        /// settings.
        /// </summary>
        private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

        public static string ToStringAlarm(this DateTime time)
        {
            // The T and Z in the pattern are copied literally and the time is not converted, so
            // the caller must pass a UTC value for the trailing Z to hold.
            return time.ToString("yyyy-MM-ddTHH:mm:ssZ", Culture);
        }

        public static string ToStringAlarm(this DateTime? time)
        {
            // A null input gives null rather than an empty string, so callers can tell that no
            // time was set.
            if (null == time) return null;
            return time.Value.ToString("yyyy-MM-ddTHH:mm:ssZ", Culture);
        }

        /// <summary>
        /// SpecifyKind changes only the Kind flag and keeps the ticks, so the values must already
        /// hold UTC clock times; all four DateTime fields are relabelled on each record.
        /// </summary>
        public static MeasurementDto[] SetUtcKind(this MeasurementDto[] measures)
        {
            return measures.ForEachItem(a =>
            {
                a.Created = DateTime.SpecifyKind(a.Created, DateTimeKind.Utc);
                a.StartTime = DateTime.SpecifyKind(a.StartTime, DateTimeKind.Utc);
                a.EndTime = DateTime.SpecifyKind(a.EndTime, DateTimeKind.Utc);
                a.ControllerTime = DateTime.SpecifyKind(a.ControllerTime, DateTimeKind.Utc);
            }).ToArray();
        }

        public static MeasurementDto[] ToMeasures(this IEnumerable<Dictionary<string, object>> parameters)
        {
            // Each dictionary becomes exactly one record, in input order; an empty input gives an
            // empty array.
            return parameters.Select(p => ToMeasure(p)).ToArray();
        }

        /// <summary>
        /// Each present value is cast directly, so a value that is not the expected boxed type
        /// (int, string, DateTime or List&lt;object&gt;) throws InvalidCastException instead of
        /// being skipped.
        /// </summary>
        public static MeasurementDto ToMeasure(this Dictionary<string, object> parameters)
        {
            var measure = new MeasurementDto();
            if (parameters.ContainsKey("1.3.6.1.4.1.1206.4.2.6.3.6"))
            {
                measure.ControllerTime = ((DateTime)parameters["1.3.6.1.4.1.1206.4.2.6.3.6"]).ToStableUniversalTime();
            }

            if (parameters.ContainsKey("1.3.6.1.4.1.1206.4.2.9.1.7"))
            {
                measure.Speed = (int)parameters["1.3.6.1.4.1.1206.4.2.9.1.7"];
            }
            if (parameters.ContainsKey("1.3.6.1.4.1.1206.4.2.9.1.6"))
            {
                measure.Class = (int)parameters["1.3.6.1.4.1.1206.4.2.9.1.6"];
            }
            if (parameters.ContainsKey("1.3.6.1.4.1.1206.4.2.9.4.9.1.1"))
            {
                measure.ArrayNum = (int)parameters["1.3.6.1.4.1.1206.4.2.9.4.9.1.1"];
            }

            if (parameters.ContainsKey("1.3.6.1.4.1.1206.4.2.9.1.31"))
            {
                measure.VehicleId = (string)parameters["1.3.6.1.4.1.1206.4.2.9.1.31"];
                // An empty vehicle id is stored as null, the same as when the key is missing.
                if (measure.VehicleId == string.Empty)
                    measure.VehicleId = null;
            }

            // The total weight comes from the first source that is present: the single value, else
            // the sum of one list, else the sum of two lists taken together. For example, with
            // lists [1000, 1200] and [900] the total is 3100. If none of these is found, it stays
            // 0.
            if (parameters.ContainsKey("1.3.6.1.4.1.1206.4.2.9.1.25"))
            {
                measure.TotalGrossWeight = (int)parameters["1.3.6.1.4.1.1206.4.2.9.1.25"];
            }
            else if (parameters.ContainsKey("1.3.6.1.4.1.1206.4.2.9.1.23"))
            {
                measure.TotalGrossWeight = ((List<object>)parameters["1.3.6.1.4.1.1206.4.2.9.1.23"])
                    .ConvertAll(x => (int)x).Sum();
            }
            else if (parameters.ContainsKey("1.3.6.1.4.1.1206.4.2.9.1.21") && parameters.ContainsKey("1.3.6.1.4.1.1206.4.2.9.1.22"))
            {
                measure.TotalGrossWeight =
                    ((List<object>)parameters["1.3.6.1.4.1.1206.4.2.9.1.21"]).ConvertAll(x => (int)x).Sum()
                    + ((List<object>)parameters["1.3.6.1.4.1.1206.4.2.9.1.22"]).ConvertAll(x => (int)x).Sum();
            }
            if (parameters.ContainsKey("1.3.6.1.4.1.1206.4.2.9.1.27"))
            {
                measure.VehicleStatusFlag = (int)parameters["1.3.6.1.4.1.1206.4.2.9.1.27"];
            }
            if (parameters.ContainsKey("1.3.6.1.4.1.1206.4.2.9.1.28"))
            {
                measure.AxleWeightViolationCode = (int)parameters["1.3.6.1.4.1.1206.4.2.9.1.28"];
            }
            return measure;
        }

    }
}
