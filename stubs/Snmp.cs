// Stand-in for the maker's SNMP client library and the SnmpSharpNet value types it exposes: a small
// real SNMP v1/v2c client (GET, GETNEXT, SET, walks) over UDP, BER-encoded with System.Formats.Asn1.
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Braroro.Elvovia.TC.Libs.Abstractions.SnmpClient;
using SnmpSharpNet;

namespace SnmpSharpNet
{
    /// <summary>The values are the PDU tags of the SNMP message.</summary>
    public enum PduType
    {
        GetRequest = 0,
        GetNextRequest = 1,
        SetRequest = 3
    }

    public class Integer32
    {
        public Integer32(int value) => Value = value;
        public int Value { get; }
        public static explicit operator int(Integer32 value) => value.Value;
        public override string ToString() => Value.ToString();
    }

    public class Counter32
    {
        public Counter32(uint value) => Value = value;
        public uint Value { get; }
        public override string ToString() => Value.ToString();
    }

    public class OctetString
    {
        public OctetString(byte[] value) => Value = value;
        public byte[] Value { get; }
        /// <summary>
        /// Always decodes the bytes as UTF-8 in this stub; SnmpSharpNet's OctetString returns a hex
        /// form when the bytes are not printable.
        /// </summary>
        public override string ToString() => Encoding.UTF8.GetString(Value);
    }

    public class Oid
    {
        private readonly string value;
        public Oid(string value) => this.value = value;
        public override string ToString() => value;
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.SnmpClient
{
    public enum SnmpVersion
    {
        One,
        Two
    }

    public interface ISnmpClientConfiguration
    {
        string Host { get; }
        int Port { get; }
        string Community { get; }
        SnmpVersion Version { get; }
    }

    public class SnmpClientConfiguration : ISnmpClientConfiguration
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string Community { get; set; }
        public SnmpVersion Version { get; set; }
    }

    public interface ISnmpClient
    {
    }
}

namespace Braroro.Elvovia.TC.Libs.SnmpClient.SnmpSharpNet
{
    /// <summary>
    /// One request at a time to the configured agent. Get and GetNext return null when the agent
    /// does not answer, reports an error or has no value; Walk returns null only when it does not answer.
    /// </summary>
    public class SnmpClient : ISnmpClient
    {
        private const int TimeoutMs = 1000;
        private static readonly Asn1Tag ResponseTag = new Asn1Tag(TagClass.ContextSpecific, 2, true);
        private readonly ISnmpClientConfiguration config;
        private readonly List<(string oid, int? value)> variables = new List<(string, int?)>();
        private int requestId;

        public SnmpClient(ISnmpClientConfiguration config) => this.config = config ?? throw new ArgumentNullException(nameof(config));

        public void CreateRequest()
        {
            requestId = Random.Shared.Next(1, int.MaxValue);
            variables.Clear();
        }

        /// <summary>Starts a new variable list; each operation sends its own PDU type.</summary>
        public void CreatePdu(PduType type) => variables.Clear();

        public void AddVariable(string oid) => variables.Add((oid, null));

        public void AddVariable(string oid, int value) => variables.Add((oid, value));

        public void ClearVariable() => variables.Clear();

        public virtual Dictionary<string, object> Get() => Values(Send(PduType.GetRequest, variables));

        public virtual Dictionary<string, object> GetNext() => Values(Send(PduType.GetNextRequest, variables));

        public bool? Set()
        {
            var answer = Send(PduType.SetRequest, variables);
            return answer == null ? null : answer.Value.errorStatus == 0;
        }

        public virtual Dictionary<string, object> Walk(string rootOid)
        {
            var result = new Dictionary<string, object>();
            var oid = rootOid;
            while (true)
            {
                var answer = Send(PduType.GetNextRequest, new List<(string, int?)> { (oid, null) });
                if (answer == null) return null;
                var (errorStatus, bindings) = answer.Value;
                if (errorStatus != 0 || bindings.Count == 0 || bindings[0].value == null || !bindings[0].oid.StartsWith(rootOid + "."))
                {
                    return result;
                }
                oid = bindings[0].oid;
                result[oid] = bindings[0].value;
            }
        }

        private static Dictionary<string, object> Values((int errorStatus, List<(string oid, object value)> bindings)? answer)
        {
            if (answer == null || answer.Value.errorStatus != 0 || answer.Value.bindings.Exists(b => b.value == null)) return null;
            var result = new Dictionary<string, object>();
            answer.Value.bindings.ForEach(b => result[b.oid] = b.value);
            return result;
        }

        private (int errorStatus, List<(string oid, object value)> bindings)? Send(PduType type, List<(string oid, int? value)> bindings)
        {
            var writer = new AsnWriter(AsnEncodingRules.BER);
            using (writer.PushSequence())
            {
                writer.WriteInteger(config.Version == SnmpVersion.One ? 0 : 1);
                writer.WriteOctetString(Encoding.ASCII.GetBytes(config.Community ?? ""));
                using (writer.PushSequence(new Asn1Tag(TagClass.ContextSpecific, (int)type, true)))
                {
                    writer.WriteInteger(requestId);
                    writer.WriteInteger(0);
                    writer.WriteInteger(0);
                    using (writer.PushSequence())
                    {
                        foreach (var (oid, value) in bindings)
                        {
                            using (writer.PushSequence())
                            {
                                writer.WriteObjectIdentifier(oid);
                                if (value == null) writer.WriteNull(); else writer.WriteInteger(value.Value);
                            }
                        }
                    }
                }
            }

            using var udp = new UdpClient();
            udp.Client.ReceiveTimeout = TimeoutMs;
            try
            {
                udp.Connect(config.Host, config.Port);
                udp.Send(writer.Encode());
                var deadline = DateTime.UtcNow.AddMilliseconds(TimeoutMs);
                while (DateTime.UtcNow < deadline)
                {
                    IPEndPoint from = null;
                    var answer = Decode(udp.Receive(ref from));
                    if (answer.id == requestId) return (answer.errorStatus, answer.bindings);
                }
            }
            catch (SocketException)
            {
                // No answer in time, or the port is closed.
            }
            return null;
        }

        private static (int id, int errorStatus, List<(string, object)> bindings) Decode(byte[] message)
        {
            var sequence = new AsnReader(message, AsnEncodingRules.BER).ReadSequence();
            sequence.ReadInteger();
            sequence.ReadOctetString();
            var pdu = sequence.ReadSequence(ResponseTag);
            var id = (int)pdu.ReadInteger();
            var errorStatus = (int)pdu.ReadInteger();
            pdu.ReadInteger();
            var list = pdu.ReadSequence();
            var bindings = new List<(string, object)>();
            while (list.HasData)
            {
                var binding = list.ReadSequence();
                bindings.Add((binding.ReadObjectIdentifier(), ReadValue(binding)));
            }
            return (id, errorStatus, bindings);
        }

        /// <summary>The value of a binding; null for NULL and for the v2c exceptions (no such object or instance, end of MIB).</summary>
        private static object ReadValue(AsnReader reader)
        {
            var tag = reader.PeekTag();
            if (tag.TagClass == TagClass.Universal && tag.TagValue == (int)UniversalTagNumber.Integer) return new Integer32((int)reader.ReadInteger());
            if (tag.TagClass == TagClass.Universal && tag.TagValue == (int)UniversalTagNumber.OctetString) return new OctetString(reader.ReadOctetString());
            if (tag.TagClass == TagClass.Universal && tag.TagValue == (int)UniversalTagNumber.ObjectIdentifier) return new Oid(reader.ReadObjectIdentifier());
            if (tag.TagClass == TagClass.Application && tag.TagValue == 1) return new Counter32((uint)reader.ReadInteger(tag));
            var content = reader.ReadEncodedValue();
            return tag.TagClass == TagClass.ContextSpecific || tag.TagValue == (int)UniversalTagNumber.Null ? null : new OctetString(content.ToArray());
        }
    }
}
