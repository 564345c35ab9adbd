/*
 * Maps rows of table 1.3.6.1.4.1.1206.4.2.9.4.22 onto seven columns, .1.1 to .1.7 under the table
 * OID, with two declared indexes. dcmFilterCriteria is the one string column; the other six are
 * ints, and each property is tied to its column only through the OID string of its attribute.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model
{
    [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.22", 2)]
    public class DcmFilterConfigTable : BaseTable
    {
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.22.1.1")]
        public int dcmFCFilterNum { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.22.1.2")]
        public int dcmFilterIndex { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.22.1.3")]
        public string dcmFilterCriteria { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.22.1.4")]
        public int dcmFilterRelation { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.22.1.5")]
        public int dcmFilterValue { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.22.1.6")]
        public int dcmFilterRowRelation { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.22.1.7")]
        public int dcmFilterConfRowAdmin { get; set; }
    }
}
