/*
 * Maps rows of table 1.3.6.1.4.1.1206.4.2.9.2.10 onto six int columns with two declared indexes,
 * and adds list extensions that check the status column across rows. Both checks stop at the first
 * matching row and look only at dcmPhysicalLogicalIOStatus.
 */
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model
{
    [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.10", 2)]
    public class DcmPhysicalLogicalMapTable : BaseTable
    {
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.10.1.1")]
        public int dcmPLMIOBoardNum { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.10.1.2")]
        public int dcmPLMIOBoardFunction { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.10.1.3")]
        public int dcmPhysicalIONumber { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.10.1.4")]
        public int dcmPLMLogIONum { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.10.1.5")]
        public int dcmPhysicalLogicalIOStatus { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.10.1.6")]
        public int dcmPhysicalLogicalIOControl { get; set; }
    }

    public static class DcmPhysicalLogicalMapTableExtensions
    {
        /// <summary>
        /// True when any row has status 2; an empty list gives false and a null list throws
        /// ArgumentNullException.
        /// </summary>
        public static bool HasDisabledIOAlarm(this List<DcmPhysicalLogicalMapTable> source)
        {
            return source.Any(r => r.dcmPhysicalLogicalIOStatus == 2);
        }

        /// <summary>
        /// Same scan, matching status 3; a list holding both 2 and 3 makes both checks true.
        /// </summary>
        public static bool HasFaultIoAlarm(this List<DcmPhysicalLogicalMapTable> source)
        {
            return source.Any(r => r.dcmPhysicalLogicalIOStatus == 3);
        }
    }
}
