/*
 * Maps rows of table 1.3.6.1.4.1.1206.4.2.9.5.5 onto eight int columns, .1.1 to .1.8 under the
 * table OID, with one declared index. Start and end date-times are kept as raw ints, so conversion
 * to dates happens outside this class.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model
{
    [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.5", 1)]
    public class dcmStudyConfigTable : BaseTable
    {
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.5.1.1")]
        public int dcmSCStudyNum { get; set; }
        /// <summary>
        /// Held as a plain int; since StudyType numbers its members 1 to 7, a cast maps a matching
        /// value, such as 2, to Binned.
        /// </summary>
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.5.1.2")]
        public int dcmStudyType { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.5.1.3")]
        public int dcmStartType { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.5.1.4")]
        public int dcmStartDateTime { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.5.1.5")]
        public int dcmEndType { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.5.1.6")]
        public int dcmEndDateTime { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.5.1.7")]
        public int dcmSCFileStudyIndex { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.5.1.8")]
        public int dcmStudyConfigRowAdmin { get; set; }
    }
}
