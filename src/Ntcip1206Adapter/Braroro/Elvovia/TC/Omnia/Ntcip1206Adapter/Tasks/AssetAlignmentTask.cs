/*
 * Keeps the detector assets stored for each detection unit in line with the detector indexes that
 * the unit reports over SNMP. When enabled, ExecuteAsync names the broker and starts the base
 * class timer. Each tick reloads the detectors cache, takes its unit mappings and aligns every
 * unit in parallel. For each unit, stored detectors whose index the device no longer reports go to
 * the archive queue as a Delete request, and reported indexes with no stored detector then go as
 * New assets. One broker instance is shared by all the parallel alignments.
 */
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.Libs.Net.Ftp;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.Abstractions.SnmpClient;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.PubSub;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Config;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Logic;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.WorkerCache;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AssetType = Braroro.Elvovia.TC.Libs.DataModels.AssetType;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Tasks
{
    public class AssetAlignmentTask : HostedServiceBase
    {
        private readonly IMessageBroker messageBroker;
        private readonly IDependencyResolver dependencyResolver;
        private readonly IAssetAlignmentTaskConfig config;
        private readonly IDetectorsCache detectorsCache;

        public AssetAlignmentTask(IMessageBroker messageBroker,
            IDependencyResolver dependencyResolver,
            IDetectorsCache detectorsCache,
            IAssetAlignmentTaskConfig config)
        {
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.dependencyResolver = dependencyResolver ?? throw new ArgumentNullException(nameof(dependencyResolver));
            this.detectorsCache = detectorsCache ?? throw new ArgumentNullException(nameof(detectorsCache));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// When disabled, the broker is disposed at once and no timer is started, so OnTimerElapsed
        /// never runs; otherwise the broker is named before the timer can fire its first tick.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            if (!config.Enabled)
            {
                messageBroker.Dispose();
                return Task.CompletedTask;
            }

            messageBroker.Name = this.GetType().Name;

            StartTimer(config.Timer);

            return Task.CompletedTask;
        }

        protected override void OnTimerElapsed(object state)
        {
            // The cache is reloaded before the mappings are read, so each tick works from freshly
            // loaded detection units rather than the previous tick's data.
            detectorsCache.LoadDetectionUnits();

            var mappings = detectorsCache.GetNtcip1206DetectionUnitsMapping();

            Logger.Info($"Retrieved {mappings.Length} detection units from cache.");

            if (!mappings.Any())
                return;

            // Units are aligned concurrently. Each AlignAsset call catches its own exceptions, so
            // one failing unit leaves the others running, but the shared broker's Send may be
            // called from several threads at once.
            Parallel.ForEach(mappings, mapping =>
            {
                AlignAsset(mapping.detectionUnit, mapping.clientConfiguration, mapping.detectors);
            });
        }

        private void AlignAsset(Asset detectionUnit, ISnmpClientConfiguration clientConfiguration, Asset[] detectors)
        {
            var detectionUnitPrefix = $"DU {detectionUnit.Uid} |";
            try
            {
                // A client is resolved from each unit's own configuration on every alignment; if
                // the index read fails the unit is skipped with a warning and nothing is sent for
                // it.
                if (!dependencyResolver.ResolveSnmpClientNtcip(clientConfiguration).TryGetIndexes(out var detectorIndexes, out Exception error))
                {
                    Logger.Warn($"{detectionUnitPrefix}Unable to get num Arrays. {error.Message}");
                    return;
                }

                // First and Last need a non-empty index array; an empty one throws here, lands in
                // the catch, and no requests are sent for the unit.
                Logger.Info($"{detectionUnitPrefix}Detector indexes: {detectorIndexes.First()} to {detectorIndexes.Last()}");

                // Deletes are sent before additions, and both are worked out from the same index
                // array. Example: the device reports 1, 2, 3 and 4, and the stored detectors are
                // "U-2" and "U-5" on a unit whose ExternalId is "U". The result is a Delete for
                // "U-5" and New assets "U-1", "U-3" and "U-4".
                var toRemove = RemoveAssets(detectionUnit, detectors, detectorIndexes);
                if (toRemove.Any())
                {
                    Logger.Info($"{detectionUnitPrefix}Notifying {toRemove.Length} assets to be removed to Omnia via broker.");
                    messageBroker.Send(config.QueueArchive, new Request(RequestType.Delete, new AssetCollection(toRemove)));
                }

                var toAdd = AddAssets(detectionUnit, detectors, detectorIndexes);
                if (toAdd.Any())
                {
                    Logger.Info($"{detectionUnitPrefix}Notifying {toAdd.Length} new assets to Omnia via broker.");
                    messageBroker.Send(config.QueueArchive, new Request(RequestType.New, new AssetCollection(toAdd)));
                }
            }
            catch (Exception ex)
            {
                Logger.Warn($"{detectionUnitPrefix}Align asset error: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// A stored detector is matched only on the number after its last dash, not on its unit
        /// prefix, so every detector passed in for this unit is tested against the device's
        /// indexes.
        /// </summary>
        private Asset[] RemoveAssets(Asset detectionUnit, Asset[] detectors, int[] detectorIndexes)
        {
            var assetsToRemove = new System.Collections.Generic.List<Asset>();
            foreach (var asset in detectors)
            {
                // ExternalId is expected as "<unit>-<index>"; the index is the part after the last
                // "-", as the unit's own id may hold dashes. A value with no "-" or a non-numeric
                // index throws on Parse, which aborts the whole unit's alignment through the catch
                // below, so no deletes or additions are sent for it.
                var index = int.Parse(asset.ExternalId.Split("-").Last());
                if (!detectorIndexes.Contains(index))
                {
                    assetsToRemove.Add(asset);

                    Logger.Debug($"DU {detectionUnit.Uid} | Remove asset {asset.Uid} ExternalId={asset.ExternalId} | " +
                        $"Index {index} it's not a value between {detectorIndexes.First()} and {detectorIndexes.Last()}");
                }
            }

            return assetsToRemove.ToArray();
        }

        private Asset[] AddAssets(Asset detectionUnit, Asset[] detectors, int[] detectorIndexes)
        {
            var assetsToAdd = new System.Collections.Generic.List<Asset>();

            // Here a stored detector counts as present only if its full ExternalId equals "<unit
            // ExternalId>-<index>". A stored id with another prefix but a matching index is
            // therefore not seen as covering that index.
            var detectorIds = detectors.Select(a => a.ExternalId).ToHashSet();

            foreach (var i in
                detectorIndexes.Where(n => !detectorIds.Contains($"{detectionUnit.ExternalId}-{n}")))
            {
                // Each new detector gets a fresh Uid, an Id of 0, the unit's SystemUid, the
                // configured detector device type and a visible flag. Its description and code
                // name its array number.
                var asset = new Asset
                {
                    Uid = UidGenerator.New,
                    Description = $"Array Number {i}",
                    ExternalId = $"{detectionUnit.ExternalId}-{i}",
                    SystemUid = detectionUnit.SystemUid,
                    Type = AssetType.Detector,
                    DeviceTypeId = config.DetectorTypeId,
                    LastUpdate = Clock.Now,
                    Code = $"Array Number {i}",
                    Category = AssetCategoryType.DetectorCamera,
                    Parameters = new System.Collections.Generic.List<AssetParameter>
                    {
                        new AssetParameter("Visible", true)
                    },
                    Id = 0
                };

                // Links the detector to its parent unit by the unit's Uid.
                asset.AddAssociatedAsset("DetectionUnit", detectionUnit.Uid);

                assetsToAdd.Add(asset);

                Logger.Debug($"DU {detectionUnit.Uid} |Add asset {asset.Uid} ExternalId={asset.ExternalId}");
            }

            return assetsToAdd.ToArray();
        }

        /// <summary>
        /// Base disposal runs first. The broker is released only on explicit disposal; on the
        /// disabled path it was already disposed in ExecuteAsync and is disposed again here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                messageBroker?.Dispose();
            }
        }
    }
}
