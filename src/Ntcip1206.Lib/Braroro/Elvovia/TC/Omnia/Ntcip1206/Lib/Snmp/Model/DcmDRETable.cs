/*
 * Maps rows of table 1.3.6.1.4.1.1206.4.2.9.6.23 onto three int columns, .1.1 to .1.3, with one
 * declared index.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model
{
    [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.23", 1)]
    public class DcmDRETable : BaseTable
    {
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.23.1.1")]
        public int dcmDREStudyNum { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.23.1.2")]
        public int dcmDREStatus { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.23.1.3")]
        public int dcmDREControl { get; set; }
    }
}
