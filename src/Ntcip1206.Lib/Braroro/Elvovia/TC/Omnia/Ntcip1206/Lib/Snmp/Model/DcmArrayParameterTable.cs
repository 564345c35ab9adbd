/*
 * Maps one row of the table at 1.3.6.1.4.1.1206.4.2.9.4.13 onto properties; each column OID is the
 * table OID plus .1 and the column number 1 to 5, and the attribute records two indexes.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model
{
    [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.13", 2)]
    public class DcmArrayParameterTable : BaseTable
    {
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.13.1.1")]
        public int dcmAPArrNum { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.13.1.2")]
        public int dcmAPType { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.13.1.3")]
        public int dcmAPValue { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.13.1.4")]
        public string dcmAPFileName { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.13.1.5")]
        public int dcmArrayParameterRowAdmin { get; set; }
    }
}
