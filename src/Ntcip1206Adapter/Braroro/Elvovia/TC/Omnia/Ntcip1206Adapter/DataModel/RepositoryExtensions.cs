/*
 * Adds two maintenance operations to the measurement repository. SetProcessed flags a batch as
 * processed and stores the whole batch with one Update call. CleanOld removes records created more
 * than a day ago.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.MemoryStorage;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.DataModel
{
    internal static class RepositoryExtensions
    {
        public static void SetProcessed(this IRepository<MeasurementDto> repository, IEnumerable<MeasurementDto> measures)
        {
            measures.ForEachItem((m) =>
            {
                m.IsProcess = true;
            });
            repository.Update(measures);
        }

        public static MeasurementDto[] CleanOld(this IRepository<MeasurementDto> repository)
        {
            var expiration = Clock.Now.SubtractDays(1);
            // The comparison is strict, so a record created exactly at the cut-off is kept; the
            // method returns the array that Delete gives back.
            return repository.Delete(p => p.Created < expiration);
        }
    }
}
