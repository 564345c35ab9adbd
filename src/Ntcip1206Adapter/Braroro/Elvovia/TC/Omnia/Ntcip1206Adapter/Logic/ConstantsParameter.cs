/*
 * Collects the fixed key strings used to look up FTP and SNMP connection settings, the protocol
 * identifier, the detection unit and plate parameters, and a violation label.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence.Configuration;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Logic
{
    static class ConstantsParameter 
    {
        /// <summary>
        /// These strings are matched exactly, so changing one breaks any lookup that uses it.
        /// </summary>
        public const string ParamFtpAddress = "FTP_ADDRESS";
        public const string ParamFtpUsername = "FTP_USERNAME";
        public const string ParamFtpPassword = "FTP_PASSWORD";
        public const string ParamFtpPort = "FTP_PORT";

        public const string ParamDmnAddress = "IP_ADDRESS";
        /// <summary>
        /// The SNMP port setting is looked up under the key "SNMP", not under a name ending in
        /// PORT.
        /// </summary>
        public const string ParamDmnPort = "SNMP";
        public const string ParamDmnCommunity = "SNMP_COMMUNITY";
        public const string ProtocolKey = "PROTOCOL_TYPE";
        public const string ParamProtocolValue = "NTCIP_1206";

        public const string ParamDU = "detectionunitid";
        public const string ParamPlate = "Vehicle plate";

        public const string ViolationCode = "Violation detected";
    }
}
