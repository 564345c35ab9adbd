/*
 * Attribute that tags code elements with an object identifier string, fixed once the attribute is
 * constructed.
 */
using System;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp
{
    public class ObjectIdentifierAttribute : Attribute
    {
        public ObjectIdentifierAttribute(string oid)
        {
            Oid = oid;
        }

        public string Oid { get; private set; }
    }
}
