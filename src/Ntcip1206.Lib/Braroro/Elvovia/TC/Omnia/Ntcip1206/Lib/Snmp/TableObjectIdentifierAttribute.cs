/*
 * Extends ObjectIdentifierAttribute for a whole table, handing the table OID to the base and
 * keeping the index count as a read-only NumIndexes.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp
{
    public class TableObjectIdentifierAttribute : ObjectIdentifierAttribute
    {
        public TableObjectIdentifierAttribute(string oid, int numIndexes)
            : base(oid)
        {
            NumIndexes = numIndexes;
        }

        public int NumIndexes { get; }
    }
}
