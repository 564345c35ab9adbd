/*
 * Turns raw byte arrays from a device into typed values. TryDecodeBerFile walks a BER stream with
 * BerReader and builds DcmDataStructureTable rows, whose Raw bytes and NumRecords match the inputs
 * of TryDecodeData. TryDecodeData reads fixed-order parameter records through one BinaryHelper,
 * using ReadParam and ReadNumber. GetBinnedDataDecoding splits a byte array into equal-width bins,
 * and GetNumber, which GetDateTime also uses, builds big-endian integers from the bytes. The two
 * Try methods catch every exception and report it through an out parameter instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Net.Asn1.Reader;
using Braroro.Elvovia.TC.Libs.Abstractions.BinaryConversion;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model;
using static Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model.Constants;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp
{
    public static class FileExtensions
    {
        /// <summary>
        /// Returns true with every decoded row, or false with the exception. decodedTable is
        /// created before the try, so after a failure it still holds the rows finished before it.
        /// </summary>
        public static bool TryDecodeBerFile(this byte[] fileByte, out List<DcmDataStructureTable> decodedTable,
            out Exception exception)
        {
            decodedTable = new List<DcmDataStructureTable>();
            try
            {
                using var stream = new MemoryStream(fileByte);
                using var reader = new BerReader(stream);
                // Skips nodes until it finds an OBJECT IDENTIFIER whose dotted text ends in
                // "9.6.30", and the rows are read from the nodes after it. If no such node
                // appears, this loop stops only at end of content.
                while (reader.CurrentNode.NodeType != Asn1NodeType.EndOfContent)
                {
                    var node = reader.Read(true);
                    if (node.Identifier.Tag == Asn1Type.OBJECTIDENTIFIER)
                    {
                        var content = node.ReadContentAsObjectIdentifier();
                        if (content.EndsWith("9.6.30"))
                        {
                            break;
                        }
                    }
                }

                // Two nodes are read and discarded before the first row's fields.
                reader.Read(true);
                reader.Read(true);
                // Each pass reads seven nodes in a fixed order, one per field, and then discards
                // two more. The loop ends once the reader's current node is a constructed
                // sequence.
                while (reader.CurrentNode.NodeType != Asn1NodeType.ConstructedSequence)
                {
                    var dcmPSCStudtNumNode = reader.Read(true);
                    var dcmDSCStructIndexNode = reader.Read(true);
                    var dcmDAScqdStartTimeNode = reader.Read(true);
                    var dcmDAScqdEndTimeNode = reader.Read(true);
                    var dcmDSCNumRecordsNode = reader.Read(true);
                    var dcmDSCEncodingNode = reader.Read(true);
                    var dcmDAScqdNode = reader.Read(true);

                    // The integer fields go through explicit BigInteger-to-int casts, which throw
                    // OverflowException for values outside int, so the decode ends with false.
                    // Both times are parsed from the raw content bytes by GetDateTime, and the
                    // last node's raw bytes are kept undecoded in Raw.
                    decodedTable.Add(new DcmDataStructureTable
                    {
                        StudyNum = (int)dcmPSCStudtNumNode.ReadContentAsBigInteger(),
                        StrucIndex = (int)dcmDSCStructIndexNode.ReadContentAsBigInteger(),
                        StartTime = GetDateTime(dcmDAScqdStartTimeNode.RawValue),
                        EndTime = GetDateTime(dcmDAScqdEndTimeNode.RawValue),
                        NumRecords = (int)dcmDSCNumRecordsNode.ReadContentAsBigInteger(),
                        Encoding = (int)dcmDSCEncodingNode.ReadContentAsBigInteger(),
                        Raw = dcmDAScqdNode.RawValue
                    });
                    reader.Read(true);
                    reader.Read(true);
                }

                exception = null;
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }


        /// <summary>
        /// Reads the first byte as the width in bytes of every bin, then reads numBins big-endian
        /// values of that width back to back. Example: {2, 0x01, 0x02, 0x00, 0x05} with numBins 2
        /// gives width 2 and bins {258, 5}. A width other than 1, 2 or 4 reads one byte per bin,
        /// but the index still advances by the full width.
        /// </summary>
        public static int[] GetBinnedDataDecoding(this byte[] bytes, int numBins)
        {
            var iRawDataIndex = 0;
            var iBins = new int[numBins];
            var iNumBytes = GetNumber(bytes, 1, iRawDataIndex);

            iRawDataIndex++;
            for (var i = 0; i < numBins; i++)
            {
                iBins[i] = GetNumber(bytes, iNumBytes, iRawDataIndex);
                iRawDataIndex += iNumBytes;
            }

            return iBins;
        }

        /// <summary>
        /// Decodes numRecords records, each holding the parameters in the given order. Never
        /// throws: a failure returns false with the exception.
        /// </summary>
        public static bool TryDecodeData(this byte[] raw, int numRecords, string[] parameterIds,
            out List<Dictionary<string, object>> records, out Exception exception)
        {
            // Records already finished stay in the list if a later read fails.
            records = new List<Dictionary<string, object>>();
            try
            {
                var helper = new BinaryHelper(raw);
                // Definitions are built once and reused, so every record is read with the same
                // layout in parameterIds order, and all reads go through the one helper.
                var definitions = Definitions(parameterIds);
                for (var i = 0; i < numRecords; i++)
                {
                    var record = new Dictionary<string, object>();
                    foreach (var definition in definitions)
                    {
                        // Because values are stored by key, a repeated id keeps only its last
                        // value, although its bytes are still read.
                        record[definition.Id] = helper.ReadParam(definition);
                    }
                    records.Add(record);
                }

                exception = null;
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }

        /// <summary>
        /// Picks the byte layout from the parameter type. DateTime goes to ReadUnixDateTime, String
        /// and multiple numbers start with a length byte, and a single number is read by
        /// ReadNumber. Any failure is rethrown as ArgumentException naming the parameter, and only
        /// the inner message is kept, not its type or stack.
        /// </summary>
        private static object ReadParam(this BinaryHelper helper, ParamDefinition param)
        {
            try
            {
                switch (param.Type)
                {
                    case ParamType.DateTime:
                        return helper.ReadUnixDateTime();
                    case ParamType.String:
                        // The first byte is skipped and the second gives the byte count, and a
                        // count of zero yields null. BitConverter.ToString renders the bytes as
                        // hyphen-separated hex pairs, so 0x41, 0x42 becomes "41-42".
                        helper.ReadByte();
                        var length = helper.ReadByte();
                        return length > 0 ? BitConverter.ToString(helper.ReadBytes(length), 0, length) : null;
                    default:
                        if (!param.IsMultiple) return helper.ReadNumber(param.Type);
                        // A count byte comes first, then that many numbers of the same type,
                        // returned as a List<object>. A count of zero gives an empty list.
                        var lengthMul = helper.ReadByte();
                        var list = new List<object>();
                        for (var i = 0; i < lengthMul; i++)
                        {
                            list.Add(helper.ReadNumber(param.Type));
                        }

                        return list;
                }
            }
            catch (Exception e) { throw new ArgumentException($"Param: {param} | {e.Message}"); }
        }

        /// <summary>
        /// Byte and Short values are widened to int, so every number comes back as a boxed int. Any
        /// other type throws, and ReadParam then wraps that exception.
        /// </summary>
        private static object ReadNumber(this BinaryHelper helper, ParamType type)
        {
            switch (type)
            {
                case ParamType.Byte:
                    return (int)helper.ReadByte();
                case ParamType.Short:
                    return (int)helper.ReadShort();
                case ParamType.Int:
                    return helper.ReadInt();
                default:
                    throw new ArgumentOutOfRangeException(nameof(type));
            }
        }

        /// <summary>
        /// Builds a big-endian integer of one, two or four bytes starting at index, and any other
        /// width reads a single byte. Example: 0x01, 0x02 with numBytes 2 gives 258. The first
        /// check rejects only an index past the end. Reads beyond the array surface as
        /// IndexOutOfRangeException with the length, width and index appended.
        /// </summary>
        private static int GetNumber(this byte[] rawData, int numBytes, int index = 0)
        {
            var debugMsgIfException = $"RawData Length:{rawData?.Length} numBytes:{numBytes} index:{index}";
            if (rawData == null)
            {
                throw new ArgumentNullException(nameof(rawData));
            }

            if (rawData.Length < index)
            {
                throw new ArgumentOutOfRangeException(nameof(index), debugMsgIfException);
            }

            var result = 0;
            try
            {
                switch (numBytes)
                {
                    case 1:
                        result = rawData[index];
                        break;
                    case 2:
                        result = (rawData[index] << 8) + rawData[index + 1];
                        break;
                    case 4:
                        result = (rawData[index] << 24) + (rawData[index + 1] << 16) + (rawData[index + 2] << 8) +
                                 rawData[index + 3];
                        break;
                    default:
                        result = rawData[index];
                        break;
                }
            }
            catch (IndexOutOfRangeException e)
            {
                throw new IndexOutOfRangeException(e.Message + " | " + debugMsgIfException);
            }

            return result;
        }

        /// <summary>
        /// Takes the field width from Constants.Lenght and treats the big-endian value as seconds
        /// since DateTime.UnixEpoch, returning a UTC time. A value of 60 gives one minute past the
        /// epoch.
        /// </summary>
        private static DateTime GetDateTime(this byte[] rawData, int index = 0)
        {
            var unixTime = GetNumber(rawData, Constants.Lenght(ParamType.DateTime), index);
            return DateTime.UnixEpoch.AddSeconds(unixTime);
        }
    }
}
