/*
 * Shared base of the table row models, giving each row a settable string Key.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model
{
    public class BaseTable
    {
        public string Key { get; set; }
    }
}
