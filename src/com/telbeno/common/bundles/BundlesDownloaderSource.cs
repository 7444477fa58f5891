/*
 * Keeps the state of an Addressables bundle download pipeline and rewrites bundle URLs.
 * BundlesDownloaderSource describes where bundles live. BundlesDownloaderResults holds one result
 * object per pipeline step plus a label-to-candidate map that records each bundle's size-check,
 * download and cache state. BundlesUtils holds static URL settings used to redirect bundle
 * requests and locations to one base URL. It also walks a list of labels asynchronously, one at a
 * time, to mark already cached bundle versions as used in Unity's cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;

namespace com.telbeno.common.bundles
{
    /// <summary>
    /// Serializable description of a bundle source whose identity is its formatted URL rather than
    /// its individual fields.
    /// </summary>
    [Serializable]
    public class BundlesDownloaderSource
    {
        [SerializeField]
        public string BaseURL;

        [SerializeField]
        public string Deploy;

        [SerializeField]
        public string Version;

        [SerializeField]
        public int RetryCount;

        /// <summary>
        /// Recomputed on every read with the current platform path; for example BaseURL "B", Deploy
        /// "D" and Version "V" on an iPhone give "B/D/iOS/V".
        /// </summary>
        public string FormattedBundleURL => ToString();

        /// <summary>
        /// RetryCount is not set here, so it stays 0 unless assigned or deserialized.
        /// </summary>
        public BundlesDownloaderSource(string url, string deploy, string version)
        {
            this.BaseURL = url;
            this.Deploy  = deploy;
            this.Version = version;
        }

        public override string ToString()
        {
            return BundlesUtils.FormatBundlesURL(BaseURL, Deploy, Version);
        }

        /// <summary>
        /// Two sources are equal when their formatted URLs match, even if their fields differ. This
        /// is an overload, not an override of object.Equals, so it applies only where the argument
        /// is typed as BundlesDownloaderSource, and source must not be null.
        /// </summary>
        public bool Equals(BundlesDownloaderSource source)
        {
            return (FormattedBundleURL == source.FormattedBundleURL);
        }
    }

    /// <summary>
    /// Aggregates the per-step results of one download run and the per-label candidates, while also
    /// carrying a status of its own through the base class.
    /// </summary>
    public class BundlesDownloaderResults : BundlesDownloaderResult
    {
        public bool AddressablesInitialized = false;
        public bool IsUsingCachedCatalog    = false;

        /// <summary>
        /// The step result properties have private setters and are assigned only at construction,
        /// so Reset clears their contents in place instead of replacing them.
        /// </summary>
        public BundlesInitializeResult InitializeResult { get; private set; } = new BundlesInitializeResult();
        public BundlesCheckForCatalogUpdatesResult CheckForCatalogUpdatesResult { get; private set; } = new BundlesCheckForCatalogUpdatesResult();
        public BundlesUpdateCatalogsResult UpdateCatalogsResult { get; private set; } = new BundlesUpdateCatalogsResult();
        public BundlesCleanBundleCacheResult CleanBundleCacheResult { get; private set; } = new BundlesCleanBundleCacheResult();
        public BundlesGetDownloadSizeAsyncResult GetDownloadSizeAsyncResult { get; private set; } = new BundlesGetDownloadSizeAsyncResult();
        public BundlesIncludedInBuildResult BundlesIncludedInBuildResult { get; private set; } = new BundlesIncludedInBuildResult();
        public BundlesDownloadDependenciesAsyncResult DownloadDependenciesAsyncResult { get; private set; } = new BundlesDownloadDependenciesAsyncResult();

        //
        //unique
        //
        private Dictionary<string, BundlesDownloaderCandidate> _bundlesToDownload = new Dictionary<string, BundlesDownloaderCandidate>();

        /// <summary>
        /// Results Utils
        /// </summary>

        BundlesDownloaderResult[] _allResults => new BundlesDownloaderResult[] {
            InitializeResult,
            CheckForCatalogUpdatesResult,
            UpdateCatalogsResult,
            CleanBundleCacheResult,
            GetDownloadSizeAsyncResult,
            BundlesIncludedInBuildResult,
            DownloadDependenciesAsyncResult
        };

        /// <summary>
        /// Setting each step to None makes its SetStatus call that step's Reset, which empties its
        /// lists. InitializeResult is not touched, so its status survives. The candidate map is not
        /// cleared. Because the base SetStatus calls this override, calling SetStatus(None) on this
        /// object also resets every step listed here.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            CheckForCatalogUpdatesResult.SetStatus(BundlesDownloaderStatus.None);
            UpdateCatalogsResult.SetStatus(BundlesDownloaderStatus.None);
            CleanBundleCacheResult.SetStatus(BundlesDownloaderStatus.None);
            GetDownloadSizeAsyncResult.SetStatus(BundlesDownloaderStatus.None);
            BundlesIncludedInBuildResult.SetStatus(BundlesDownloaderStatus.None);
            DownloadDependenciesAsyncResult.SetStatus(BundlesDownloaderStatus.None);
        }

        /// <summary>
        /// Drops every candidate whose status is not Cached, resets the survivors to status None
        /// with DownloadCandidate false, then adds the missing labels and flags every listed label.
        /// For example, with {a: Cached, b: SizeCheckFailed} and labels [b, c], b is dropped, a
        /// stays with None and false, and fresh b and c are flagged. Resetting a to None also
        /// clears its LocationIDs. Duplicate labels are harmless.
        /// </summary>
        public void SetBundlesToDownload(string[] labels)
        {
            ClearUncachedBundles();

            foreach (var bundle in _bundlesToDownload.Values)
            {
                bundle.DownloadCandidate = false;
                bundle.SetStatus(BundlesDownloaderCandidate.BundleStatus.None);
            }

            AddToDownloadList(labels);

            foreach (var bundleName in labels)
            {
                _bundlesToDownload[bundleName].DownloadCandidate = true;
            }
        }

        private void AddToDownloadList(string[] items)
        {
            foreach (var item in items)
            {
                AddToDownloadList(item);
            }
        }

        /// <summary>
        /// Existing candidates are kept with their current state; only unknown labels get a fresh
        /// candidate.
        /// </summary>
        private void AddToDownloadList(string item)
        {
            if (!_bundlesToDownload.ContainsKey(item))
            {
                _bundlesToDownload.Add(item, new BundlesDownloaderCandidate(item));
            }
        }

        /// <summary>
        /// GetUncachedBundles returns an array before anything is removed, so the dictionary is not
        /// modified while it is being enumerated.
        /// </summary>
        private void ClearUncachedBundles()
        {
            RemoveFromDownloadList(GetUncachedBundles());
        }

        private void RemoveFromDownloadList(string[] items)
        {
            foreach (var item in items)
            {
                RemoveFromDownloadList(item);
            }
        }

        /// <summary>
        /// Returns false when the label is absent; the array overload ignores that result.
        /// </summary>
        private bool RemoveFromDownloadList(string item)
        {
            return _bundlesToDownload.Remove(item);
        }
        // Getters
        public ReadOnlyDictionary<string, BundlesDownloaderCandidate> GetBundlesDownloadList()
        {
            // The wrapper is a live read-only view over the map, not a copy, and the candidates
            // inside it can still be changed through their public setters.
            return new ReadOnlyDictionary<string, BundlesDownloaderCandidate>(_bundlesToDownload);
        }
        
        /// <summary>
        /// Throws KeyNotFoundException for a label that is not in the map, as does GetBundleStatus.
        /// </summary>
        public BundlesDownloaderCandidate GetBundleDownloadCandidate(string label)
        {
            return _bundlesToDownload[label];
        }
        public BundlesDownloaderCandidate.BundleStatus GetBundleStatus(string bundle)
        {
            return _bundlesToDownload[bundle].Status;
        }

        public string[] GetBundlesIncludedInBuild()
        {
            return _bundlesToDownload.Values
                .Where(b => b.IncludedInBuild)
                .Select(b => b.Label)
                .ToArray();
        }
        public string[] GetBundlesNotIncludedInBuild()
        {
            return _bundlesToDownload.Values
                .Where(b => !b.IncludedInBuild)
                .Select(b => b.Label)
                .ToArray();
        }

        public string[] GetCachedBundles()
        {
            return _bundlesToDownload.Values
                .Where(b => b.Cached)
                .Select(b => b.Label)
                .ToArray();
        }

        public string[] GetUncachedBundles()
        {
            return _bundlesToDownload.Values
                .Where(b => !b.Cached)
                .Select(b => b.Label)
                .ToArray();
        }

        /// <summary>
        /// A bundle is ready only if its size check succeeded and it is flagged as a candidate.
        /// Once it moves to Downloading or Cached, it no longer counts.
        /// </summary>
        public string[] GetBundlesReadyToDownload()
        {
            return _bundlesToDownload.Values
                .Where(b => b.ReadyToDownload && b.DownloadCandidate)
                .Select(b => b.Label)
                .ToArray();
        }

        /// <summary>
        /// Only steps with status Failed are returned; Failed_NotCrucial and Interrupted are left
        /// out. _allResults builds a new array on each access.
        /// </summary>
        public BundlesDownloaderResult[] GetFailedResultSteps()
        {
            return _allResults
                .Where(result => result.Status == BundlesDownloaderStatus.Failed)
                .ToArray();
        }

        /// <summary>
        /// Returns the result class names, for example "BundlesUpdateCatalogsResult".
        /// </summary>
        public string[] GetFailedResultStepsString()
        {
            return GetFailedResultSteps()
                .Select(result => result.GetType().Name)
                .ToArray();
        }

        // Setters
        public void SetBundleStatus(string bundle, BundlesDownloaderCandidate.BundleStatus status, Exception exception = null, bool ignoreKeyError = false)
        {
            // With the default ignoreKeyError false, an unknown bundle throws
            // KeyNotFoundException. SetBundleIncludedInBuild defaults to true, so it skips unknown
            // bundles silently.
            if (!_bundlesToDownload.ContainsKey(bundle) && ignoreKeyError)
                return;

            _bundlesToDownload[bundle].SetStatus(status, exception);
        }

        public void SetBundleIncludedInBuild(string bundle, bool includedInBuild, bool ignoreKeyError = true)
        {
            if (!_bundlesToDownload.ContainsKey(bundle) && ignoreKeyError)
                return;

            _bundlesToDownload[bundle].SetIncludedInBuild(includedInBuild);
        }

        /// <summary>
        /// Any later SetStatus below Cached sets LocationIDs to null, so IDs survive only if they
        /// are set once the bundle has reached Cached.
        /// </summary>
        public void SetBundleInternalLocationIDs(string bundle, string[] locationIDs, bool ignoreKeyError = false)
        {
            if (!_bundlesToDownload.ContainsKey(bundle) && ignoreKeyError)
                return;

            _bundlesToDownload[bundle].SetInternalLocationIDs(locationIDs);
        }
    }

    public abstract class BundlesDownloaderResult
    {
        public BundlesDownloaderStatus Status { get; private set; }
        public Exception Exception { get; private set; }

        /// <summary>
        /// The exception is always overwritten, so omitting it clears a previous one. Status is
        /// assigned before Reset runs, so an override sees the new value. Only None, Bypassed and
        /// Skipped trigger Reset; the other statuses keep the collected lists.
        /// </summary>
        public void SetStatus(BundlesDownloaderStatus status, Exception exception = null)
        {
            Status = status;
            Exception = exception;
            if (Status == BundlesDownloaderStatus.Bypassed || Status == BundlesDownloaderStatus.Skipped || Status == BundlesDownloaderStatus.None)
                Reset();
        }

        public virtual void Reset()
        {
        }
    }

    public class BundlesInitializeResult : BundlesDownloaderResult
    {
    }

    public class BundlesCheckForCatalogUpdatesResult : BundlesDownloaderResult
    {
        /// <summary>
        /// Has no Reset override, so resetting this step leaves the array as it is.
        /// </summary>
        public string[] CatalogsToUpdate = new string[0];
    }

    public class BundlesUpdateCatalogsResult : BundlesDownloaderResult
    {
    }

    public class BundlesCleanBundleCacheResult : BundlesDownloaderResult
    {
    }

    public class BundlesGetDownloadSizeAsyncResult : BundlesDownloaderResult
    {
        public List<string> BundlesCached = new List<string>();
        public List<string> BundlesUncached = new List<string>();
        public List<string> BundlesFailed = new List<string>();

        public override void Reset()
        {
            base.Reset();
            BundlesCached.Clear();
            BundlesUncached.Clear();
            BundlesFailed.Clear();
        }
    }

    public class BundlesIncludedInBuildResult : BundlesDownloaderResult
    {
        public List<string> BundlesIncluded = new List<string>();
        public List<string> BundlesExcluded = new List<string>();

        public override void Reset()
        {
            base.Reset();
            BundlesIncluded.Clear();
            BundlesExcluded.Clear();
        }
    }

    public class BundlesDownloadDependenciesAsyncResult : BundlesDownloaderResult
    {
        public List<string> BundlesCached = new List<string>();
        public List<string> BundlesFailed = new List<string>();

        public override void Reset()
        {
            base.Reset();
            BundlesCached.Clear();
            BundlesFailed.Clear();
        }
    }

    /// <summary>
    /// Per-label download state kept by BundlesDownloaderResults, changed only through its setters
    /// apart from DownloadCandidate.
    /// </summary>
    public class BundlesDownloaderCandidate
    {
        public enum BundleStatus
        {
            None,
            CheckingSize,
            SizeCheckFailed,
            SizeCheckSuccess,
            Downloading,
            DownloadFailed,
            Cached
        }

        //
        // Properties
        //
        public string                   Label { get; private set; }
        public BundleStatus             Status { get; private set; }
        public Exception                Exception { get; private set; }
        public bool                     IncludedInBuild { get; private set; } = false;
        public bool                     DownloadCandidate { get; set; } = false;  // if this is false but is cached the bundle will be kept using the bundle lifetime logic otherwise it will be cleaned up
        public string[]                 LocationIDs { get; private set; }
        public bool                     Cached => (Status == BundleStatus.Cached); //Can be locally cached
        /// <summary>
        /// True only in SizeCheckSuccess.
        /// </summary>
        public bool                     ReadyToDownload => (Status == BundleStatus.SizeCheckSuccess);

        public BundlesDownloaderCandidate(string label)
        {
            Label = label;
        }

        /// <summary>
        /// The comparison follows declaration order, so every status from None through
        /// DownloadFailed sets LocationIDs to null and only Cached keeps them.
        /// </summary>
        public void SetStatus(BundleStatus status, Exception exception = null)
        {
            Status = status;
            Exception = exception;

            if (Status < BundleStatus.Cached) {
                SetInternalLocationIDs(null);
            }
        }

        public void SetIncludedInBuild(bool includedInBuild)
        {
            IncludedInBuild = includedInBuild;
        }

        public void SetInternalLocationIDs(string[] locationIDs)
        {
            LocationIDs = locationIDs;
        }
    }

    /// <summary>
    /// The static BundlesBaseURL, BundlesDeploy and BundlesVersion fields must be set before
    /// GetBundlesURL is used, or the URL gets empty segments such as "//iOS/".
    /// </summary>
    public class BundlesUtils
    {
        //
        // Constants
        //
        public const string     REMOTE_BUNDLE_PREFIX = "http";
        /// <summary>
        /// REMOTE_BUNDLE_PREFIX uses a plain StartsWith match, so it covers both http and https;
        /// together with this prefix it decides which ids the overrides below rewrite.
        /// </summary>
        public const string     LOCAL_BUNDLE_PREFIX = "file://";
        public const string     BUNDLE_FILE_SUFFIX = ".bundle";
        public static string    BundlesBaseURL;
        public static string    BundlesDeploy;
        public static string    BundlesVersion;

        // logger
        private static readonly common.log.ILog logger = common.log.LoggerFactory.getLogger(typeof(BundlesUtils));
        public static readonly string[] SharedBundles = { "sharedbygames" }; // These bundles are shared between games in this deploy
        public static readonly string[] HackedBundles = { "tools" }; // These bundles need exceptions in Addressables

        // Methods
        public static string GetBundlesURL()
        {
            return FormatBundlesURL(BundlesBaseURL, BundlesDeploy, BundlesVersion, CurrentPlatformPath());
        }

        /// <summary>
        /// A null or empty target falls back to the current platform path; for example "B", "D",
        /// "V" on Windows give "B/D/StandaloneWindows64/V". Nothing is escaped, and a trailing
        /// slash on baseURL yields a double slash.
        /// </summary>
        public static string FormatBundlesURL(string baseURL, string deploy, string version, string target = null)
        {
            return $"{baseURL}/{deploy}/{(String.IsNullOrEmpty(target) ? CurrentPlatformPath() : target)}/{version}";
        }

        /// <summary>
        /// Backslashes become slashes before the last slash is searched for. With no slash,
        /// LastIndexOf returns -1 and the whole id is kept; for instance "C:\cache\x.bundle" gives
        /// "x.bundle".
        /// </summary>
        public static string GetLocationFilename(IResourceLocation location)
        {
            string storageFilename = location.InternalId.Replace("\\", "/");
            return storageFilename.Substring(storageFilename.LastIndexOf("/") + 1);
        }

        /// <summary>
        /// Shared by both overrides so that each rewritten URL is logged only once; it only grows
        /// for the life of the process.
        /// </summary>
        private static HashSet<string> _urlOverrideDebug = new HashSet<string>();

        public static void Addressables_WebRequestOverride(UnityWebRequest request)
        {
            if (request.url.StartsWith(REMOTE_BUNDLE_PREFIX) || request.url.StartsWith(LOCAL_BUNDLE_PREFIX)) {
                string storageFilename = request.url.Replace("\\", "/");
                int slash = storageFilename.LastIndexOf("/");
                string bundleFile = storageFilename.Substring(slash + 1);
                string url = $"{GetBundlesURL()}/{bundleFile}";
                if (!_urlOverrideDebug.Contains(url)) {
                    _urlOverrideDebug.Add(url);
                    logger.DEBUG(common.log.LogCategory.BUNDLE_MANAGER, "url override (from webrequest): " + url);
                }
                request.url = url;
            }
        }

        public static string Addressables_InternalIdTransformFunc(IResourceLocation location)
        {
            if (location.InternalId.StartsWith(REMOTE_BUNDLE_PREFIX) || location.InternalId.StartsWith(LOCAL_BUNDLE_PREFIX)) {
                string url = $"{GetBundlesURL()}/{GetLocationFilename(location)}";
                if (!_urlOverrideDebug.Contains(url)) {
                    _urlOverrideDebug.Add(url);
                    logger.DEBUG(common.log.LogCategory.BUNDLE_MANAGER, "url override: " + url);
                }
                return url;
            }
            return location.InternalId;
        }

        /// <summary>
        /// Every platform other than iPhone, not just Windows, falls back to "StandaloneWindows64".
        /// </summary>
        public static string CurrentPlatformPath()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    return "StandaloneWindows64";

                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
            }
            return "StandaloneWindows64";
        }

        /// <summary>
        /// Only ResourceLocationMap locators contribute. A HashSet is used so that the same
        /// location object listed under several keys is added once.
        /// </summary>
        public static HashSet<IResourceLocation> AllLocations()
        {
            HashSet<IResourceLocation> allLocations = new HashSet<IResourceLocation>();
            foreach (var locator in Addressables.ResourceLocators)
            {
                if (locator is ResourceLocationMap map)
                {
                    foreach (var list in map.Locations.Values)
                    {
                        foreach (var location in list)
                        {
                            allLocations.Add(location);
                        }
                    }
                }
            }
            return allLocations;
        }

        /// <summary>
        /// Carries state across the asynchronous callbacks: labelsIndex walks labels one at a time,
        /// and currentLabel is valid only while hasLabel is true.
        /// </summary>
        private class BundleMarkContext
        {
            public Dictionary<string, AssetBundleRequestOptions> bundleIdToOptionsMap = new Dictionary<string, AssetBundleRequestOptions>();
            public Dictionary<string, HashSet<string>> labelToBundleIdsMap = new Dictionary<string, HashSet<string>>();

            public int labelsIndex = 0;
            public string[] labels;
            public Action onComplete;
            public string currentLabel { get { return labels[labelsIndex]; } }
            public void nextLabel()
            {
                labelsIndex += 1;
            }
            public bool hasLabel { get { return labelsIndex < labels.Length; } }
        }

        /// <summary>
        /// Null or empty labels complete at once. Otherwise every bundle location's InternalId is
        /// mapped to its request options, then labels are resolved one after another. onComplete
        /// must be non-null in that case, because the final call has no null check.
        /// </summary>
        public static void BuildLabelMapAndMarkUsedBundles(string[] labels, Action onComplete)
        {
            if (labels == null || labels.Length == 0) {
                onComplete?.Invoke();
                return;
            }

            BundleMarkContext context = new BundleMarkContext();
            context.labels = labels;
            context.onComplete = onComplete;

            logger.DEBUG(common.log.LogCategory.BUNDLE_MANAGER, "Building Label Map");
            foreach (var loc in AllLocations())
            {
                if (loc.Data is AssetBundleRequestOptions options)
                {
                    // A later location with the same InternalId overwrites the earlier options.
                    context.bundleIdToOptionsMap[loc.InternalId] = options;
                }
            }
            NextLabelMapItem(context);
        }

        private static void NextLabelMapItem(BundleMarkContext context)
        {
            var handle = Addressables.LoadResourceLocationsAsync(context.currentLabel);
            // The handler is kept in the static field so that OnBuildLabelMapItem can unsubscribe
            // it; each label replaces it.
            locsHandler = (AsyncOperationHandle<IList<IResourceLocation>> locs) =>
            {
                OnBuildLabelMapItem(locs, context);
            };
            handle.Completed += locsHandler;
        }

        static Action<AsyncOperationHandle<IList<IResourceLocation>>> locsHandler;

        static void OnBuildLabelMapItem(AsyncOperationHandle<IList<IResourceLocation>> locs, BundleMarkContext context)
        {
            locs.Completed -= locsHandler;

            HashSet<string> bundleIds = new HashSet<string>();
            // A failed or null result still records an empty set for the label, so the walk
            // continues instead of stopping.
            if (locs.Status == AsyncOperationStatus.Succeeded && locs.Result != null)
            foreach (var loc in locs.Result)
            {
                foreach (var dep in loc.Dependencies.Where(x => x.InternalId.EndsWith(BUNDLE_FILE_SUFFIX) && (x.InternalId.StartsWith(LOCAL_BUNDLE_PREFIX) || x.InternalId.StartsWith(REMOTE_BUNDLE_PREFIX))))
                {
                    bundleIds.Add(dep.InternalId);
                }
            }
            // A repeated label overwrites its earlier entry.
            context.labelToBundleIdsMap[context.currentLabel] = bundleIds;

            context.nextLabel();
            if (context.hasLabel)
            {
                NextLabelMapItem(context);
            }
            else
            {
                logger.DEBUG(common.log.LogCategory.BUNDLE_MANAGER, "Marking bundles as used");
                foreach (var kvp in context.labelToBundleIdsMap)
                {
                    string label = kvp.Key;
                    foreach (string val in kvp.Value)
                    {
                        // Every collected id must be present in bundleIdToOptionsMap; a missing
                        // one throws KeyNotFoundException before onComplete is reached.
                        var options = context.bundleIdToOptionsMap[val];
                        var bundle = new UnityEngine.CachedAssetBundle(options.BundleName, Hash128.Parse(options.Hash));
                        // Only the exact name and hash version is checked. A cached match has its
                        // last-used time updated by MarkAsUsed, which Unity's cache expiry relies
                        // on; versions that are not cached are skipped.
                        if (UnityEngine.Caching.IsVersionCached(bundle))
                        {
                            logger.DEBUG(common.log.LogCategory.BUNDLE_MANAGER, "Mark as Used Label: " + label + " - Cached: " + bundle.name + " Hash: " + options.Hash + " - Name: " + val + " ");
                            UnityEngine.Caching.MarkAsUsed(bundle);
                        }
                    }
                }

                context.onComplete();
            }
        }
    }
}
