/*
 * Maps rows of table 1.3.6.1.4.1.1206.4.2.9.6.11 onto five int columns, .1.1 to .1.5 under it; its
 * attribute declares three indexes, the only shown table with that count.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model
{
    [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.11", 3)]
    public class DcmBinSCTable : BaseTable
    {
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.11.1.1")]
        public int dcmBSCStudyNum { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.11.1.2")]
        public int dcmBSCHeadingNum { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.11.1.3")]
        public int dcmBSCLabelNum { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.11.1.4")]
        public int dcmBSCFilterNum { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.11.1.5")]
        public int dcmBSCRowAdmin { get; set; }
    }
}
