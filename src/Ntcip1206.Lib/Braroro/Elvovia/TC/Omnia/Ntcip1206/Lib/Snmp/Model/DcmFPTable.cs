/*
 * Maps rows of table 1.3.6.1.4.1.1206.4.2.9.7.7 onto eight int properties, one per column .1.1 to
 * .1.8 under the table OID, with two declared indexes. Each property's OID must keep the table OID
 * as its prefix and keep its own column number, since the attribute string is the only link
 * between a property and its column.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model
{
    [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.7", 2)]
    public class DcmFPTable : BaseTable
    {
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.7.1.1")]
        public int dcmFPFileStudyIndex { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.7.1.2")]
        public int dcmFPFileStrucNum { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.7.1.3")]
        public int dcmFPRecInt { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.7.1.4")]
        public int dcmFPFileFreq { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.7.1.5")]
        public int dcmFPLogicalIONumber { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.7.1.6")]
        public int dcmFPRelativeAddrFlag { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.7.1.7")]
        public int dcmFPEncodingCode { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.7.1.8")]
        public int dcmFPRowAdmin { get; set; }
    }
}
