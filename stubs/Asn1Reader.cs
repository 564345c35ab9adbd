// Stand-in for the BER node reader library the NTCIP 1206 library decodes data files with. It walks a
// BER document depth first: a start node for each constructed element, its children, a virtual end
// node (ConstructedSequence), and a virtual EndOfContent node at the end of the document.
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.IO;
using System.Numerics;

namespace Net.Asn1.Reader
{
    public enum Asn1NodeType
    {
        Primitive,
        Constructed,
        ConstructedSequence,
        EndOfContent
    }

    /// <summary>Universal tag numbers.</summary>
    public enum Asn1Type
    {
        OBJECTIDENTIFIER = 6
    }

    public class Asn1Identifier
    {
        public Asn1Identifier(Asn1Tag tag) => Tag = tag.TagClass == TagClass.Universal ? (Asn1Type)tag.TagValue : (Asn1Type)(-tag.TagValue - 1);

        /// <summary>The universal type; tags of the other classes get negative values.</summary>
        public Asn1Type Tag { get; }
    }

    public class Asn1Node
    {
        private readonly byte[] encoded;

        internal Asn1Node(Asn1NodeType nodeType, Asn1Tag tag, byte[] encoded, byte[] rawValue)
        {
            NodeType = nodeType;
            Identifier = new Asn1Identifier(tag);
            this.encoded = encoded;
            RawValue = rawValue;
        }

        public Asn1NodeType NodeType { get; }

        public Asn1Identifier Identifier { get; }

        /// <summary>The content octets.</summary>
        public byte[] RawValue { get; }

        public BigInteger ReadContentAsBigInteger() => new BigInteger(RawValue, isUnsigned: false, isBigEndian: true);

        public string ReadContentAsObjectIdentifier() => AsnDecoder.ReadObjectIdentifier(encoded, AsnEncodingRules.BER, out _);
    }

    public class BerReader : IDisposable
    {
        private readonly List<Asn1Node> nodes = new List<Asn1Node>();
        private int index;

        public BerReader(Stream stream)
        {
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            Walk(buffer.ToArray());
            nodes.Add(new Asn1Node(Asn1NodeType.EndOfContent, default, Array.Empty<byte>(), Array.Empty<byte>()));
            CurrentNode = new Asn1Node(Asn1NodeType.Primitive, default, Array.Empty<byte>(), Array.Empty<byte>());
        }

        public Asn1Node CurrentNode { get; private set; }

        /// <summary>Moves to the next node, entering constructed elements (the only order this reader knows).</summary>
        public Asn1Node Read(bool enterConstructed)
        {
            CurrentNode = nodes[Math.Min(index++, nodes.Count - 1)];
            return CurrentNode;
        }

        private void Walk(ReadOnlyMemory<byte> data)
        {
            while (!data.IsEmpty)
            {
                var tag = Asn1Tag.Decode(data.Span, out _);
                AsnDecoder.ReadEncodedValue(data.Span, AsnEncodingRules.BER, out var offset, out var length, out var consumed);
                var encoded = data.Slice(0, consumed);
                var content = data.Slice(offset, length);
                if (tag.IsConstructed)
                {
                    nodes.Add(new Asn1Node(Asn1NodeType.Constructed, tag, encoded.ToArray(), content.ToArray()));
                    Walk(content);
                    nodes.Add(new Asn1Node(Asn1NodeType.ConstructedSequence, tag, Array.Empty<byte>(), Array.Empty<byte>()));
                }
                else
                {
                    nodes.Add(new Asn1Node(Asn1NodeType.Primitive, tag, encoded.ToArray(), content.ToArray()));
                }
                data = data.Slice(consumed);
            }
        }

        public void Dispose()
        {
        }
    }
}
