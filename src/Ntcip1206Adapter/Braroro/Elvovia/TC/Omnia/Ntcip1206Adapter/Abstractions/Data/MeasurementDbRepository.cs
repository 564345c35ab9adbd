using Ntcip1206Adapter.Data.Model;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Data;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Abstractions.Data
{
    /// <summary>
    /// Measurement repository
    /// </summary>
    public class MeasurementDbRepository : Repository<MeasurementDB>, IMeasurementDbRepository
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context"></param>
        public MeasurementDbRepository(Ntcip1206AdapterDbContext context) : base(context)
        {
        }
    }
}
