/*
 * Attribute holding an object identifier string, set once in the constructor and read through Oid.
 */
#region Using Directives

using System;

#endregion

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp
{
    public class ObjectIdentifierAttribute : Attribute
    {
        public ObjectIdentifierAttribute(string oid) => this.Oid = oid;

        public string Oid { get; }
    }
}
