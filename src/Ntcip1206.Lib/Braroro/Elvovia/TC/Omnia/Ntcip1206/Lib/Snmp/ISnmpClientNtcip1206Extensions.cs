/*
 * Extension methods over ISnmpClientNtcip1206 that read device tables through its GetTable
 * overloads and reshape them. TryGetTable wraps the plain call in the bool-and-exception pattern
 * and treats an empty table as a failure, and TryGetIndexes builds on it. The other methods fetch
 * tables with fixed arguments, and GetBinsFilterConfigurations groups binned filter numbers by the
 * OID text of their heading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp
{
    public  static class ISnmpClientNtcip1206Extensions
    {
        /// <summary>
        /// A null or empty result returns false with an ArgumentException, and table keeps whatever
        /// GetTable returned. Only a thrown exception sets table to null.
        /// </summary>
        public static bool TryGetTable<T>(this ISnmpClientNtcip1206 client, out List<T> table, out Exception exception) where T : BaseTable
        {
            try
            {
                table = client.GetTable<T>();
                if (table!=null && table.Any())
                {
                    exception = null;
                    return true;
                }

                exception = new ArgumentException(typeof(T).Name + " Table it's empty");
                return false;
            }catch(Exception e)
            {
                exception = e;
                table = null;
                return false;
            }
        }
        /// <summary>
        /// The distinct array numbers of the logical IO array map, ascending. False with the
        /// exception when the table cannot be read or is empty.
        /// </summary>
        public static bool TryGetIndexes(this ISnmpClientNtcip1206 client, out int[] indexes, out Exception exception)
        {
            // On failure indexes is null, which is what the return value tests.
            indexes = client.TryGetTable(out List<DcmLogicalIOArrayMapTable> table, out exception)
                ? table.Select(t => t.dcmIOAMArrNum).Distinct().OrderBy(n => n).ToArray()
                : null;
            return indexes != null;
        }

        public static List<DcmPvrStudyConfigTable> GetStudyParameters(this ISnmpClientNtcip1206 client)
        {
            return client.GetTable<DcmPvrStudyConfigTable>(1000, "dcmPSCStudtNum", "dcmPvrParam");
        }

        public static IEnumerable<DcmBinnedFilterDefTable> GetBinnedFilterConfiguration(this ISnmpClientNtcip1206 client)
        {
            return client.GetTable<DcmBinnedFilterDefTable>(100, "dcmBFDBinnedFilterNum", "dcmBinHeading");
        }

        /// <summary>
        /// The first entry always pairs the filter numbers whose heading matches the first OID with
        /// an empty array. A second entry, holding the same numbers plus those matching the second
        /// OID, is added only when the second OID has matches. Example: filters 1 and 2 on the
        /// first heading and 3 on the second give [([1,2],[]), ([1,2],[3])].
        /// </summary>
        public static List<(int[] volumenTotalIndex, int[] bigtruckVolumeIndex)> GetBinsFilterConfigurations(this ISnmpClientNtcip1206 client)
        {
            var binnedFilterConfiguration = client.GetBinnedFilterConfiguration();
            var volumenTotalItems = binnedFilterConfiguration.Where(f=>f.dcmBinHeading == "1.3.6.1.4.1.1206.4.2.9.4.9.1.1").ToList();
            var bigtruckVolumeItems = binnedFilterConfiguration.Where(f=>f.dcmBinHeading == "1.3.6.1.4.1.1206.4.2.9.1.8").ToList();
            var result = new List<(int[] volumenTotalIndex, int[] bigtruckVolumeIndex)>
            {
                (volumenTotalItems.Select(f => f.dcmBFDBinnedFilterNum).ToArray(), Array.Empty<int>())
            };
            if (bigtruckVolumeItems.Any()) { result.Add((volumenTotalItems.Select(f => f.dcmBFDBinnedFilterNum).ToArray(), bigtruckVolumeItems.Select(f => f.dcmBFDBinnedFilterNum).ToArray())); }
            return result;
        }
    }
}
