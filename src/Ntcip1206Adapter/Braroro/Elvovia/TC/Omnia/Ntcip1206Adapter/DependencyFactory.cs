/*
 * Wires up the NTCIP 1206 adapter's dependency container. Configuration interfaces are bound to
 * their config classes, and the alarm, diagnostic, measurement read, measurement process and asset
 * alignment tasks are registered as services. The REST client, SNMP client and detectors cache are
 * bound as types, and SQLite repositories are declared for measurements and both kinds of alarm.
 * All of this setup sits in one OnInitialize override, and Program reaches the factory through the
 * inherited DependencyFactory.Instance.
 */
using Braroro.Elvovia.Libs.DataPersistence.SQLite;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Config;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.DataModel;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Rest;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Tasks;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.WorkerCache;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter
{
    public class DependencyFactory : DependencyFactoryBase<DependencyFactory>
    {
        protected override void OnInitialize()
        {
            // In every RegisterConfig and RegisterType call below, the interface comes first and
            // the implementation second, so swapping an implementation means changing only the
            // second type argument.
            this.RegisterConfig<IAlarmTaskConfig, AlarmTaskConfig>();
            this.RegisterConfig<IAssetAlignmentTaskConfig, AssetAlignmentTaskConfig>();
            this.RegisterConfig<IDiagnosticTaskConfig, DiagnosticTaskConfig>();
            this.RegisterConfig<IMeasurementProcessTaskConfig, MeasurementProcessTaskConfig>();
            this.RegisterConfig<IMeasurementReadTaskConfig, MeasurementReadTaskConfig>();
            this.RegisterConfig<IOmniaServerRestClientConfig, OmniaServerRestClientConfig>();
            this.RegisterConfig<IDetectorsCacheConfig, DetectorsCacheConfig>();
            // Unlike the configs and clients, the tasks are registered by concrete type alone,
            // with no interface bound to them.
            this.RegisterService<AlarmTask>();
            this.RegisterService<DiagnosticTask>();
            this.RegisterService<MeasurementProcessTask>();
            this.RegisterService<MeasurementReadTask>();
            this.RegisterService<AssetAlignmentTask>();
            this.RegisterType<IOmniaServerRestClient, OmniaServerRestClient>();
            // Code that needs a per-device configuration does not resolve this binding directly;
            // it goes through ResolveSnmpClientNtcip in DependencyFactoryExtensions, which
            // supplies that configuration.
            this.RegisterType<ISnmpClientNtcip1206, SnmpClientNtcip1206>();
            this.RegisterType<IDetectorsCache, DetectorsCache>();
            this.UseDataPersistenceSQLite(context =>
                                          {
                                              // Measurements are keyed by Id alone, and every
                                              // other stored column is named explicitly in
                                              // AddProperties.
                                              context.RegisterRepository<MeasurementDto>()
                                                     .AddKeys(e => e.Id)
                                                     .AddProperties(e => e.Created,
                                                                    e => e.ArrayNum,
                                                                    e => e.Class,
                                                                    e => e.TotalGrossWeight,
                                                                    e => e.Speed,
                                                                    e => e.EndTime,
                                                                    e => e.SequenceGroupGUID,
                                                                    e => e.DetectionUnitGUID,
                                                                    e => e.VehicleId,
                                                                    e => e.VehicleStatusFlag,
                                                                    e => e.AxleWeightViolationCode,
                                                                    e => e.StartTime,
                                                                    e => e.Class1Count,
                                                                    e => e.Class2Count,
                                                                    e => e.Class3Count,
                                                                    e => e.Class4Count,
                                                                    e => e.Class5Count,
                                                                    e => e.Class6Count,
                                                                    e => e.TotalVehiclesCount,
                                                                    e => e.StudyType,
                                                                    e => e.ClassificationEnabled,
                                                                    e => e.ControllerTime,
                                                                    e => e.IsProcess);
                                              // The key combines DetectionUnit and AlarmType, so
                                              // two alarms with the same unit and the same type
                                              // map to one key, and only Timestamp is stored
                                              // beside it.
                                              context.RegisterRepository<AlarmDto>()
                                                     .AddKeys(e => new {e.DetectionUnit, e.AlarmType})
                                                     .AddProperties(e => e.Timestamp);
                                              // VehicleId is added to the key, so operational
                                              // alarms with the same unit and type still stay
                                              // distinct for each vehicle, which AlarmDto does not
                                              // allow.
                                              context.RegisterRepository<OperationalAlarmDto>()
                                                     .AddKeys(e => new {e.DetectionUnit, e.AlarmType, e.VehicleId})
                                                     .AddProperties(e => e.Timestamp);
                                          });
        }
    }
}
