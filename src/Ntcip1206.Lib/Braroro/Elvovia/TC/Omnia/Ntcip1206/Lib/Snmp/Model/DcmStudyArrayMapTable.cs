/*
 * Maps rows of table 1.3.6.1.4.1.1206.4.2.9.5.8 onto four int columns, .1.1 to .1.4 under the
 * table OID, with two declared indexes.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model
{
    [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.8", 2)]
    public class DcmStudyArrayMapTable : BaseTable
    {
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.8.1.1")]
        public int dcmSAMStudyNum { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.8.1.2")]
        public int dcmSAMArrNum { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.8.1.3")]
        public int dcmStudyArrayEnable { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.8.1.4")]
        public int dcmStudyArrayRowAdmin { get; set; }
    }
}
