/*
 * Maps rows of table 1.3.6.1.4.1.1206.4.2.9.5.11 onto four int columns, .1.1 to .1.4 under the
 * table OID, with two declared indexes.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model
{
    [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.11", 2)]
    public class DcmStudyFilterMapTable : BaseTable
    {
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.11.1.1")]
        public int dcmSFMStudyNum { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.11.1.2")]
        public int dcmSFMFilterNum { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.11.1.3")]
        public int dcmStudyFilterRelation { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.11.1.4")]
        public int dcmStudyFilterMapRowAdmin { get; set; }
    }
}
