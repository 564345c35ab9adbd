/*
 * Vehicle measurement record implementing IMeasurementDB and IPersistenceEntity. It carries an
 * integer Id, Guid links to a sequence group and a detection unit, and measurement and start
 * timestamps. It also holds per-vehicle speed, weight, class, status flag and violation code,
 * along with a classification switch, counts for six classes and the controller's local time.
 */
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Abstractions.Data;
using System;

namespace Ntcip1206Adapter.Data.Model
{
    public class MeasurementDB : IMeasurementDB, IPersistenceEntity
    {
        public int Id { get; set; }

        public Guid SequenceGroupGUID { get; set; }

        public Guid DetectionUnitGUID { get; set; }

        public DateTime MeasurementTime { get; set; }

        public DateTime StartMeasurementTime { get; set; }

        public int Speed { get; set; }

        public int TotalGrossWeight { get; set; }

        public int Class { get; set; }

        public int ArrayNum { get; set; }

        public string VehicleId { get; set; }

        public int StudyType { get; set; }

        public int VehicleStatusFlag { get; set; }

        public int AxleWeightViolationCode { get; set; }

        // ---- Classification counting and enable ----
        public int TotalVehiclesCount { get; set; }

        public bool ClassificationEnabled { get; set; }

        public int Class1Count { get; set; }

        public int Class2Count { get; set; }

        public int Class3Count { get; set; }

        public int Class4Count { get; set; }

        public int Class5Count { get; set; }

        public int Class6Count { get; set; }

        public DateTime LocalControllerTime { get; set; }
    }


}
