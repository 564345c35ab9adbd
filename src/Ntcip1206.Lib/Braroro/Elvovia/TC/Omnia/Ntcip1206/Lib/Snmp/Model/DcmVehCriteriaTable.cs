/*
 * Maps rows of table 1.3.6.1.4.1.1206.4.2.9.1.3 onto three columns with one declared index;
 * dcmVCOID is read as a string.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model
{
    [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.1.3", 1)]
    public class DcmVehCriteriaTable : BaseTable
    {
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.1.3.1.1")]
        public int dcmVCIndex { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.1.3.1.2")]
        public string dcmVCOID { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.1.3.1.3")]
        public int dcmVCBitMap { get; set; }
    }
}
