/*
 * Holds one data-structure record: study number and type, structure index, start and end times,
 * record count, encoding and raw bytes. Its table attribute and each property attribute carry an
 * empty OID string, and StudyType has no attribute at all, so it is not tied to an OID in this
 * class.
 */
using System;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model
{
    [TableObjectIdentifier("", 2)]
    public class DcmDataStructureTable : BaseTable
    {
        [ObjectIdentifier("")]
        public int StudyNum { get; set; }

        public StudyType StudyType { get; set; }

        [ObjectIdentifier("")]
        public int StrucIndex { get; set; }

        [ObjectIdentifier("")]
        public DateTime StartTime { get; set; }

        [ObjectIdentifier("")]
        public DateTime EndTime { get; set; }

        [ObjectIdentifier("")]
        public int NumRecords { get; set; }

        [ObjectIdentifier("")]
        public int Encoding { get; set; }

        [ObjectIdentifier("")]
        public byte[] Raw { get; set; }

        /// <summary>
        /// Shows both times and appends Raw as hex text produced by the ToByteHexString extension.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(DcmDataStructureTable)}: {nameof(StartTime)}={StartTime} - {nameof(EndTime)}={EndTime} | {Raw.ToByteHexString()}";
        }
    }
}
