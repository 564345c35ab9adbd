/*
 * Integration tests that drive a real adapter host against a Device fixture; each test class gets
 * one Device. Each test builds its own Adapter and seeds state: a BER file on the FTP server,
 * repository rows, alarms, alarms held by the server, or the status map. It then fires one tick of
 * a task with Tick<T> and checks three places: repository rows, the JSON messages in broker
 * queues, and the central server's status. Tests run one at a time because of the assembly
 * attribute in Device.cs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.DataModel;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Tasks;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.WorkerCache;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static Ntcip1206.Tests.LibraryDecodingTests;

namespace Ntcip1206.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the constructor rewrites the same BER file
    /// before every test while the fixture's FTP folder stays shared.
    /// </summary>
    public class MeasurementJobTests : IClassFixture<Device>
    {
        private readonly Device device;

        public MeasurementJobTests(Device device)
        {
            this.device = device;
            // The newest file name the unit's NTCIP1206_FilePath gives: the last whole hour, local time.
            var now = DateTime.Now;
            // Truncates now to the hour, then steps back one hour. At 14:37 local time, for
            // example, the name ends in 1300.
            var name = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0).AddHours(-1).ToString("yyyyMMddHHmm");
            // Three vehicles: class 0 at 2500 on array 0, class 1 at 2000 on array 1, and class 1
            // at 1800 on array 0. Their plates AB, CD and EF later come back as the ids "41-42",
            // "43-44" and "45-46", the hex of each plate's bytes.
            var pvr = Vehicle(0, 2500, 0, "AB") .Concat(Vehicle(1, 2000, 1, "CD")).Concat(Vehicle(1, 1800, 0, "EF")).ToArray();
            // BerFile comes from LibraryDecodingTests through the static using.
            File.WriteAllBytes(Path.Combine(device.FtpRoot, $"data_{name}.ber"),
                BerFile((1, 1, new byte[] { 1, 10, 20, 30 }), (2, 1, new byte[] { 1, 5, 6, 7, 1, 2, 3 }), (3, 3, pvr)));
        }

        /// <summary>A per-vehicle record of the device's study 3: time, class, speed, array, weight, flag, code, plate.</summary>
        private static byte[] Vehicle(byte vehicleClass, short speed, byte array, string plate)
            => Seconds(DateTime.UtcNow.AddHours(-1)).Append(vehicleClass).Concat(new[] { (byte)(speed >> 8), (byte)speed, array })
                .Concat(new byte[12]).Concat(new byte[] { 0, (byte)plate.Length }).Concat(plate.Select(c => (byte)c)).ToArray();

        /// <summary>
        /// Two detectors, DU1-1 and DU1-2, both under the default unit with Id 100.
        /// </summary>
        private Adapter NewAdapter() => new Adapter(device, new[] { Adapter.Detector("DU1-1"), Adapter.Detector("DU1-2") });

        [Fact]
        public void ReadStoresTheRowsOfBothStudies()
        {
            using var adapter = NewAdapter();

            adapter.Tick<MeasurementReadTask>();

            var rows = adapter.Repository<MeasurementDto>().GetAll();
            Assert.Equal(6, rows.Count(r => r.StudyType == StudyType.Binned));
            Assert.Equal(new[] { "41-42", "43-44", "45-46" }, rows.Where(r => r.StudyType == StudyType.Pvr).Select(r => r.VehicleId));
            // Every stored row must carry the default unit's uid, the only unit in the status map.
            Assert.All(rows, r => Assert.Equal(Guid.Parse(Adapter.Unit), r.DetectionUnitGUID));
        }

        [Fact]
        public void BinnedCountsReachTheirDetectorAndClass()
        {
            using var adapter = NewAdapter();

            adapter.Tick<MeasurementReadTask>();
            // The process task reads the rows the read task stored, so the order of these two
            // ticks matters.
            adapter.Tick<MeasurementProcessTask>();

            var binned = adapter.Messages("measurements").First().SelectToken("Items");
            // For one detector, takes the items that have classifications and returns the first
            // sample value of each classification, in message order.
            int[] Classes(string detector) => binned.Where(m => (string)m["AssociatedAsset"] == detector && m["Classifications"].HasValues)
                .SelectMany(m => m["Classifications"]).Select(c => (int)c["Samples"][0]["Value"]).ToArray();
            Assert.Equal(new[] { 5, 1 }, Classes("uid-DU1-1"));
            Assert.Equal(new[] { 6, 2 }, Classes("uid-DU1-2"));
            Assert.Equal(10, (int)binned.First(m => (string)m["AssociatedAsset"] == "uid-DU1-1")["Samples"][0]["Value"]);
        }
    }

    public class ProcessJobTests : IClassFixture<Device>
    {
        private readonly Device device;

        public ProcessJobTests(Device device) => this.device = device;

        /// <summary>
        /// By default this is a PVR row for the default unit that ended an hour ago, has a
        /// controller time two hours ago and was created now. endHours and createdDays move the end
        /// time and the creation time.
        /// </summary>
        private static MeasurementDto Row(string plate, int vehicleClass, int speed, int weight, int flag = 0, double endHours = -1, double createdDays = 0) => new MeasurementDto
        {
            DetectionUnitGUID = Guid.Parse(Adapter.Unit), StudyType = StudyType.Pvr, ArrayNum = 0, VehicleId = plate, Class = vehicleClass, Speed = speed,
            TotalGrossWeight = weight, VehicleStatusFlag = flag, EndTime = DateTime.UtcNow.AddHours(endHours), ControllerTime = DateTime.UtcNow.AddHours(-2),
            Created = DateTime.UtcNow.AddDays(createdDays)
        };

        private static JToken Samples(JToken measurement) => measurement["Samples"];

        [Fact]
        public void ProcessPublishesPerDetectorStoresViolationsAndCleansOldRows()
        {
            using var adapter = new Adapter(device, new[] { Adapter.Detector("DU1-1") });
            var rows = adapter.Repository<MeasurementDto>();
            // P1's flag has bit 9 set (512). OLD, class 1, is dated two days back.
            rows.AddRange(new[] { Row("P1", 0, 1000, 100, flag: 1 << 9), Row("P2", 0, 2000, 300), Row("OLD", 1, 500, 50, createdDays: -2) });

            adapter.Tick<MeasurementProcessTask>();

            var items = adapter.Messages("measurements").Single()["Items"];
            // The expected values come from the rows above: 2.0 matches the two class-0 rows P1
            // and P2, and in the light classification 200.0 is the mean of their weights, 100 and
            // 300.
            Assert.Equal(new[] { 2.0, 54.0 }, Samples(items[0]).Select(s => (double)s["Value"]));
            var light = items[1]["Classifications"][0];
            Assert.Equal(new[] { 2.0, 54.0, 200.0 }, Samples(light).Select(s => (double)s["Value"]));
            // After the tick, every row left is marked processed and OLD is gone. P1's flag bit
            // becomes the single stored NotWimLane alarm.
            Assert.All(rows.GetAll(), r => Assert.True(r.IsProcess));
            Assert.DoesNotContain(rows.GetAll(), r => r.VehicleId == "OLD");
            var alarm = Assert.Single(adapter.Repository<OperationalAlarmDto>().GetAll());
            Assert.Equal(("P1", OperationalAlarmType.NotWimLane), (alarm.VehicleId, alarm.AlarmType));
        }

        [Fact]
        public void NotAggregatedModeSendsOneVehicleTagPerVehicleToBothTopicsAndLeavesNewerRows()
        {
            // Passing null for units keeps the default unit; the setting switches the process task
            // to the per-vehicle mode.
            using var adapter = new Adapter(device, new[] { Adapter.Detector("DU1-1") }, null, "--TaskMeasurementProcess:NotAggregatedData=true");
            var rows = adapter.Repository<MeasurementDto>();
            var sent = new[] { Row("P1", 0, 1000, 100), Row("P2", 1, 2000, 300) };
            // LATER ends an hour in the future, so the test expects it to stay unprocessed.
            rows.AddRange(sent.Append(Row("LATER", 0, 1000, 100, endHours: 1)));

            adapter.Tick<MeasurementProcessTask>();

            foreach (var topic in new[] { "measurements", "vehicle-tags" })
            {
                var items = adapter.Messages(topic).Single()["Items"];
                Assert.Equal(new[] { "P1", "P2" }, items.Select(m => (string)Samples(m).Single()["Value"]));
                Assert.All(items, m => Assert.Equal((int)SampleType.VehicleTag, (int)Samples(m)[0]["Type"]["Type"]));
                // Each sample's time must equal the sent row's ControllerTime, not its EndTime.
                Assert.Equal(sent.Select(r => r.ControllerTime), items.Select(m => (DateTime)Samples(m)[0]["SampleTime"]));
            }
            Assert.Equal(new[] { "LATER" }, rows.GetAll(r => !r.IsProcess).Select(r => r.VehicleId));
        }
    }

    public class DiagnosticJobTests : IClassFixture<Device>
    {
        private readonly Device device;

        public DiagnosticJobTests(Device device) => this.device = device;

        /// <summary>
        /// Reads the Status values from the newest message on the diagnostic-statuses queue.
        /// </summary>
        private static int[] Statuses(Adapter adapter) => adapter.Messages("diagnostic-statuses").Last()["Items"].Select(i => (int)i["Status"]).ToArray();

        [Fact]
        public void DiagnosticSendsUnitAndDetectorStatusesAndStoresUnitAlarms()
        {
            using var adapter = new Adapter(device, new[] { Adapter.Detector("DU1-1"), Adapter.Detector("DU1-2") });

            adapter.Tick<DiagnosticTask>();

            // Three entries are expected: one for the unit and one for each of its two detectors.
            Assert.Equal(new[] { 1, 1, 2 }, Statuses(adapter));
            Assert.Equal(new[] { AlarmType.DisabledIO }, adapter.Repository<AlarmDto>().GetAll().Select(a => a.AlarmType));
        }

        [Fact]
        public void DetectorAlarmsAreNotConfiguredWithoutLogicalRowsAndDisabledOverFaultyUnderADashedUnitId()
        {
            // The unit's ExternalId is "DU-1", which contains a dash itself; the detectors append
            // -3, -4 and -5 to it.
            using var adapter = new Adapter(device, new[] { Adapter.Detector("DU-1-3"), Adapter.Detector("DU-1-4"), Adapter.Detector("DU-1-5") },
                                            new[] { Adapter.UnitAsset(device, 100, "DU-1", Adapter.Unit) });

            adapter.Tick<DiagnosticTask>();

            Assert.Equal(new[] { 1, 2, 2, 2 }, Statuses(adapter));
            // Sorting by enum value makes the check independent of the order the rows were stored.
            Assert.Equal(new[] { AlarmType.DisabledIO, AlarmType.FaultIO, AlarmType.NotConfigured }, adapter.Repository<AlarmDto>().GetAll().Select(a => a.AlarmType).OrderBy(a => a));
        }

        [Fact]
        public void SetAlarmsKeepsEachIoAlarmOpenWhileADetectorHasItAndClosesBothWhenClean()
        {
            using var adapter = new Adapter(device, Array.Empty<object>());
            var alarms = adapter.Repository<AlarmDto>();
            // DisabledIO starts open.
            alarms.SetAlarm("u", AlarmType.DisabledIO);

            // A set of None and FaultIO leaves only FaultIO, so DisabledIO, now absent, is closed.
            alarms.SetAlarms("u", new[] { AlarmType.None, AlarmType.FaultIO });
            Assert.Equal(new[] { AlarmType.FaultIO }, alarms.GetAll().Select(a => a.AlarmType));

            alarms.SetAlarms("u", new[] { AlarmType.FaultIO, AlarmType.DisabledIO });
            Assert.Equal(new[] { AlarmType.DisabledIO, AlarmType.FaultIO }, alarms.GetAll().Select(a => a.AlarmType).OrderBy(a => a));

            // A set of None alone closes every alarm of the asset.
            alarms.SetAlarms("u", new[] { AlarmType.None });
            Assert.Empty(alarms.GetAll());
        }
    }

    public class ReachabilityTests : IClassFixture<Device>
    {
        private readonly Device device;

        public ReachabilityTests(Device device) => this.device = device;

        [Fact]
        public void NotReachableClosesWhileTheDeviceAnswersAndOpensWithDownWhenItStops()
        {
            using var adapter = new Adapter(device, new[] { Adapter.Detector("DU1-1") });
            var alarms = adapter.Repository<AlarmDto>();
            // Seeds an open NotReachable alarm. The first tick, with the agent answering, must
            // clear it.
            alarms.SetAlarm(Adapter.Unit, AlarmType.NotReachable);

            adapter.Tick<DiagnosticTask>();
            Assert.Null(alarms.GetAlarmTime(Adapter.Unit, AlarmType.NotReachable));

            // The agent is killed but the FTP server keeps running. This class holds only this
            // test, so no later test needs the agent.
            device.StopSnmp();
            adapter.Tick<DiagnosticTask>();
            Assert.NotNull(alarms.GetAlarmTime(Adapter.Unit, AlarmType.NotReachable));
            // Both the unit and its single detector are expected to report status 2 once the agent
            // is gone.
            Assert.Equal(new[] { 2, 2 }, adapter.Messages("diagnostic-statuses").Last()["Items"].Select(i => (int)i["Status"]));
        }
    }

    public class AlarmJobTests : IClassFixture<Device>
    {
        private readonly Device device;

        public AlarmJobTests(Device device) => this.device = device;

        /// <summary>
        /// Collects every alarm parameter value the server holds for the unit, which for violations
        /// is the plate.
        /// </summary>
        private static string[] Plates(JObject status) => status["Alarms"].SelectMany(a => a["AlarmParameters"]).Select(p => (string)p["Value"]).ToArray();

        private static OperationalAlarmDto Violation(string plate)
            => new OperationalAlarmDto { DetectionUnit = Adapter.Unit, AlarmType = OperationalAlarmType.NotWimLane, VehicleId = plate, Timestamp = DateTime.UtcNow };

        [Fact]
        public void AlarmPostsTheUnitAlarmsAndNewViolations()
        {
            using var adapter = new Adapter(device, new[] { Adapter.Detector("DU1-1") });
            adapter.Repository<AlarmDto>().SetAlarm(Adapter.Unit, AlarmType.DisabledIO);
            adapter.Repository<OperationalAlarmDto>().AddRange(new[] { Violation("P2") });

            adapter.Tick<AlarmTask>();

            var status = adapter.Status(Adapter.Unit);
            // Open alarms are those whose StartTime is not null.
            var open = status["Alarms"].Where(a => a["StartTime"].Type != JTokenType.Null).Select(a => (string)a["Code"]);
            Assert.Equal(new[] { "DisabledIO", "Violation detected" }, open);
            Assert.Equal(new[] { "P2" }, Plates(status));
            // Posted violations are expected to leave the repository.
            Assert.Empty(adapter.Repository<OperationalAlarmDto>().GetAll());
        }

        [Fact]
        public void AViolationWhosePlateTheServerHoldsUnacknowledgedIsNotPostedAgain()
        {
            using var adapter = new Adapter(device, new[] { Adapter.Detector("DU1-1") });
            // The server already holds an unacknowledged violation for P1. The expected sorted
            // plates P1, P2 show P1 appears only once after the tick.
            adapter.Post(Adapter.Unit, new[]
            {
                new { Code = "Violation detected", Description = OperationalAlarmType.NotWimLane.Description(), Acknowledged = false,
                      AlarmParameters = new[] { new { Parameter = "Vehicle plate", Value = "P1" } } }
            });
            adapter.Repository<OperationalAlarmDto>().AddRange(new[] { Violation("P1"), Violation("P2") });

            adapter.Tick<AlarmTask>();

            Assert.Equal(new[] { "P1", "P2" }, Plates(adapter.Status(Adapter.Unit)).OrderBy(p => p));
        }

        [Fact]
        public void OperationalAlarmsComeFromFlagBitsAndViolationCodeAndAreReadOnce()
        {
            using var adapter = new Adapter(device, Array.Empty<object>());
            var alarms = adapter.Repository<OperationalAlarmDto>();
            MeasurementDto Measure(string plate, int flag, int code) => new MeasurementDto
            {
                DetectionUnitGUID = Guid.Parse(Adapter.Unit), VehicleId = plate, VehicleStatusFlag = flag, AxleWeightViolationCode = code, EndTime = DateTime.UtcNow
            };

            // The numbers in these rows drive the expected alarms: 1 << 2 is 4, 1 << 9 is 512, and
            // 1 << 3 is 8. The test expects bit 2 to give OverHeight and bit 9 to give NotWimLane.
            // C's nonzero code 3 adds OverWeight, and D's bit 3 gives nothing.
            alarms.SetOperationalAlarms(new[] { Measure("A", 1 << 2, 0), Measure("B", 1 << 9, 0), Measure("C", (1 << 2) | (1 << 9), 3), Measure("D", 1 << 3, 0) });

            var read = alarms.GetOperationalAlarms(Adapter.Unit).Select(a => (a.VehicleId, a.AlarmType)).OrderBy(a => a).ToArray();
            Assert.Equal(new[] { ("A", OperationalAlarmType.OverHeight), ("B", OperationalAlarmType.NotWimLane), ("C", OperationalAlarmType.OverHeight),
                                 ("C", OperationalAlarmType.NotWimLane), ("C", OperationalAlarmType.OverWeight) }, read);
            // A second read returns nothing, so alarms are handed out once.
            Assert.Empty(alarms.GetOperationalAlarms(Adapter.Unit));
        }
    }

    public class AssetAlignmentJobTests : IClassFixture<Device>
    {
        private readonly Device device;

        public AssetAlignmentJobTests(Device device) => this.device = device;

        /// <summary>
        /// Compares Type as an int with RequestKind, whose members count from 0: New is 0 and
        /// Delete is 1.
        /// </summary>
        private static string[] Requested(Adapter adapter, RequestKind kind)
            => adapter.Messages("asset-requests").Where(r => (int)r["Type"] == (int)kind).SelectMany(r => r["Assets"]["Items"]).Select(a => (string)a["ExternalId"]).ToArray();

        private enum RequestKind { New, Delete }

        [Fact]
        public void AlignmentRequestsTheDetectorsTheDeviceHasAndTheStatusMapLacks()
        {
            using var adapter = new Adapter(device, new[] { Adapter.Detector("DU1-1"), Adapter.Detector("DU1-2") });

            adapter.Tick<AssetAlignmentTask>();

            // The expected new detectors are the ones the device reports that are missing from
            // DU1-1 and DU1-2.
            Assert.Equal(new[] { "DU1-3", "DU1-5", "DU1-11" }, Requested(adapter, RequestKind.New));
            Assert.Empty(Requested(adapter, RequestKind.Delete));
        }

        [Fact]
        public void AGapInTheArrayNumbersRemovesItsDetectorOfADashedUnitAndAMalformedExternalIdLeavesItsUnitAlone()
        {
            var units = new[] { Adapter.UnitAsset(device, 100, "DU-1", Adapter.Unit), Adapter.UnitAsset(device, 200, "DU2", "unit-200") };
            // DU2X has no -number suffix, and the test expects unit 200 to get no request at all.
            // DU-1-4 is expected to be deleted, and the missing numbers of unit DU-1 requested.
            using var adapter = new Adapter(device, new[] { Adapter.Detector("DU-1-1"), Adapter.Detector("DU-1-4"), Adapter.Detector("DU2X", 200) }, units);

            adapter.Tick<AssetAlignmentTask>();

            Assert.Equal(new[] { "DU-1-4" }, Requested(adapter, RequestKind.Delete));
            Assert.Equal(new[] { "DU-1-2", "DU-1-3", "DU-1-5", "DU-1-11" }, Requested(adapter, RequestKind.New));
        }

        [Fact]
        public void DetectorsCacheKeepsNtcip1206UnitsOfTheSystemWithTheirDetectors()
        {
            var units = new[]
            {
                Adapter.UnitAsset(device, 100, "DU1", Adapter.Unit), Adapter.UnitAsset(device, 200, "DU2", "other-protocol", protocol: "NTCIP_1204"),
                Adapter.UnitAsset(device, 300, "DU3", "other-system", system: "other")
            };
            // Only unit 100 should match: DU2 uses another protocol and DU3 another system. DU1-9
            // is linked to unit 100 but belongs to system "other", so it is expected to be left
            // out.
            using var adapter = new Adapter(device, new[] { Adapter.Detector("DU1-1"), Adapter.Detector("DU2-1", 200), Adapter.Detector("DU3-1", 300, "other"), Adapter.Detector("DU1-9", 100, "other") }, units);

            var mapping = Assert.Single(adapter.Service<IDetectorsCache>().GetNtcip1206DetectionUnitsMapping());

            Assert.Equal(Adapter.Unit, mapping.detectionUnit.Uid);
            Assert.Equal(new[] { "DU1-1" }, mapping.detectors.Select(d => d.ExternalId));
            // The client configuration must carry the fixture's SNMP port, taken from the unit's
            // SNMP parameter.
            Assert.Equal(device.Snmp.Port, mapping.clientConfiguration.Port);
        }

        [Fact]
        public void DetectorsCacheFindsUnitsAddedToTheStatusMapAfterAnEmptyFirstLoad()
        {
            var detectors = new[] { Adapter.Detector("DU1-1") };
            using var adapter = new Adapter(device, detectors, Array.Empty<object>());
            var cache = adapter.Service<IDetectorsCache>();
            Assert.Empty(cache.GetNtcip1206DetectionUnitsMapping());

            // The status map is rewritten without restarting the host, with the unit placed ahead
            // of the detector.
            File.WriteAllText(Path.Combine(adapter.Folder, "statusmap.json"), JsonConvert.SerializeObject(detectors.Prepend(Adapter.UnitAsset(device, 100, "DU1", Adapter.Unit))));

            Assert.Equal(Adapter.Unit, Assert.Single(cache.GetNtcip1206DetectionUnitsMapping()).detectionUnit.Uid);
        }
    }

    public class DataModelTests
    {
        [Fact]
        public void GrossWeightComesFromTheTotalElseAxlesElseWheelsAndAnEmptyPlateIsNull()
        {
            const string p = "1.3.6.1.4.1.1206.4.2.9.1.";
            var axles = new List<object> { 100, 200 };
            // A total of 900 is expected to win over the 100 and 200 list given beside it.
            Assert.Equal(900, new Dictionary<string, object> { [p + "25"] = 900, [p + "23"] = axles }.ToMeasure().TotalGrossWeight);
            // Both keys hold 100 and 200, and the expected 300 is one list's sum, not 600.
            Assert.Equal(300, new Dictionary<string, object> { [p + "23"] = axles, [p + "21"] = axles }.ToMeasure().TotalGrossWeight);
            // With only the two lists of the third kind, the expected 35 is 10 + 20 + 5 summed
            // across both.
            Assert.Equal(35, new Dictionary<string, object> { [p + "21"] = new List<object> { 10, 20 }, [p + "22"] = new List<object> { 5 } }.ToMeasure().TotalGrossWeight);
            // An empty plate string must give a null VehicleId, not "".
            Assert.Null(new Dictionary<string, object> { [p + "31"] = "" }.ToMeasure().VehicleId);
        }
    }
}
