/*
 * Maps rows of table 1.3.6.1.4.1.1206.4.2.9.4.9 onto six int columns, .1.1 to .1.6, with two
 * declared indexes. Its first column OID also appears in Constants as the Byte entry IO AM Arr
 * Num, while here that column is read into an int.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model
{
    [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.9", 2)]
    public class DcmLogicalIOArrayMapTable : BaseTable
    {
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.9.1.1")]
        public int dcmIOAMArrNum { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.9.1.2")]
        public int dcmIOAMIONum { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.9.1.3")]
        public int dcmIOSpacing { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.9.1.4")]
        public int dcmIOPosition { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.9.1.5")]
        public int dcmIOFunctionality { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.9.1.6")]
        public int dcmLogicalIOArrayMapRowAdmin { get; set; }
    }
}
