// Stand-in for the maker's data models, publish/subscribe payloads and status map (asset registry).
// The status map reads its assets from the JSON file set by StatusMap:AssetFile at every call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Braroro.Elvovia.TC.Libs.DataModels;
using Newtonsoft.Json;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public enum AssetType
    {
        TrafficDetectionUnit,
        TrafficDetector,
        Detector,
        DensiSense
    }

    public enum AssetCategoryType
    {
        DetectorCamera
    }

    public class AssetParameter
    {
        public AssetParameter()
        {
        }

        public AssetParameter(string key, object value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }
        public object Value { get; set; }
    }

    public class Asset
    {
        public int Id { get; set; }
        public string Uid { get; set; }
        public string ExternalId { get; set; }
        public string SystemUid { get; set; }
        public AssetType Type { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public int DeviceTypeId { get; set; }
        public DateTime LastUpdate { get; set; }
        public AssetCategoryType Category { get; set; }
        public List<AssetParameter> Parameters { get; set; } = new List<AssetParameter>();
        public List<string> MeasurementClassifications { get; set; } = new List<string>();
        /// <summary>Role to asset uid.</summary>
        public Dictionary<string, string> AssociatedAssets { get; set; } = new Dictionary<string, string>();

        public void AddAssociatedAsset(string role, string uid) => AssociatedAssets[role] = uid;

        /// <summary>The value of the first parameter with this key converted to TValue, or default when absent.</summary>
        public TValue GetParameterValue<TParameter, TValue>(string key) where TParameter : AssetParameter
        {
            var value = Parameters.FirstOrDefault(p => p.Key == key)?.Value;
            return value == null ? default : (TValue)Convert.ChangeType(value, typeof(TValue));
        }
    }

    public enum MeasurementType
    {
        Raw
    }

    public enum SampleType
    {
        VehicleCount,
        Speed,
        Weight50ElementAvg,
        VehicleTag
    }

    public enum DataSourceType
    {
        Ntcip
    }

    public class DataSource
    {
        public DataSource(DataSourceType type, string owner)
        {
            Type = type;
            Owner = owner;
        }

        public DataSourceType Type { get; }
        public string Owner { get; }
    }

    public class SampleTypeInfo
    {
        public SampleTypeInfo(SampleType type) => Type = type;

        public SampleType Type { get; }
    }

    public class Sample
    {
        public DataSource Origin { get; set; }
        public DateTime SampleTime { get; set; }
        public object Value { get; set; }
        public int Period { get; set; }
        public SampleTypeInfo Type { get; set; }
        public int Accuracy { get; set; }
    }

    public class MeasurementClassificationData
    {
        public string UId { get; set; }
        public List<Sample> Samples { get; set; }
    }

    public class Measurement
    {
        public string AssociatedAsset { get; set; }
        public DateTime MeasurementTime { get; set; }
        public MeasurementType Type { get; set; }
        public List<Sample> Samples { get; set; }
        public List<MeasurementClassificationData> Classifications { get; set; }
    }

    public class MeasurementCollection
    {
        public MeasurementCollection(List<Measurement> items) => Items = items;

        public List<Measurement> Items { get; }
    }

    public enum WellKnownDetectionUnitStatusType
    {
        Normal = 1,
        Down = 2
    }

    public enum WellKnownTrafficDetectorStatusType
    {
        Normal = 1,
        Down = 2
    }

    public class DiagnosticStatus
    {
        public string AssociatedAsset { get; set; }
        public DateTime StatusTime { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public int Status { get; set; }
    }

    public class DiagnosticStatusCollection
    {
        public DiagnosticStatusCollection(params DiagnosticStatus[] items) => Items = items.ToList();

        public List<DiagnosticStatus> Items { get; }
    }
}

namespace Braroro.Elvovia.TC.Libs.PubSub
{
    public enum RequestType
    {
        New,
        Delete
    }

    public class AssetCollection
    {
        public AssetCollection(Asset[] items) => Items = items;

        public Asset[] Items { get; }
    }

    public class Request
    {
        public Request(RequestType type, AssetCollection assets)
        {
            Type = type;
            Assets = assets;
        }

        public RequestType Type { get; }
        public AssetCollection Assets { get; }
    }
}

namespace Braroro.Elvovia.TC.Libs.StatusMap
{
    public interface IAssetService
    {
        IEnumerable<Asset> GetAll(AssetType type);
    }

    public interface IStatusMap
    {
        IAssetService Asset { get; }
    }

    public sealed class JsonStatusMap : IStatusMap, IAssetService
    {
        private readonly string file;

        public JsonStatusMap(string file) => this.file = file ?? throw new ArgumentNullException(nameof(file));

        public IAssetService Asset => this;

        public IEnumerable<Asset> GetAll(AssetType type)
            => JsonConvert.DeserializeObject<List<Asset>>(File.ReadAllText(file)).Where(a => a.Type == type).ToList();
    }
}
