/*
 * Numbers the members 1 to 7 explicitly, so the default value 0 names no member.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model
{
    public enum StudyType
    {
        Other = 1,
        Binned = 2,
        Pvr = 3,
        Event = 4,
        ArrayParam = 5,
        LogicalIOParam = 6,
        Log = 7,
    }
}
