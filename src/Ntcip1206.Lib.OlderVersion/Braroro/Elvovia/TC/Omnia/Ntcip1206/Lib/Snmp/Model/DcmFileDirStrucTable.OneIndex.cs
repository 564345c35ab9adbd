/*
 * Row model for a one-index SNMP table whose columns .1, .5 and .2 under the entry root fill a
 * file name, a download flag and a start time; reflection readers populate it.
 */
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Constants;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model
{
    [TableObjectIdentifier(NtcipConstants.DcmFdsEntryRoot, 1)]
    public class DcmFileDirStrucTable : BaseTable
    {
        [ObjectIdentifier(NtcipConstants.DcmFdsEntryRoot + ".1")]
        public string dcmFDSFileName { get; set; }

        [ObjectIdentifier(NtcipConstants.DcmFdsEntryRoot + ".5")]
        public int dcmFDSDownloadFlag { get; set; }
        
        [ObjectIdentifier(NtcipConstants.DcmFdsEntryRoot + ".2")] //dcmFDSStartTime
        public uint dcmFDSStartTime { get; set; }
    }
}
