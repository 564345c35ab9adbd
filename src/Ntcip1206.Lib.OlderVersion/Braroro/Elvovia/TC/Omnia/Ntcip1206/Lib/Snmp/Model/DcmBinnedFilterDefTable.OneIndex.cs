/*
 * Row model for a one-index SNMP table whose columns .1 and .2 under the entry root fill two
 * integer properties through the SNMP client's reflection readers.
 */
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Constants;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model
{
    [TableObjectIdentifier(NtcipConstants.DcmBfdEntryRoot, 1)]
    public class DcmBinnedFilterDefTable : BaseTable
    {
        [ObjectIdentifier(NtcipConstants.DcmBfdEntryRoot + ".1")]
        public int dcmBFDBinnedFilterNum { get; set; }

        [ObjectIdentifier(NtcipConstants.DcmBfdEntryRoot + ".2")]
        public int dcmBinHeading { get; set; }
    }
}
