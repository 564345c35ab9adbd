/*
 * Builds each URL at call time from the configured endpoint, the asset type name and the escaped
 * guid. It deserializes the status JSON into Status and posts alarms as UTF-8 JSON. Failed
 * requests and non-success answers reach the caller as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Config;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Rest.Model;
using Newtonsoft.Json;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Rest
{
    /// <summary>
    /// JSON over HTTP at OmniaRestEndpoint: GET assets/{type}/{guid}/status and
    /// POST assets/{type}/{guid}/alarms with an AlarmCollection.
    /// </summary>
    public class OmniaServerRestClient : IOmniaServerRestClient
    {
        /// <summary>
        /// Static, so all instances share one connection pool; the 30 second timeout applies to
        /// every request and surfaces as a cancellation exception.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly IOmniaServerRestClientConfig config;

        public OmniaServerRestClient(IOmniaServerRestClientConfig config)
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
        }

        public async Task<Status> GetStatusAsync(string assetGuid, AssetType assetType)
        {
            // GetStringAsync throws HttpRequestException on a non-success status, so an error body
            // is never deserialized.
            var json = await HttpClient.GetStringAsync(Url(assetGuid, assetType, "status"));
            return JsonConvert.DeserializeObject<Status>(json);
        }

        public async Task PostAlarmAsync(List<Alarm> alarms, string assetGuid, AssetType assetType)
        {
            var body = JsonConvert.SerializeObject(new AlarmCollection { Alarms = alarms });
            var response = await HttpClient.PostAsync(Url(assetGuid, assetType, "alarms"), new StringContent(body, Encoding.UTF8, "application/json"));
            // A non-2xx answer throws HttpRequestException; nothing here retries the post.
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Trimming the endpoint's trailing slash keeps a single separator before "assets". The
        /// asset type goes in by enum name, for example TrafficDetectionUnit, and the guid is
        /// percent-escaped.
        /// </summary>
        private string Url(string assetGuid, AssetType assetType, string resource)
            => $"{config.OmniaRestEndpoint.TrimEnd('/')}/assets/{assetType}/{Uri.EscapeDataString(assetGuid)}/{resource}";
    }
}
