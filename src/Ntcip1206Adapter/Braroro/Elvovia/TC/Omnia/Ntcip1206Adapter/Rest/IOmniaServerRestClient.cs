/*
 * Declares the asynchronous calls to the server: one reads the status of an asset identified by
 * its GUID string and asset type, and the other posts a list of alarms for such an asset.
 */
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Rest.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Rest
{
    public interface IOmniaServerRestClient
    {
        Task<Status> GetStatusAsync(string assetGuid, AssetType assetType);
        Task PostAlarmAsync(List<Alarm> alarms, string assetGuid, AssetType assetType);
    }
}
