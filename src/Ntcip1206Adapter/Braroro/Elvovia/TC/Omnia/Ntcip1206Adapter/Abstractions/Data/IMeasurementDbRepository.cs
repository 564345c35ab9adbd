using Ntcip1206Adapter.Data.Model;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Abstractions.Data
{
    /// <summary>
    /// Measurement repository
    /// </summary>
    public interface IMeasurementDbRepository : IRepository<MeasurementDB>
    {
    }
}
