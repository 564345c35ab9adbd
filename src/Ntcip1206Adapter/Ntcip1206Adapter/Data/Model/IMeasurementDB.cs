using System;
using System.Runtime.CompilerServices;

namespace Ntcip1206Adapter.Data.Model
{
    /// <summary>
    /// IMeasurementDB
    /// </summary>
    public interface IMeasurementDB
    {
        /// <inheritdoc/>
        int Id { get; set; }
        /// <inheritdoc/>
        Guid SequenceGroupGUID { get; set; }
        /// <inheritdoc/>
        Guid DetectionUnitGUID { get; set; }
        /// <inheritdoc/>
        DateTime MeasurementTime { get; set; }
        /// <inheritdoc/>
        DateTime StartMeasurementTime { get; set; }
        /// <inheritdoc/>
        int Speed { get; set; }
        /// <inheritdoc/>
        int TotalGrossWeight { get; set; }
        /// <inheritdoc/>
        int Class { get; set; }
        /// <inheritdoc/>
        int ArrayNum { get; set; }
        /// <inheritdoc/>
        string VehicleId { get; set; }
        /// <inheritdoc/>
        int StudyType { get; set; }
        /// <inheritdoc/>
        int TotalVehiclesCount { get; set; }
        /// <inheritdoc/>
        bool ClassificationEnabled { get; set; }
        /// <inheritdoc/>
        int Class1Count { get; set; }
        /// <inheritdoc/>
        int Class2Count { get; set; }
        /// <inheritdoc/>
        int Class3Count { get; set; }
        /// <inheritdoc/>
        int Class4Count { get; set; }
        /// <inheritdoc/>
        int Class5Count { get; set; }
        /// <inheritdoc/>
        int Class6Count { get; set; }

    }
}
