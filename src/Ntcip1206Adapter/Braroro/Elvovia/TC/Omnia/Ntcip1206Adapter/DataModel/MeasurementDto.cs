/*
 * Holds one measurement record, with its timings, its vehicle data and six per-class counters.
 * SetClassValue and GetClassValue address the counters by a zero-based index, so loops can fill
 * and read them in order. HasViolations is computed from the two violation fields that ToMeasure
 * fills from SNMP values.
 */
using System;
using System.Diagnostics;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.DataModel
{
    [DebuggerDisplay("{MeasurementTime}")]
    public class MeasurementDto
    {
        public int Id { get; set; }
        /// <summary>
        /// RepositoryExtensions.CleanOld deletes records whose Created value is more than one day
        /// before Clock.Now.
        /// </summary>
        public DateTime Created { get; set; }
        public Guid SequenceGroupGUID { get; set; }
        public Guid DetectionUnitGUID { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime StartTime { get; set; }
        public int Speed { get; set; }
        public int TotalGrossWeight { get; set; }
        public int Class { get; set; }
        public int ArrayNum { get; set; }
        public string VehicleId { get; set; }
        public StudyType StudyType { get; set; }
        public int VehicleStatusFlag { get; set; }
        public int AxleWeightViolationCode { get; set; }
        public int TotalVehiclesCount { get; set; }
        public bool ClassificationEnabled { get; set; }
        public int Class1Count { get; set; }
        public int Class2Count { get; set; }
        public int Class3Count { get; set; }
        public int Class4Count { get; set; }
        public int Class5Count { get; set; }
        public int Class6Count { get; set; }
        public DateTime ControllerTime { get; set; }
        /// <summary>
        /// RepositoryExtensions.SetProcessed sets this flag to true before it writes the records
        /// back.
        /// </summary>
        public bool IsProcess { get; set; }

        /// <summary>
        /// Index 0 to 5 maps to Class1Count to Class6Count; for example, index 2 writes
        /// Class3Count. Any other index, negative ones included, throws NotImplementedException.
        /// </summary>
        public void SetClassValue(int index, int value)
        {
            switch (index)
            {
                case 0: this.Class1Count = value; break;
                case 1: this.Class2Count = value; break;
                case 2: this.Class3Count = value; break;
                case 3: this.Class4Count = value; break;
                case 4: this.Class5Count = value; break;
                case 5: this.Class6Count = value; break;
                default:
                    throw new NotImplementedException($"Invalid index {index}");
            }
        }

        /// <summary>
        /// Mirrors SetClassValue with the same mapping, so a value written at an index is read back
        /// from the same counter.
        /// </summary>
        public int GetClassValue(int index)
        {
            switch (index)
            {
                case 0: return this.Class1Count;
                case 1: return this.Class2Count;
                case 2: return this.Class3Count;
                case 3: return this.Class4Count;
                case 4: return this.Class5Count;
                case 5: return this.Class6Count;
                default:
                    throw new NotImplementedException($"Invalid index {index}");
            }
        }

        /// <summary>
        /// True when either field is positive; for example, flag 0 with code 3 gives true. Zero or
        /// negative values count as no violation. The non-short-circuit | evaluates both sides,
        /// which changes nothing here because both are plain reads.
        /// </summary>
        public bool HasViolations => this.VehicleStatusFlag > 0 | this.AxleWeightViolationCode > 0;

    }
}
