/*
 * Decides from a detection unit's asset parameters whether it speaks the NTCIP 1206 protocol, and
 * which data files to fetch for it. The file paths come from a path template holding a
 * {date:format} token and an aggregation period in minutes. Two private readers turn missing
 * parameters into null or 0, and GetFilesToBeDownloaded then returns null. Otherwise it fills the
 * token with the start times of the three periods before the rounded current time, newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Logic
{
    public static class AssetExtensions
    {
        /// <summary>
        /// A parameter with a null value never matches; the value is compared as text, so a
        /// non-string value must print exactly as the protocol constant.
        /// </summary>
        public static bool IsNtcip1206DetectionUnit(this Asset asset)
            => asset.Parameters.Any(p => p.Key == ConstantsParameter.ProtocolKey && p.Value?.ToString() == ConstantsParameter.ParamProtocolValue);

        public static List<string> GetFilesToBeDownloaded(this Asset detectionUnit)
        {
            var filePaths = new List<string>();

            var filePath = GetFilePathParameter(detectionUnit);
            var aggregationPeriod = GetAggregationPeriodParameter(detectionUnit);
            // A period of 0 counts as missing, just as an absent one does; callers get null rather
            // than an empty list and must check for it.
            if (aggregationPeriod == default || filePath == null)
            {
                Logger.Info($"Needed params not found in detection unit guid {detectionUnit.Uid}");
                return null;
            }

            #region Find date format
            var dateMatch = Regex.Match(filePath, "{date:");
            var dateEndMatch = Regex.Match(filePath, "}");
            var fullDateString = filePath.Substring(dateMatch.Index, dateEndMatch.Index + 1 - dateMatch.Index);
            // The format is the text between "{date:" and the first "}":
            // "/in/{date:yyyyMMddHHmm}.ber" gives the token "{date:yyyyMMddHHmm}" and the format
            // "yyyyMMddHHmm".
            var filePathDateFormat = filePath.Substring(dateMatch.Index + ("{date:").Length, dateEndMatch.Index - (dateMatch.Index + ("{date:").Length));
            // The period is in minutes, since it is stepped with AddMinutes, and is scaled by 60
            // for RoundToPeriod. With 15 and a rounded time of 10:30, cycle starts at 10:15, so
            // the period holding the rounded time is never requested.
            var now = Clock.Now.ToLocalTime().RoundToPeriod(aggregationPeriod * 60);
            var cycle = now.AddMinutes(-aggregationPeriod);
            #endregion

            // Three paths, newest first; in the example, 10:15, 10:00 and 09:45 fill every
            // occurrence of the token.
            for (int i = 0; i < 3; i++)
            {
                filePaths.Add(filePath.Replace(fullDateString, cycle.ToString(filePathDateFormat)));
                cycle = cycle.AddMinutes(-aggregationPeriod);
            }

            return filePaths;
        }

        private static string GetFilePathParameter(Asset asset)
        {
            if (asset.GetParameterValue<AssetParameter, string>("NTCIP1206_FilePath") == default)
            {
                return null;
            }

            return asset.GetParameterValue<AssetParameter, string>("NTCIP1206_FilePath");
        }

        private static int GetAggregationPeriodParameter(Asset asset)
        {
            if (asset.GetParameterValue<AssetParameter, string>("NTCIP1206_AggregationPeriod") == default)
            {
                return default;
            }

            // int.Parse throws on text that is not a whole number, so a malformed period ends
            // GetFilesToBeDownloaded with an exception instead of null.
            return int.Parse(asset.GetParameterValue<AssetParameter, string>("NTCIP1206_AggregationPeriod"));
        }
    }
}
