/*
 * Maps rows of table 1.3.6.1.4.1.1206.4.2.9.6.14 onto four columns, .1.1 to .1.4, with two
 * declared indexes; dcmPvrParam is read as a string, the rest as ints.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model
{
    [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.14", 2)]
    public class DcmPvrStudyConfigTable : BaseTable
    {
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.14.1.1")]
        public int dcmPSCStudtNum { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.14.1.2")]
        public int dcmPvrStudyIndex { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.14.1.3")]
        public string dcmPvrParam { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.14.1.4")]
        public int dcmPvrStudyConfigRowAdmin { get; set; }
    }
}
