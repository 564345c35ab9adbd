/*
 * Maps rows of table 1.3.6.1.4.1.1206.4.2.9.7.11 onto eight columns, .1.1 to .1.8 under the table
 * OID, with two declared indexes. The file name is read as a string; start time, end time, size,
 * download flag and open flag are all plain ints, so any conversion of those values happens
 * outside this class.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model
{
    [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.11", 2)]
    public class DcmFileDirStrucTable : BaseTable
    {
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.11.1.1")]
        public int dcmFDSLogIOIndex { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.11.1.2")]
        public int dcmFDSFileNumber { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.11.1.3")]
        public string dcmFDSFileName { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.11.1.4")]
        public int dcmFDSStartTime { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.11.1.5")]
        public int dcmFDSEndTime { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.11.1.6")]
        public int dcmFDSFileSize { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.11.1.7")]
        public int dcmFDSDownloadFlag { get; set; }
        [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.11.1.8")]
        public int dcmFDSOpenFlag { get; set; }
    }
}
