/*
 * Tests the Ntcip1206 client against a shared fixture device over SNMP, and tests its decoders
 * against byte buffers built here. The SNMP tests read array numbers, file listings and a study
 * table. The test that marks a file downloaded sits in its own class, so its write cannot change
 * listings asserted elsewhere. The decoding tests check success on whole input and a returned
 * exception on truncated input.
 */
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Linq;
using System.Net.Sockets;
using Braroro.Elvovia.TC.Libs.Abstractions.SnmpClient;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model;
using Xunit;

namespace Ntcip1206.Tests
{
    public class LibrarySnmpTests : IClassFixture<Device>
    {
        private readonly Device device;
        private readonly SnmpClientNtcip1206 client;

        /// <summary>
        /// The fixture is stored in the field inside the argument, so the field and the client
        /// share one device.
        /// </summary>
        public LibrarySnmpTests(Device device) => client = new SnmpClientNtcip1206((this.device = device).Snmp);

        /// <summary>
        /// Eleven is expected while the next test lists five arrays, so the result is the highest
        /// array number, not a count.
        /// </summary>
        [Fact]
        public void GetNumArraysIsTheHighestArrayNumber() => Assert.Equal(11, client.GetNumArrays());

        [Fact]
        public void TryGetIndexesGivesTheArrayNumbersOrFailsWithoutAnAnswer()
        {
            Assert.True(client.TryGetIndexes(out var indexes, out var exception));
            Assert.Equal(new[] { 1, 2, 3, 5, 11 }, indexes);
            Assert.Null(exception);

            // Nothing listens on this free UDP port, so the call must return false with an
            // exception instead of throwing.
            var silent = new SnmpClientNtcip1206(new SnmpClientConfiguration { Host = "127.0.0.1", Port = Device.FreePort(SocketType.Dgram), Community = "public" });
            Assert.False(silent.TryGetIndexes(out indexes, out exception));
            Assert.NotNull(exception);
        }

        [Fact]
        public void GetFilesToBeDownloadedLeavesOutDownloadedFilesFromEitherEnd()
        {
            // With true the files come in ascending order, and with false in descending order,
            // from 1.7 down to 1.3.
            Assert.Equal(new[] { "/data/file1.ber", "/data/file3.ber", "/data/file4.ber", "/data/file5.ber" },
                         client.GetFilesToBeDownloaded(true).Select(f => f.FilePath));
            var newest = client.GetFilesToBeDownloaded(false);
            Assert.Equal(new[] { "1.7", "1.5", "1.4", "1.3" }, newest.Select(f => f.Index));
            // The first entry is 1.7, so its expected stamp is a base value plus 7 times 300
            // seconds.
            Assert.Equal(1765000000 + 7 * 300, newest[0].UnixTimeStamp);

            // This uses the same port with a different community and SNMP version two, and expects
            // a different listing.
            var fewFiles = new SnmpClientNtcip1206(new SnmpClientConfiguration { Host = "127.0.0.1", Port = device.Snmp.Port, Community = "fewfiles", Version = SnmpVersion.Two });
            Assert.Equal(new[] { "1.3", "1.1" }, fewFiles.GetFilesToBeDownloaded(false).Select(f => f.Index));
        }

        [Fact]
        public void GetTableFromIndexBackReadsAOneIndexTable()
            => Assert.Equal(new[] { ("3", 3), ("2", 2) }, client.GetTableFromIndexBack<dcmStudyConfigTable>(2, 3, new[] { "dcmStudyType" }).Select(r => (r.Key, r.dcmStudyType)));
    }

    /// <summary>
    /// IClassFixture gives each class its own Device, so marking a file here leaves the other
    /// class's listings intact.
    /// </summary>
    public class LibraryFileDownloadedTests : IClassFixture<Device>
    {
        private readonly SnmpClientNtcip1206 client;

        public LibraryFileDownloadedTests(Device device) => client = new SnmpClientNtcip1206(device.Snmp);

        [Fact]
        public void SetFileDownloadedRemovesTheFileFromTheNextListing()
        {
            // This precondition keeps the final DoesNotContain from passing trivially.
            Assert.Contains(client.GetFilesToBeDownloaded(), f => f.Index == "1.4");

            Assert.True(client.SetFileDownloaded("1.4"));

            Assert.DoesNotContain(client.GetFilesToBeDownloaded(), f => f.Index == "1.4");
        }
    }

    public class LibraryDecodingTests
    {
        private static readonly DateTime Start = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);

        /// <summary>A data file: the study table identifier, then one sequence per study row.</summary>
        internal static byte[] BerFile(params (int study, int records, byte[] data)[] rows)
        {
            var writer = new AsnWriter(AsnEncodingRules.BER);
            using (writer.PushSequence())
            {
                writer.WriteObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.30");
                using (writer.PushSequence())
                {
                    foreach (var (study, records, data) in rows)
                    {
                        using (writer.PushSequence())
                        {
                            // A row holds the study, a constant 1, start and end times five
                            // minutes apart, the record count, a constant 0 and the data.
                            writer.WriteInteger(study);
                            writer.WriteInteger(1);
                            writer.WriteOctetString(Seconds(Start));
                            writer.WriteOctetString(Seconds(Start.AddMinutes(5)));
                            writer.WriteInteger(records);
                            writer.WriteInteger(0);
                            writer.WriteOctetString(data);
                        }
                    }
                }
            }
            return writer.Encode();
        }

        /// <summary>
        /// Reversing BitConverter's little-endian bytes gives 4-byte big-endian whole seconds.
        /// </summary>
        internal static byte[] Seconds(DateTime time) => BitConverter.GetBytes((uint)(time - DateTime.UnixEpoch).TotalSeconds).Reverse().ToArray();

        [Fact]
        public void TryDecodeDataReadsEachRecordsParametersInOrder()
        {
            var ids = new[] { "1.3.6.1.4.1.1206.4.2.6.3.6", "1.3.6.1.4.1.1206.4.2.9.1.31", "1.3.6.1.4.1.1206.4.2.9.1.23" };
            // Record one is the time, a length of 0,2 with bytes 41 42, then a count of 2 with
            // 0,10 = 10 and 1,0 = 256. Record two has a zero length and a zero count.
            var raw = Seconds(Start).Concat(new byte[] { 0, 2, 0x41, 0x42, 2, 0, 10, 1, 0 })
                .Concat(Seconds(Start.AddSeconds(1))).Concat(new byte[] { 0, 0, 0 }).ToArray();

            Assert.True(raw.TryDecodeData(2, ids, out var records, out var exception), exception?.Message);

            Assert.Equal(Start, records[0][ids[0]]);
            Assert.Equal("41-42", records[0][ids[1]]);
            Assert.Equal(new List<object> { 10, 256 }, records[0][ids[2]]);
            // A zero length decodes to null, but a zero count still gives an empty list.
            Assert.Null(records[1][ids[1]]);
            Assert.Empty((List<object>)records[1][ids[2]]);
        }

        [Fact]
        public void TruncatedDataFailsWithTheException()
        {
            Assert.False(Seconds(Start).Take(3).ToArray().TryDecodeData(1, new[] { "1.3.6.1.4.1.1206.4.2.6.3.6" }, out _, out var exception));
            Assert.NotNull(exception);
            // Dropping four bytes leaves the sequence lengths pointing past the end.
            Assert.False(BerFile((2, 1, new byte[] { 1 }))[..^4].TryDecodeBerFile(out _, out exception));
            Assert.NotNull(exception);
        }
    }
}
