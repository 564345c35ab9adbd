/*
 * Maps rows of table 1.3.6.1.4.1.1206.4.2.9.2.13 onto four int columns, .1.1 to .1.4 under the
 * table OID, with two declared indexes.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model
{
    [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.13", 2)]
    public class DcmIOParamTable : BaseTable
    {
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.13.1.1")]
        public int dcmIOPNum { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.13.1.2")]
        public int dcmIOPTyp { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.13.1.3")]
        public int dcmIOPVal { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.13.1.4")]
        public int dcmIOParamRowAdmin { get; set; }
    }
}
