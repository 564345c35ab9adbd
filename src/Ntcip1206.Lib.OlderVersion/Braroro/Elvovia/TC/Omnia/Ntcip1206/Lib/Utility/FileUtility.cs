/*
 * Turns BER-encoded files into readable text or into data-structure table rows, then decodes each
 * row's packed data bytes. DecodeBERFile yields the rows, whose dcmData then feeds
 * GetBinnedDataDecoding or GetDataDecoding. Both read the bytes with GetIntegerFromRawData as
 * big-endian integers and advance a byte cursor, so field order and widths must match the encoding
 * exactly. FromUnixTime turns the stored second counts into DateTime values.
 */
using Net.Asn1.Reader;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Dynamic;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Abstractions.Utility;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Utility
{
    public class FileUtility : IFileUtility
    {
        /// <summary>
        /// Get the integer from raw data.
        /// </summary>
        /// <param name="rawData">The raw data.</param>
        /// <param name="numBytes">The number size (1, 2 or 4)</param>
        /// <param name="index">The index to start.</param>
        /// <returns></returns>
        private int GetIntegerFromRawData(byte[] rawData, int numBytes, int index = 0)
        {
            // Reads big-endian: for numBytes 2 and bytes 0x01, 0x02 the result is (1 << 8) | 2 =
            // 258. Any width other than 1, 2 or 4 falls back to the single byte at index.
            if (numBytes == 1)
                return rawData[index];
            else if (numBytes == 2)
                return (rawData[index] << 8) | rawData[index + 1];
            else if (numBytes == 4)
                return (rawData[index] << 24) | (rawData[index + 1] << 16) | (rawData[index + 2] << 8) | rawData[index + 3];
            else
                return rawData[index];
        }
        /// <summary>
        /// Counts seconds from 1970-01-01 UTC, so 86400 gives 1970-01-02 00:00.
        /// </summary>
        private DateTime FromUnixTime(long unixTime)
        {
            return DateTime.UnixEpoch.AddSeconds(unixTime);
        }

        /// <summary>
        /// Produces one line per sequence start or primitive, indented with one tab per open
        /// sequence. A sequence end writes nothing and only closes one level.
        /// </summary>
        public string GetDecodedBERFileAsString(byte[] fileByte)
        {
            string stringToReturn = string.Empty;
            using (var stream = new MemoryStream(fileByte))
            using (BerReader reader = new BerReader(stream, false))
            {
                int indentation = 0;
                // Each Read advances CurrentNode, so the loop stops once the reader has reached
                // the end of the input.
                while (reader.CurrentNode.NodeType != Asn1NodeType.DocumentEnd)
                {
                    var node = reader.Read(true);
                    if (node.NodeType == Asn1NodeType.BeginSequence)
                    {
                        for (int i = 0; i < indentation; i++)
                        {
                            stringToReturn += "\t";
                        }
                        stringToReturn += $"{node.Identifier.Tag}\n";
                        indentation++;
                    }
                    else if (node.NodeType == Asn1NodeType.EndOfSequence)
                    {
                        indentation--;
                    }

                    if (node.NodeType == Asn1NodeType.Primitive)
                    {
                        for (int i = 0; i < indentation; i++)
                        {
                            stringToReturn += "\t";
                        }
                        stringToReturn += $"{node.Identifier.Tag}: ";
                        switch (node.Identifier.Tag)
                        {
                            case Asn1Type.Integer:
                                stringToReturn += $"{node.ReadContentAsBigInteger()}\n";
                                break;
                            case Asn1Type.CharacterString:
                                stringToReturn += $"{Encoding.UTF8.GetString(node.RawValue)}\n";
                                break;
                            // Octet strings print as uppercase hex with no separators, so bytes
                            // 0x0A 0xFF become 0AFF. Unhandled types use the same format.
                            case Asn1Type.OctetString:
                                stringToReturn += $"{BitConverter.ToString(node.RawValue).Replace("-",string.Empty)}\n";
                                break;
                            case Asn1Type.ObjectIdentifier:
                                stringToReturn += $"{node.ReadContentAsObjectIdentifier()}\n";
                                break;
                            default:
                                stringToReturn += $"{BitConverter.ToString(node.RawValue).Replace("-", string.Empty)}\n";
                                break;

                        }
                    }
                }

                return stringToReturn;
            }
        }
        /// <summary>
        /// Returns one table row per entry found after an object identifier ending in 9.6.30. Nodes
        /// before that identifier are skipped.
        /// </summary>
        public List<DcmDataStructureTable> DecodeBERFile(byte[] fileByte)
        {
            var list = new List<DcmDataStructureTable>();
            using (var stream = new MemoryStream(fileByte))
            using (BerReader reader = new BerReader(stream, false))
            {
                while (reader.CurrentNode.NodeType != Asn1NodeType.DocumentEnd)
                {
                    var node = reader.Read(true);


                    // Scanning stops at the first such identifier, leaving the reader on it.
                    if (node.Identifier.Tag == Asn1Type.ObjectIdentifier && node.ReadContentAsObjectIdentifier().EndsWith("9.6.30"))
                        break;
                }

                // These two reads step over the next two nodes, so the following read lands on the
                // first row's first field.
                reader.Read(true);
                reader.Read(true);
                // Each pass consumes seven value nodes in fixed order and then two more. The loop
                // ends once the reader sits on a sequence end.
                while (reader.CurrentNode.NodeType != Asn1NodeType.EndOfSequence)
                {
                    var DspStudyNumNode = reader.Read(true);
                    var DspIndexNode = reader.Read(true);
                    var DspStartTimeNode = reader.Read(true);
                    var DspEndTimeNode = reader.Read(true);
                    var DspNumRecordsNode = reader.Read(true);
                    var DspDataLengthNode = reader.Read(true);
                    var DspDataNode = reader.Read(true);                    

                    // Start and end times are taken as 4-byte big-endian seconds. The sixth node's
                    // integer is stored in dcmDataEncoding.
                    var data = new DcmDataStructureTable()
                    {
                        dcmDSStudyNum = (int)DspStudyNumNode.ReadContentAsBigInteger(),
                        dcmDataStrucIndex = (int)DspIndexNode.ReadContentAsBigInteger(),
                        dcmStartTime = FromUnixTime(GetIntegerFromRawData(DspStartTimeNode.RawValue, 4)),
                        dcmEndTime = FromUnixTime(GetIntegerFromRawData(DspEndTimeNode.RawValue, 4)),
                        dcmDataNumRecords = (int)DspNumRecordsNode.ReadContentAsBigInteger(),
                        dcmDataEncoding = (int)DspDataLengthNode.ReadContentAsBigInteger(),
                        dcmData = DspDataNode.RawValue
                    };

                    list.Add(data);
                    // Advances two nodes, so the loop condition is checked on the node after this
                    // row.
                    reader.Read(true);
                    reader.Read(true);
                }

                return list;
            }
        }

        /// <summary>
        /// Reads a one-byte value width, followed by numBins big-endian values of that width. With
        /// data 02 00 05 00 0A and numBins 2, size is 2 and the result is [5, 10].
        /// </summary>
        public int[] GetBinnedDataDecoding(int numBins, DcmDataStructureTable dcmDataStructureTable)
        {
            var data = dcmDataStructureTable.dcmData;
            int counter = 0;
            int[] histogramValues = new int[numBins];

            var size = GetIntegerFromRawData(data, 1, counter);
            counter++;
            for (int i = 0; i < numBins; i++)
            {
                histogramValues[i] = GetIntegerFromRawData(data, size, counter);
                counter += size;
            }
            return histogramValues;
        }

        /// <summary>
        /// Returns one dictionary per record, keyed by parameter OID. Every record reads its fields
        /// from the shared counter in the order of the matching config entries, so that order must
        /// match the byte layout of dcmData.
        /// </summary>
        public List<Dictionary<string, List<object>>> GetDataDecoding(List<DcmPvrStudyConfigTable> encodedMeasures, DcmDataStructureTable dcmDataStructureTable)
        {
            var sequenceToReturn = new List<Dictionary<string, List<object>>>();
            var data = dcmDataStructureTable.dcmData;
            int counter = 0;
            for (int recordIndex = 0; recordIndex < dcmDataStructureTable.dcmDataNumRecords; recordIndex++)
            {
                sequenceToReturn.Add(new Dictionary<string, List<object>>());
                // Only entries whose study number equals the row's are used. A parameter that
                // appears twice makes Dictionary.Add throw.
                foreach (var record in encodedMeasures.Where(m => m.dcmPSCStudtNum == dcmDataStructureTable.dcmDSStudyNum).ToList())
                {
                    sequenceToReturn[recordIndex].Add(record.dcmPvrParam, new List<object>());
                    if (record.dcmPvrParam == "1.3.6.1.4.1.1206.4.2.6.3.6")
                    {
                        // The timestamp width comes from BytesLenghts, and the value is read as
                        // seconds since the Unix epoch.
                        sequenceToReturn[recordIndex][record.dcmPvrParam].Add(FromUnixTime(GetIntegerFromRawData(data, ObjectIdentifiersHelper.BytesLenghts[record.dcmPvrParam], counter)));
                        counter += ObjectIdentifiersHelper.BytesLenghts[record.dcmPvrParam];
                    }
                    else if (record.dcmPvrParam == "1.3.6.1.4.1.1206.4.2.9.1.31" || record.dcmPvrParam == "1.3.6.1.4.1.1206.4.2.9.2.1")
                    {
                        // The first byte is read and discarded. The second byte gives how many
                        // bytes follow.
                        var _ = GetIntegerFromRawData(data, 1, counter);
                        counter ++;
                        var bytelengthToGet = GetIntegerFromRawData(data, 1, counter);
                        counter ++;
                        // BitConverter.ToString keeps dashes, so bytes 0x0A 0xFF become 0A-FF.
                        sequenceToReturn[recordIndex][record.dcmPvrParam].Add(BitConverter.ToString(data, counter, bytelengthToGet));
                        counter += bytelengthToGet;
                    }
                    else
                    {
                        var count = 1;
                        // Repeatable parameters carry a leading count byte. With count 3 and width
                        // 2, the field takes 1 + 3 * 2 = 7 bytes.
                        if (ObjectIdentifiersHelper.MultipleOccurrencesOIDs.Contains(record.dcmPvrParam))
                        {
                            count = GetIntegerFromRawData(data, 1, counter);
                            counter++;
                        }
                        for (int i = 0; i < count; i++)
                        {
                            sequenceToReturn[recordIndex][record.dcmPvrParam].Add(GetIntegerFromRawData(data, ObjectIdentifiersHelper.BytesLenghts[record.dcmPvrParam], counter));
                            counter += ObjectIdentifiersHelper.BytesLenghts[record.dcmPvrParam];
                        }
                    }
                }

            }
            return sequenceToReturn;
        }
    }
}
