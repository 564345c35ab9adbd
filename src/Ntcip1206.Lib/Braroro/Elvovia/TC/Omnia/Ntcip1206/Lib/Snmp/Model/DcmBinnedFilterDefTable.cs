/*
 * Maps rows of table 1.3.6.1.4.1.1206.4.2.9.6.8 onto seven columns, numbered .1.1 to .1.7 under
 * the table OID, with two declared indexes. Every column is an int except dcmBinHeading, which is
 * read as a string, so a change of its type must match the values the table returns.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model
{
    [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.8", 2)]
    public class DcmBinnedFilterDefTable : BaseTable
    {
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.8.1.1")]
        public int dcmBFDBinnedFilterNum { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.8.1.2")]
        public int dcmBinnedFilterIndex { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.8.1.3")]
        public string dcmBinHeading { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.8.1.4")]
        public int dcmBinMinimumValue { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.8.1.5")]
        public int dcmBinMaximumValue { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.8.1.6")]
        public int dcmBinNumberIndexRelation { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.8.1.7")]
        public int dcmBinnedFilterDefRowAdmin { get; set; }
    }
}
