/*
 * Enumerates alarm kinds with fixed integer values, zero standing for no alarm.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.DataModel
{
    public enum AlarmType
    {
        None = 0,
        NotReachable = 1,
        DisabledIO = 2,
        FaultIO = 3,
        NotConfigured = 4,
        Unknow = 5
    }
}
