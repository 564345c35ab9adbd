/*
 * Keeps a private lookup table of parameter definitions, each pairing an OID string with a value
 * type, a description and a multiple flag. Definition finds one entry by exact OID, and
 * Definitions maps a sequence of OIDs through it in order; both throw on an OID missing from the
 * table. Lookups return the shared ParamDefinition instances, whose setters are public, so editing
 * a returned object changes what later lookups see. The Lenght extension gives a byte width for
 * each ParamType except String.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model
{
    public static class Constants
    {
        /// <summary>
        /// Value kinds a parameter can have; Lenght covers all of them except String.
        /// </summary>
        public enum ParamType
        {
            DateTime,
            Byte,
            Short,
            Int,
            String
        }

        /// <summary>
        /// Ids are matched as exact strings, so an id with a stray space or trailing dot finds
        /// nothing. IsMultiple is true only for Axle Spacing, Left Wheel Weight, Right Wheel Weight
        /// and Axle Weight.
        /// </summary>
        private static readonly ParamDefinition[] Values =
        {
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.6.3.6", ParamType.DateTime, "Local Controller Time", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.4", ParamType.Byte, "Axle Number", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.5", ParamType.Byte, "Number of Axles", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.6", ParamType.Byte, "Veh. Class", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.7", ParamType.Short, "Veh. Speed", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.8", ParamType.Short, "Veh. Lenght", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.9", ParamType.Short, "Veh. Front Overhang", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.10", ParamType.Short, "Veh. Rear Overhang", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.11", ParamType.Short, "Axle Spacing", true),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.12", ParamType.Short, "Veh. Wheelbase", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.13", ParamType.Short, "Veh. Clearance", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.14", ParamType.Short, "Veh. Height", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.15", ParamType.Short, "Axle Width", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.16", ParamType.Short, "Veh. Width", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.17", ParamType.Short, "Axle tire count", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.18", ParamType.Short, "Axle tire track", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.19", ParamType.Short, "Veh. Gap", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.20", ParamType.Short, "Veh. Headway", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.21", ParamType.Short, "Left Wheel Weight", true),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.22", ParamType.Short, "Right Wheel Weight", true),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.23", ParamType.Short, "Axle Weight", true),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.24", ParamType.Short, "Sensor Weight", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.25", ParamType.Int, "Gross Vehicle Weight", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.26", ParamType.Short, "Veh. Seq Num", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.27", ParamType.Int, "Veh. Status Flag", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.28", ParamType.Int, "Axle Weight Violation Code", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.29", ParamType.Short, "Veh. Acceleration", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.30", ParamType.Byte, "Num Veh. IDs", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.31", ParamType.String, "Vehicle ID", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.1.32", ParamType.Short, "Veh. Time Tag1 000", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.2.1", ParamType.String, "Device Id", false),
            new ParamDefinition("1.3.6.1.4.1.1206.4.2.9.4.9.1.1", ParamType.Byte, "IO AM Arr Num", false),
        };

        public class ParamDefinition
        {
            /// <summary>
            /// Leaves Id and Description null and Type at its default, DateTime, so the null checks
            /// of the other constructor do not apply.
            /// </summary>
            public ParamDefinition()
            {
            }

            /// <summary>
            /// A null id or description throws ArgumentNullException; type and isMultiple are
            /// stored as given.
            /// </summary>
            public ParamDefinition(string id, ParamType type, string description, bool isMultiple)
            {
                Id = id ?? throw new ArgumentNullException(nameof(id));
                Type = type;
                Description = description ?? throw new ArgumentNullException(nameof(description));
                IsMultiple = isMultiple;
            }

            public string Id { get; set; }
            public ParamType Type { get; set; }
            public string Description { get; set; }
            public bool IsMultiple { get; set; }

            /// <summary>
            /// Example: the Axle Spacing entry prints as '1.3.6.1.4.1.1206.4.2.9.1.11' 'Axle
            /// Spacing' (Short-True).
            /// </summary>
            public override string ToString()
            {
                return $"'{Id}' '{Description}' ({Type}-{IsMultiple})";
            }
        }

        /// <summary>
        /// Keeps input order and length, duplicates included; an empty sequence gives an empty
        /// array. ToArray forces the lookups here, so an unknown id throws from Definition inside
        /// this call, and a null ids throws ArgumentNullException from Select.
        /// </summary>
        public static ParamDefinition[] Definitions(IEnumerable<string> ids)
        {
            return ids.Select(Definition).ToArray();
        }

        /// <summary>
        /// Linear search with ordinal string equality; First throws InvalidOperationException when
        /// nothing matches, which is also the outcome for a null key, since the table's Ids are
        /// non-null.
        /// </summary>
        public static ParamDefinition Definition(string key)
        {
            return Values.First(f => f.Id == key);
        }

        /// <summary>
        /// Byte width of one value: DateTime and Int give 4, Short 2, Byte 1; for example Veh.
        /// Speed is Short, so 2.
        /// </summary>
        public static int Lenght(this ParamType type)
        {
            switch (type)
            {
                case ParamType.DateTime:
                    return 4;
                case ParamType.Byte:
                    return 1;
                case ParamType.Short:
                    return 2;
                case ParamType.Int:
                    return 4;
                // String, and any integer cast to ParamType outside its members, lands here and
                // throws NotImplementedException.
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
