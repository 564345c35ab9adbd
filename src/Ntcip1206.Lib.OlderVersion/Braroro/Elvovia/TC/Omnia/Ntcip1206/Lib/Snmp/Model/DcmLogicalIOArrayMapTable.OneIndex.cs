/*
 * Row model for a one-index SNMP table with one integer column; GetNumArrays reads it to find its
 * largest value.
 */
using System;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Constants;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model
{
    [TableObjectIdentifier(NtcipConstants.DcmIOamEntryRoot, 1)]
    public class DcmLogicalIOArrayMapTable : BaseTable
    {
        [ObjectIdentifier(NtcipConstants.DcmIOamEntryRoot + ".1")]
        public Int32 dcmIOAMArrNum { get; set; }
    }
}
