/*
 * Drives Unity Addressables for a list of download source URLs: it initializes the system, then
 * runs a bundle download pipeline made of chained async steps. The steps are catalog update check,
 * catalog update, bundle cache cleanup, a check of which labels exist in the loaded catalogs, a
 * size check per label, and a sequential download per label. Each step writes its status into the
 * shared Results object and hands control to the next step through a stored callback. Every
 * started handle goes into _handlesToClear. That list also acts as the cancellation flag:
 * ClearPendingHandles empties it, and any completion whose handle is missing returns early. When a
 * run ends with a failed step, OnFinish moves to the next source and restarts the whole pipeline,
 * and Update polls the active download handle to report progress. InitializeAddressables is
 * expected to run before DownloadBundles, because source rotation reads the sources it sets.
 */
using com.telbeno.common.log;
using com.telbeno.utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace com.telbeno.common.bundles
{
    /// <summary>
    /// A MonoBehaviour so that it can start coroutines for the cache wait and the retry delay, and
    /// so Unity calls Update each frame for progress reporting. All state lives in instance fields,
    /// so only one initialization and one download run can be in flight at a time; the guards on
    /// the Running status enforce this.
    /// </summary>
    public class BundlesDownloader : MonoBehaviour
    {
        /// <summary>
        /// Command-line switch read only when InitializeAddressables was called with hacksEnabled.
        /// Its value is a comma-separated list of URLs or folders.
        /// </summary>
        public const string ARGUMENT_OVERRIDE_BUNDLES_URLS = "-override-bundles-urls";

        /// <summary>
        /// Logger shared by every method here.
        /// </summary>
        private readonly ILog _logger = LoggerFactory.getLogger(typeof(BundlesDownloader));

        /// <summary>
        /// Kept until the asynchronous initialization completes, because the completion path runs
        /// outside the InitializeAddressables call.
        /// </summary>
        private Action<BundlesInitializeResult> _onInitializeCallback = null;

        /// <summary>
        /// A single results object reused by every run. Each step's result lives on it, and the
        /// per-step callbacks receive these same instances, so a status change made in a callback
        /// is also what OnFinish sees.
        /// </summary>
        public BundlesDownloaderResults Results { get; private set; } = new BundlesDownloaderResults();

        /// <summary>
        /// Read by Update every frame while the download step runs. DownloadBundles replaces it at
        /// the start of each run.
        /// </summary>
        private Action<BundlesDownloadProgress> _onBundlesDownloadProgressCallback = null;
        /// <summary>
        /// The step completion handlers are method groups with no access to the caller's lambdas,
        /// so each step stores its continuation in one of these fields before starting. A later
        /// call of the same step overwrites the field.
        /// </summary>
        private Action<BundlesCheckForCatalogUpdatesResult> _onCheckCatalogUpdatesCallback = null;
        private Action<BundlesUpdateCatalogsResult> _onUpdateCatalogsCallback = null;
        private Action<BundlesCleanBundleCacheResult> _onCleanBundleCacheCallback = null;
        private Action<BundlesGetDownloadSizeAsyncResult> _onGetDownloadSizeAsyncCallback = null;
        private Action<BundlesIncludedInBuildResult> _onBundlesIncludedInBuildCallback = null;
        private Action<BundlesDownloaderCandidate> _onSingleDownloadFinishedCallback = null;
        private Action<BundlesDownloadDependenciesAsyncResult> _onDownloadDependenciesAsyncCallback = null;

        /// <summary>
        /// Built by UpdateDownloadSources. The index stays -1 until that method first resets it to
        /// 0, and IterateDownloadSources moves it in a ring.
        /// </summary>
        private BundlesDownloaderSource[] _downloadSources = null;
        private int _currentDownloadSourceIndex = -1;

        /// <summary>
        /// Inspector override, applied only when Application.isEditor is true. Turning it on also
        /// disables the editor shortcut in DownloadBundles that marks every label as cached.
        /// </summary>
        [Header("Local Testing (Editor only)")]
        [Tooltip("Enabling this will override the source bundle URLs with the ones set in Inspector")]
        [SerializeField]
        private bool _editorOverrideBundlesURL = false;
        [SerializeField]
        private string[] _editorBundlesURLs = new string[] { "http://localhost:8080", "http://localhost:8081", "ServerData" };

        /// <summary>
        /// Private and without SerializeField, so Unity does not expose it in the Inspector and the
        /// value set here is the one used. While false, a run that fell back to the cached catalog
        /// fails the download step instead of downloading from it.
        /// </summary>
        [Tooltip("Enabling this will allow the download of bundles using cached catalogs")]
        private bool _downloadBundlesFromCachedCatalog = false;

        /// <summary>
        /// While true, a failed catalog check does not end the run. The pipeline continues with the
        /// catalog already on the device and skips the catalog update step.
        /// </summary>
        [Tooltip("Enabling this will allow using already cached catalogs instead of remote ones in case of error -- ONLY if the cached catalog matches the current version")]
        private bool _allowCachedOutdatedCatalogs = true;

        /// <summary>
        /// Filled by LoadLaunchParameters from the command-line switch. It is applied only if the
        /// editor override is not active.
        /// </summary>
        private bool _developmentOverrideBundlesURL = false;
        private string[] _developmentBundlesURLs = null;

        /// <summary>
        /// One reusable argument array for the logger overload that takes object[], so
        /// OverrideAddressablesCache does not allocate a new array per message.
        /// </summary>
        private object[] logSingleArg = new object[1];

        /// <summary>
        /// Set by InitializeAddressables. It gates LoadLaunchParameters and the development URL
        /// override.
        /// </summary>
        private bool _hacksEnabled;
        /// <summary>
        /// Labels whose size is checked one at a time. The index is advanced by
        /// OnGetNextDownloadSizeAsync, and the property throws if it is read once the index passes
        /// the end.
        /// </summary>
        private string[] _candidateBundlesToDownload = null;
        private int _currentCandidateBundleIndex = -1;
        private string _currentCandidateBundleToDownload
        {
            get { return _candidateBundlesToDownload[_currentCandidateBundleIndex]; }
        }

        /// <summary>
        /// Labels downloaded one at a time by DownloadNextDependencyAsync. Update also reads the
        /// array and index to build the progress counts.
        /// </summary>
        private string[] _bundlesToDownload = null;
        private int _currentDownloadBundleIndex = -1;
        private string _currentDownloadBundle
        {
            get { return _bundlesToDownload[_currentDownloadBundleIndex]; }
        }
        /// <summary>
        /// Throws while _downloadSources is null, so it is valid only after UpdateDownloadSources
        /// has run.
        /// </summary>
        private BundlesDownloaderSource _currentDownloadSource
        {
            get { return _downloadSources[_currentDownloadSourceIndex]; }
        }

        
        /// <summary>
        /// The download in progress, polled by Update for byte counts. It keeps its last value
        /// between bundles, so Update tests IsValid before using it.
        /// </summary>
        private AsyncOperationHandle                _currentDownloadHandle;
        /// <summary>
        /// Speed-sampling state. _lastpercent starts at -1 so the first valid percentage, even 0,
        /// is always reported.
        /// </summary>
        private long _lastDownloadedBytes = 0;
        private float _lastBpsTime = 0;
        private long _bytesPerSecond = 0;
        private int _lastpercent = -1;

        /// <summary>
        /// Every handle started by the pipeline is added here, which gives ClearPendingHandles the
        /// list of handles to release. Being listed also marks the handle's run as still active for
        /// BundleDownloadCanceled.
        /// </summary>
        private List<AsyncOperationHandle>          _handlesToClear = new List<AsyncOperationHandle>();

        #region Setup/Load Methods
        /// <summary>
        /// Reads the development launch parameter that overrides the bundle source URLs.
        /// </summary>
        private void LoadLaunchParameters()
        {
            // Outside hack mode the command-line switch is ignored entirely, so the development
            // override flags stay false.
            if (!_hacksEnabled)
            {
                return;
            }

            string bundlesURLs = AppUtils.getCommandLineArgumentValue(ARGUMENT_OVERRIDE_BUNDLES_URLS);
            if (!string.IsNullOrEmpty(bundlesURLs))
            {
                _logger.DEBUG(LogCategory.TELBENO, "Launch parameter found: '-override-bundles-urls " + bundlesURLs + "'");
                _developmentOverrideBundlesURL = true;
                // The split does no trimming: "a, b" yields "a" and " b". Entries go through
                // GetFixedBundleURLs, where a leading space defeats the "http" prefix test.
                _developmentBundlesURLs = bundlesURLs.Split(',');
            }
        }

        #region Addressables
        /**
         * Starts the Addressables Catalogs and Setting loading process.
         * Only used to initialize the Addressables System, up until add the provided download source.
         */
        public bool InitializeAddressables(string[] bundleSourceURLs, string deploy, string version, Action<BundlesInitializeResult> callback = null, bool hacksEnabled = false)
        {
            // A second call while initialization is pending is rejected and does not replace the
            // stored callback.
            if (Results.InitializeResult.Status == BundlesDownloaderStatus.Running)
            {
                _logger.ERROR(LogCategory.TELBENO, "Addressables already initializing... Ignoring request");
                return false;
            }

            // This check runs before the editor and development overrides, so an empty argument is
            // rejected even when an override would have supplied URLs.
            if (bundleSourceURLs == null || bundleSourceURLs.Length == 0)
            {
                _logger.ERROR(LogCategory.TELBENO, "Empty Bundle URL List received. It's not possible to initialize Addressables without download sources... Ignoring request");
                return false;
            }

            // _hacksEnabled must be set before LoadLaunchParameters, which reads it.
            _onInitializeCallback = callback;
            _hacksEnabled = hacksEnabled;

            LoadLaunchParameters();

            // Clears a previous Failed or Succeeded status before the override logic. The status
            // becomes Running just before the Addressables work starts.
            Results.InitializeResult.SetStatus(BundlesDownloaderStatus.None);

            // Override for editor testing
            if (Application.isEditor && _editorOverrideBundlesURL)
            {
                _logger.DEBUG(LogCategory.TELBENO, "Bundles download list overridden by EDITOR: " + string.Join(", ", _editorBundlesURLs));
                // The editor override wins over the development launch parameters.
                // GetFixedBundleURLs drops local folders that do not exist, so this list can be
                // shorter than the configured one.
                bundleSourceURLs = GetFixedBundleURLs(_editorBundlesURLs);
            }
            // Override for development build testing
            else if (_hacksEnabled && _developmentOverrideBundlesURL)
            {
                _logger.DEBUG(LogCategory.TELBENO, "Bundles download list overridden by DEVELOPMENT LAUNCH PARAMETERS: " + string.Join(", ", _developmentBundlesURLs));
                bundleSourceURLs = GetFixedBundleURLs(_developmentBundlesURLs);
            }

            Results.InitializeResult.SetStatus(BundlesDownloaderStatus.Running);

            _logger.DEBUG(LogCategory.TELBENO, "Initializing Addressables"); 
            _logger.DEBUG(LogCategory.TELBENO, "Available download URLs: " + string.Join(", ", bundleSourceURLs));

            // The first source becomes active only if the list differs from the previous one.
            // Calling again with an identical list keeps the current source index.
            UpdateDownloadSources(bundleSourceURLs, deploy, version);

            // Addressables passes each location's internal id through this function before loading
            // it. BundlesUtils builds ids from the base URL, deploy and version that
            // IterateDownloadSources stores on it.
            Addressables.InternalIdTransformFunc = (x) => { return BundlesUtils.Addressables_InternalIdTransformFunc(x); };
            // Routes resource manager exceptions to OnResourceException, which only logs them.
            ResourceManager.ExceptionHandler = OnResourceException;

            // The true return only means the request was accepted. The actual outcome reaches the
            // caller through the callback.
            DoInitializeAddressables();
            return true;
        }
        private void DoInitializeAddressables()
        {
            // After a successful initialization, later calls skip InitializeAsync but still re-run
            // OverrideAddressablesCache and invoke the new callback.
            if (Results.AddressablesInitialized)
            {
                _logger.DEBUG(LogCategory.TELBENO, "Addressables already initialized!");
                OnInitializeAddressablesSuccess();
                return;
            }

            try
            {
                var initHandle = Addressables.InitializeAsync();
                // Tracking the handle lets ForceStopDownload or a failure cancel the pending
                // callback. On success the handle stays in the list until the end of the next
                // download run clears it.
                _handlesToClear.Add(initHandle);
                initHandle.Completed += (AsyncOperationHandle<IResourceLocator> handle) =>
                {
                    // If the list was cleared in the meantime, the completion is dropped and the
                    // initialize callback never fires.
                    if (BundleDownloadCanceled(handle)) return;

                    OnInitializeAddressables(handle);
                };
            }
            catch (Exception e)
            {
                // Catches only exceptions thrown while starting the operation. Asynchronous
                // failures arrive through the handle status instead.
                _logger.EXCEPTION(LogCategory.TELBENO, e, "Addressables Initialization Failed");
                OnInitializeAddressablesFailed(e);
            }
        }

        private void OnInitializeAddressables(AsyncOperationHandle<IResourceLocator> handle)
        {
            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                _logger.DEBUG(LogCategory.TELBENO, "Addressables Initialized");

                OnInitializeAddressablesSuccess();
            }
            else
            {
                _logger.ERROR(LogCategory.TELBENO, "Addressables Initialization Failed");

                OnInitializeAddressablesFailed(handle.OperationException);
            }
        }

        private void OnInitializeAddressablesSuccess()
        {
            // This flag lets Update run and lets later initialization calls skip the work.
            Results.AddressablesInitialized = true;
            Results.InitializeResult.SetStatus(BundlesDownloaderStatus.Succeeded);

            // The cache override runs before the caller is notified, so the caller cannot start
            // downloads before the cache directory is set.
            OverrideAddressablesCache();

            _onInitializeCallback?.Invoke(Results.InitializeResult);
        }
        private void OnInitializeAddressablesFailed(Exception ex)
        {
            _logger.EXCEPTION(LogCategory.TELBENO, ex, "Addressables Initialization Failed");
            Results.InitializeResult.SetStatus(BundlesDownloaderStatus.Failed, ex);

            // Releases the initialization handle along with anything else still tracked.
            ClearPendingHandles();

            _onInitializeCallback?.Invoke(Results.InitializeResult);
        }
        #endregion

        #endregion

        #region Bundle Download Methods

        public bool IsDownloadingBundles()
        {
            // Only Running counts as busy. Failed, Interrupted and Succeeded all allow a new
            // DownloadBundles call.
            return Results.Status == BundlesDownloaderStatus.Running;
        }

        #region Main Method
        /// <summary>
        /// Runs the whole bundle download process: catalog check and update, cache cleanup, size check and download.
        /// </summary>
        public bool DownloadBundles(string[] bundleLabels,
                                    Action<BundlesCheckForCatalogUpdatesResult> onCheckCatalogUpdatesCallback = null,
                                    Action<BundlesUpdateCatalogsResult> onUpdateCatalogsCallback = null,
                                    Action<BundlesCleanBundleCacheResult> onCleanBundleCacheCallback = null,
                                    Action<BundlesIncludedInBuildResult> onBundlesIncludedInBuildCallback = null,
                                    Action<BundlesGetDownloadSizeAsyncResult> onGetDownloadSizeAsyncCallback = null,
                                    Action<BundlesDownloaderCandidate> onSingleDownloadFinishedCallback = null,
                                    Action<BundlesDownloadDependenciesAsyncResult> onDownloadDependenciesAsyncCallback = null,
                                    Action<BundlesDownloaderResults> onFinishCallback = null,
                                    Action<BundlesDownloadProgress> onProgressCallback = null)
        {
            // Also blocks overlapping calls. A retry scheduled by OnFinish passes because OnFinish
            // sets the status to Failed first.
            if (Results.Status == BundlesDownloaderStatus.Running)
            {
                _logger.ERROR(LogCategory.TELBENO, "Bundles already being downloaded... Ignoring request");
                return false;
            }

            // Interrupted is set by ForceStopDownload. A resumed run starts again from the catalog
            // check, not from the bundle where it stopped.
            if (Results.Status == BundlesDownloaderStatus.Interrupted)
            {
                _logger.INFO(LogCategory.TELBENO, "Resuming bundle downloads after interruption");
            }

            Results.Reset();

            // Zeroes the speed and percent counters so Update does not compare against a previous
            // run's numbers.
            ResetDownloadProgress();

            Results.SetStatus(BundlesDownloaderStatus.Running);

            // Kept in a field because Update, not the step callbacks, produces the progress
            // reports.
            _onBundlesDownloadProgressCallback = onProgressCallback;
            
            #region Queue Tasks

            // STEP 1: Check for remote changes in catalogs
            CheckForCatalogUpdates(
                result =>
                {
                    // The caller sees the result before the downgrade below, so at callback time a
                    // failed check still shows Failed.
                    onCheckCatalogUpdatesCallback?.Invoke(result);

                    // && binds tighter than ||, so this reads Failed || (Failed_NotCrucial &&
                    // allowed). With cached catalogs disallowed, a Failed result takes the else
                    // branch and ends the run.
                    if (result.Status == BundlesDownloaderStatus.Failed ||
                        result.Status == BundlesDownloaderStatus.Failed_NotCrucial && _allowCachedOutdatedCatalogs)
                    {
                        if (_allowCachedOutdatedCatalogs)
                        {
                            // result is the shared Results.CheckForCatalogUpdatesResult instance,
                            // so this downgrade is the status OnFinish later reads for the
                            // catalog-check step.
                            result.SetStatus(BundlesDownloaderStatus.Failed_NotCrucial, result.Exception);
                            _logger.DEBUG(LogCategory.TELBENO, "Couldn't check for catalog changes, using already cached catalog...");
                            Results.UpdateCatalogsResult.SetStatus(BundlesDownloaderStatus.Skipped);
                            // Later makes DownloadDependenciesAsync fail its step unless
                            // _downloadBundlesFromCachedCatalog is true. Bundles already cached
                            // can still be found by the size check.
                            Results.IsUsingCachedCatalog = true;
                            CleanBundleCache(OnCleanBundleCacheDone);
                        }
                        else
                        {
                            result.SetStatus(BundlesDownloaderStatus.Failed, result.Exception);
                            _logger.ERROR(LogCategory.TELBENO, "Couldn't check for catalog changes");
                            Results.UpdateCatalogsResult.SetStatus(BundlesDownloaderStatus.None);
                            Results.IsUsingCachedCatalog = false;
                            // A failed check ends the run through OnFinish, which may move to the
                            // next source and retry.
                            OnFinish();
                        }

                        return;
                    }

                    Results.IsUsingCachedCatalog = false;

                    // if Editor and not overriden, skip download process, defaulting to all bundles cached.
                    if (Application.isEditor && !_editorOverrideBundlesURL)
                    {
                        // In the editor without the URL override, the whole download is bypassed
                        // and every requested label is reported as cached without any check.
                        OnBypassBundleDownloads(bundleLabels);
                    }
                    // STEP 2: Update catalogs accordingly
                    else
                    {
                        // Never null here, because OnCheckCatalogUpdates assigns an array in both
                        // of its branches.
                        string[] catalogsToUpdate = result.CatalogsToUpdate;
                        if (catalogsToUpdate.Length > 0)
                        {
                            _logger.DEBUG(LogCategory.TELBENO, $"Catalog changes found: {catalogsToUpdate.Length}. Updating...");

                            foreach (string catalog in catalogsToUpdate)
                            {
                                _logger.DEBUG(LogCategory.TELBENO, $"Catalog update queued: {catalog}");
                            }

                            UpdateCatalogs(catalogsToUpdate,
                                callback:
                                (updateResult) =>
                                {
                                    onUpdateCatalogsCallback?.Invoke(updateResult);

                                    // Only a Failed update ends the run. Any other status
                                    // continues to the cache cleanup.
                                    if (updateResult.Status == BundlesDownloaderStatus.Failed)
                                    {
                                        _logger.ERROR(LogCategory.TELBENO, "Failed to update catalogs");
                                        OnFinish();
                                    }
                                    else
                                    {
                                        _logger.DEBUG(LogCategory.TELBENO, $"Catalogs updated");
                                        CleanBundleCache(OnCleanBundleCacheDone);
                                    }
                                }
                            );
                        }
                        else
                        {
                            _logger.DEBUG(LogCategory.TELBENO, $"No Catalog changes");
                            // Skipped rather than Succeeded records that there were no catalog
                            // changes to apply.
                            Results.UpdateCatalogsResult.SetStatus(BundlesDownloaderStatus.Skipped);
                            CleanBundleCache(OnCleanBundleCacheDone);
                        }
                    }
                }
            );
            #endregion

            // Returns before any step has finished; the rest of the pipeline runs from handle
            // callbacks. The local functions below stay callable because C# local functions are
            // not affected by where the return statement sits.
            return true;

            /**
             * When clean cache is done how to proceed...
            */
            void OnCleanBundleCacheDone(BundlesCleanBundleCacheResult result)
            {
                // The caller sees the original status, and only afterwards is a failure
                // downgraded. A failed cache cleanup therefore never stops the pipeline.
                onCleanBundleCacheCallback?.Invoke(result);

                if (result.Status == BundlesDownloaderStatus.Failed)
                {
                    _logger.WARNING(LogCategory.TELBENO, "Failed to clear bundle cache. Skipping this step...");
                    result.SetStatus(BundlesDownloaderStatus.Failed_NotCrucial, result.Exception);
                }

                // With no labels, this returns Skipped at once with empty included and excluded
                // lists.
                GetBundlesIncludedInBuild(bundleLabels,
                    (includedResult) =>
                    {
                        onBundlesIncludedInBuildCallback?.Invoke(includedResult);

                        if (includedResult.Status == BundlesDownloaderStatus.Failed)
                        {
                            // A failure is treated as "everything is included". includedResult is
                            // the same object as Results.BundlesIncludedInBuildResult, so the
                            // check below reads the cleared exclusion list.
                            includedResult.SetStatus(BundlesDownloaderStatus.Failed_NotCrucial, includedResult.Exception);
                            _logger.WARNING(LogCategory.TELBENO, "Failed to check bundles included in build, marking all candidates as included");

                            Results.BundlesIncludedInBuildResult.BundlesIncluded.AddRange(bundleLabels);
                            Results.BundlesIncludedInBuildResult.BundlesExcluded.Clear();
                        }

                        // Excluded labels are logged but not treated as an error. Only the
                        // included labels are then set on Results as the bundles this run expects.
                        if (includedResult.BundlesExcluded.Count > 0)
                        {
                            _logger.WARNING(LogCategory.TELBENO, $"These bundles are not included in the build: {string.Join(", ", includedResult.BundlesExcluded)}");
                        }

                        // set expected bundles
                        Results.SetBundlesToDownload(includedResult.BundlesIncluded.ToArray());

                        // STEP 4: Retrieve size of the bundles to download
                        GetDownloadSizeAsync(
                            (sizeResult) =>
                            {
                                // The size step reads its candidates from Results, so it has to
                                // run after the included labels were set above. It fails only when
                                // no candidate resolved as either cached or uncached.
                                onGetDownloadSizeAsyncCallback?.Invoke(sizeResult);

                                if (sizeResult.Status == BundlesDownloaderStatus.Failed)
                                {
                                    _logger.ERROR(LogCategory.TELBENO, "Failed to check bundles download size");
                                    OnFinish();
                                }
                                else
                                {
                                    // STEP 5: Download dependencies (actual download process)
                                    DownloadDependenciesAsync(
                                        (candidate) =>
                                        {
                                            // Forwards each bundle's finished state, success or
                                            // failure, as soon as that bundle is done.
                                            onSingleDownloadFinishedCallback?.Invoke(candidate);
                                        },
                                        (downloadResult) =>
                                        {
                                            onDownloadDependenciesAsyncCallback?.Invoke(downloadResult);

                                            // The download step fails when no bundle ended up
                                            // cached, or when the run is on a cached catalog that
                                            // may not be used for downloads.
                                            if (downloadResult.Status == BundlesDownloaderStatus.Failed)
                                            {
                                                _logger.ERROR(LogCategory.TELBENO, "Failed to download bundles: " + string.Join(", ", downloadResult.BundlesFailed));
                                                OnFinish();
                                            }
                                            else
                                            {
                                                // On success, OnFinish is passed as the continuation
                                                // and runs when BundlesUtils calls it back, not
                                                // directly from here.
                                                BundlesUtils.BuildLabelMapAndMarkUsedBundles(Results.GetCachedBundles(), OnFinish);
                                            }

                                        }
                                    );
                                }
                            }
                        );
                    }
                );
            }

            // Sets every later step to Bypassed and records each label as cached, even labels that
            // are absent from the catalogs.
            void OnBypassBundleDownloads(string[] labels)
            {
                _logger.DEBUG(LogCategory.TELBENO, "Bundles loading bypassed for faster editor loading. Marking all required games as Cached...");

                Results.CheckForCatalogUpdatesResult.SetStatus(BundlesDownloaderStatus.Bypassed);
                Results.UpdateCatalogsResult.SetStatus(BundlesDownloaderStatus.Bypassed);
                Results.CleanBundleCacheResult.SetStatus(BundlesDownloaderStatus.Bypassed);
                Results.GetDownloadSizeAsyncResult.SetStatus(BundlesDownloaderStatus.Bypassed);
                Results.DownloadDependenciesAsyncResult.SetStatus(BundlesDownloaderStatus.Bypassed);
                Results.SetBundlesToDownload(labels);
                foreach (var label in labels)
                {
                    Results.SetBundleStatus(label, BundlesDownloaderCandidate.BundleStatus.Cached);
                    Results.DownloadDependenciesAsyncResult.BundlesCached.Add(label);
                }

                OnFinish();
            }

            void OnFinish()
            {
                // Decides the run's outcome from the per-step statuses on Results, so downgrading
                // a step to Failed_NotCrucial earlier is what keeps that step from being reported
                // here.
                string[] failedSteps = Results.GetFailedResultStepsString();
                if (failedSteps.Length > 0)
                {
                    _logger.ERROR(LogCategory.TELBENO, "Bundles Download failed on step(s): " + string.Join(", ", failedSteps));
                    Results.SetStatus(BundlesDownloaderStatus.Failed);

                    // Source rotation: with 3 sources starting at index 0, failures move to 1 and
                    // then 2, and each move retries. The next failure wraps to 0, returns false,
                    // and the run is reported as failed. A single source never retries.
                    if (IterateDownloadSources())
                    {
                        _logger.DEBUG(LogCategory.TELBENO, "Retrying bundle downloads using new source URL");
                        // Delaying the retry to the end of the frame lets the current callback
                        // chain unwind first. The status is already Failed, so the Running guard
                        // in DownloadBundles lets the retry through.
                        StartCoroutine(RetryDownloadBundles());
                        return;
                    }
                }
                else
                {
                    Results.SetStatus(BundlesDownloaderStatus.Succeeded);
                }

                // Reached only on a final outcome. Clearing the handles before notifying the
                // caller makes any late completion from this run return early.
                ResetDownloadProgress();

                ClearPendingHandles();

                // Retries return before this line, so the caller's finish callback fires once,
                // after the last attempt.
                onFinishCallback?.Invoke(Results);
            }

            IEnumerator RetryDownloadBundles()
            {
                //wait a bit
                yield return new WaitForEndOfFrame();
                // Restarts with the same labels and callbacks. The step callbacks can therefore
                // fire once per attempt, while onFinishCallback fires once overall.
                DownloadBundles(bundleLabels, onCheckCatalogUpdatesCallback, onUpdateCatalogsCallback, onCleanBundleCacheCallback, onBundlesIncludedInBuildCallback, 
                    onGetDownloadSizeAsyncCallback, onSingleDownloadFinishedCallback, onDownloadDependenciesAsyncCallback, onFinishCallback, onProgressCallback);
            }
        }

        #endregion

        #region Steps

        #region Check For Catalog
        /// <summary>
        /// Passing false keeps the handle alive after completion. It is released later by
        /// ClearPendingHandles, so its Result can still be read in the handler.
        /// </summary>
        private void CheckForCatalogUpdates(Action<BundlesCheckForCatalogUpdatesResult> callback = null)
        {
            _onCheckCatalogUpdatesCallback = callback;
            Results.CheckForCatalogUpdatesResult.SetStatus(BundlesDownloaderStatus.Running);

            _logger.DEBUG(LogCategory.TELBENO, "Checking for Catalog changes");
            
            var checkHandle = Addressables.CheckForCatalogUpdates(false);
            _handlesToClear.Add(checkHandle);
            checkHandle.Completed += OnCheckCatalogUpdates;
        }

        /// <summary>
        /// Checks for changes in the cached catalogs.
        /// </summary>
        private void OnCheckCatalogUpdates(AsyncOperationHandle<List<string>> handle)
        {
            // Unsubscribes first so the same handler is not invoked again through this handle.
            handle.Completed -= OnCheckCatalogUpdates;
            if (BundleDownloadCanceled(handle)) return;

            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                Results.CheckForCatalogUpdatesResult.SetStatus(BundlesDownloaderStatus.Succeeded);
                // A null list from Addressables is normalized to an empty array, so
                // DownloadBundles can read Length without a null check.
                Results.CheckForCatalogUpdatesResult.CatalogsToUpdate = handle.Result == null ? new string[0] : handle.Result.ToArray();
            }
            else
            {
                Results.CheckForCatalogUpdatesResult.SetStatus(BundlesDownloaderStatus.Failed, handle.OperationException);
                // On failure no catalogs are listed. The decision about what to do next is left to
                // the callback in DownloadBundles.
                Results.CheckForCatalogUpdatesResult.CatalogsToUpdate = new string[0];
            }

            _onCheckCatalogUpdatesCallback?.Invoke(Results.CheckForCatalogUpdatesResult);
        }
        #endregion

        #region Update Catalog
        /// <summary>
        /// Apply the changed catalog changes for future bundle updates.
        /// </summary>
        private void UpdateCatalogs(string[] catalogs, Action<BundlesUpdateCatalogsResult> callback = null)
        {
            _onUpdateCatalogsCallback = callback;

            // Catalog updates also use a non-auto-released handle that stays tracked until
            // ClearPendingHandles.
            var updateHandle = Addressables.UpdateCatalogs(catalogs, false);
            _handlesToClear.Add(updateHandle);
            updateHandle.Completed += OnUpdateCatalogs;
        }

        private void OnUpdateCatalogs(AsyncOperationHandle<List<IResourceLocator>> handle)
        {
            handle.Completed -= OnUpdateCatalogs;
            if (BundleDownloadCanceled(handle)) return;

            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                Results.UpdateCatalogsResult.SetStatus(BundlesDownloaderStatus.Succeeded);
            }
            else
            {
                Results.UpdateCatalogsResult.SetStatus(BundlesDownloaderStatus.Failed, handle.OperationException);
            }

            _onUpdateCatalogsCallback?.Invoke(Results.UpdateCatalogsResult);
        }
        #endregion

        #region Clear
        private void CleanBundleCache(Action<BundlesCleanBundleCacheResult> callback)
        {
            // Does its work in a coroutine because it has to wait until Unity's cache is ready.
            _onCleanBundleCacheCallback = callback;
            Results.CleanBundleCacheResult.SetStatus(BundlesDownloaderStatus.Running);

            StartCoroutine(CleanBundleCacheCoroutine());
        }

        private IEnumerator CleanBundleCacheCoroutine()
        {
            // wait for cache to be ready just in case
            _logger.DEBUG(LogCategory.TELBENO, "Waiting for cache ready");
            // Polls once per frame until Unity's Caching reports ready. A stop during this wait
            // does not end the coroutine, but the completion handler later finds its handle
            // untracked.
            while (!Caching.ready)
            {
                yield return null;
            }

            // A null catalog list asks Addressables to clean against every catalog currently
            // loaded.
            var cleanHandle = Addressables.CleanBundleCache(null);
            _handlesToClear.Add(cleanHandle);
            // This method group resolves to the handler overload that takes
            // AsyncOperationHandle<bool>, not to the starter with the same name.
            cleanHandle.Completed += CleanBundleCache;
            yield return null;
        }

        /// <summary>
        /// Completion handler for the cache cleanup. It shares its name with the starter method and
        /// differs only in its parameter type.
        /// </summary>
        private void CleanBundleCache(AsyncOperationHandle<bool> handle)
        {
            handle.Completed -= CleanBundleCache;
            if (BundleDownloadCanceled(handle)) return;

            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                Results.CleanBundleCacheResult.SetStatus(BundlesDownloaderStatus.Succeeded);
            }
            else
            {
                Results.CleanBundleCacheResult.SetStatus(BundlesDownloaderStatus.Failed, handle.OperationException);
            }

            _onCleanBundleCacheCallback?.Invoke(Results.CleanBundleCacheResult);
        }
        #endregion

        #region Included in Build
        /// <summary>
        /// Starts one location lookup per label in parallel and gathers the results with a shared
        /// countdown.
        /// </summary>
        private void GetBundlesIncludedInBuild(string[] candidatelabels, Action<BundlesIncludedInBuildResult> callback)
        {
            // An empty or null label list skips the step immediately and invokes the callback
            // passed in directly.
            if (candidatelabels == null || candidatelabels.Length == 0)
            {
                Results.BundlesIncludedInBuildResult.SetStatus(BundlesDownloaderStatus.Skipped);
                callback?.Invoke(Results.BundlesIncludedInBuildResult);
                return;
            }
            _onBundlesIncludedInBuildCallback = callback;
            Results.BundlesIncludedInBuildResult.SetStatus(BundlesDownloaderStatus.Running);

            // Captured by every completion lambda and decremented once per completion, so the step
            // finishes when the last lookup returns, in any order. For example, with 3 labels the
            // callback fires on the third completion.
            var labelsToCheck = candidatelabels.Length;

            try
            {
                foreach (var label in candidatelabels)
                {
                    var currentLabel = label;
                    var loadOpAsync = Addressables.LoadResourceLocationsAsync(currentLabel);
                    _handlesToClear.Add(loadOpAsync);
                    loadOpAsync.Completed += (handle) =>
                    {
                        // The decrement happens before the cancellation check, so completions from
                        // a stopped run still count down, even though they record nothing.
                        labelsToCheck--;
                        if (BundleDownloadCanceled(handle)) return;

                        // Removed from tracking before the explicit Release below, so
                        // ClearPendingHandles never releases it a second time.
                        _handlesToClear.Remove(loadOpAsync);
                        // A label counts as included when the loaded catalogs map it to at least
                        // one resource location.
                        if (handle.Result.Count > 0)
                        {
                            Results.BundlesIncludedInBuildResult.BundlesIncluded.Add(currentLabel);
                            Results.SetBundleIncludedInBuild(currentLabel, true, true);
                        }
                        else
                        {
                            Results.BundlesIncludedInBuildResult.BundlesExcluded.Add(currentLabel);
                            Results.SetBundleIncludedInBuild(currentLabel, false, true);
                        }

                        Addressables.Release(handle);

                        // The final status is always Succeeded here. A label missing from the
                        // catalogs only lands in the excluded list.
                        if (labelsToCheck <= 0)
                        {
                            Results.BundlesIncludedInBuildResult.SetStatus(BundlesDownloaderStatus.Succeeded);
                            _onBundlesIncludedInBuildCallback?.Invoke(Results.BundlesIncludedInBuildResult);
                        }
                    };
                }
            }
            catch (Exception e)
            {
                // Covers only exceptions thrown while starting the lookups synchronously.
                Results.BundlesIncludedInBuildResult.SetStatus(BundlesDownloaderStatus.Failed, e);
                _onBundlesIncludedInBuildCallback?.Invoke(Results.BundlesIncludedInBuildResult);
            }


        }
        #endregion

        #region Check Bundle Size
        /**
         * Retrieve the download size of available assets.
         * Setting the files/bundles download size (in bytes) to track.
         */
        private void GetDownloadSizeAsync(System.Action<BundlesGetDownloadSizeAsyncResult> callback)
        {
            // Checks sizes one label at a time. Each completion starts the next check until the
            // candidate array is used up.
            Results.GetDownloadSizeAsyncResult.SetStatus(BundlesDownloaderStatus.Running);
            _onGetDownloadSizeAsyncCallback = callback;

            // The candidates are the labels Results still considers uncached. The index has to be
            // reset before any read of _currentCandidateBundleToDownload.
            _candidateBundlesToDownload = Results.GetUncachedBundles();
            _currentCandidateBundleIndex = 0;

            // Check if there been no bundles included in this build... if so skip.
            if (_candidateBundlesToDownload == null || _candidateBundlesToDownload.Length == 0)
            {
                _logger.DEBUG(LogCategory.TELBENO, "No bundles available to check download size from. Skipping step...");
                Results.GetDownloadSizeAsyncResult.SetStatus(BundlesDownloaderStatus.Skipped);
                _onGetDownloadSizeAsyncCallback?.Invoke(Results.GetDownloadSizeAsyncResult);
                return;
            }

            _logger.DEBUG(LogCategory.TELBENO, "Checking for uncached bundles. Candidates: " + string.Join(", ", _candidateBundlesToDownload));
            GetNextDownloadSizeAsync();
        }

        /**
         * Retrieve the download size of available assets based on the next bundle -- Async operation.
         * Setting the files/bundles download size (in bytes) to track.
         */
        private void GetNextDownloadSizeAsync()
        {
            _logger.DEBUG(LogCategory.TELBENO, "Checking bundle size: " + _currentCandidateBundleToDownload);
            Results.SetBundleStatus(_currentCandidateBundleToDownload, BundlesDownloaderCandidate.BundleStatus.CheckingSize);

            var checkSizeHandle = Addressables.GetDownloadSizeAsync(_currentCandidateBundleToDownload);
            _handlesToClear.Add(checkSizeHandle);
            checkSizeHandle.Completed += OnGetNextDownloadSizeAsync;
        }

        /**
         * Retrieve the download size of available assets based on the next bundle -- Async operation.
         * Setting the files/bundles download size (in bytes) to track.
         */
        private void OnGetNextDownloadSizeAsync(AsyncOperationHandle<long> handle)
        {
            handle.Completed -= OnGetNextDownloadSizeAsync;
            if (BundleDownloadCanceled(handle)) return;

            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                // A size of 0 means there is nothing to fetch, so the label is recorded as already
                // cached.
                if (handle.Result == 0) // download size is zero, bundle cached
                {
                    _logger.DEBUG(LogCategory.TELBENO, string.Format("Bundle {0} size is {1}, this means it is already cached.", _currentCandidateBundleToDownload, handle.Result));
                    Results.SetBundleStatus(_currentCandidateBundleToDownload, BundlesDownloaderCandidate.BundleStatus.Cached);
                    Results.GetDownloadSizeAsyncResult.BundlesCached.Add(_currentCandidateBundleToDownload);
                }
                else if (handle.Result < 0)
                {
                    // A negative size is recorded as a failed check for this label, and the loop
                    // moves on instead of stopping.
                    _logger.DEBUG(LogCategory.TELBENO, string.Format("Bundle {0} size is negative({1}), this is probably an error. Just go to next candidate bundle.", _currentCandidateBundleToDownload, handle.Result));
                    Results.SetBundleStatus(_currentCandidateBundleToDownload, BundlesDownloaderCandidate.BundleStatus.SizeCheckFailed);
                    Results.GetDownloadSizeAsyncResult.BundlesFailed.Add(_currentCandidateBundleToDownload);
                }
                else if (Results.GetBundleStatus(_currentCandidateBundleToDownload) != BundlesDownloaderCandidate.BundleStatus.SizeCheckSuccess)
                {
                    Results.SetBundleStatus(_currentCandidateBundleToDownload, BundlesDownloaderCandidate.BundleStatus.SizeCheckSuccess);
                    Results.GetDownloadSizeAsyncResult.BundlesUncached.Add(_currentCandidateBundleToDownload);
                    _logger.DEBUG(LogCategory.TELBENO, string.Format("Bundle {0} size is {1}.", _currentCandidateBundleToDownload, handle.Result));
                }
            }
            else
            {
                _logger.DEBUG(LogCategory.TELBENO, string.Format("Error checking bundle {0} download size: {1}.", _currentCandidateBundleToDownload, handle.OperationException));
                Results.SetBundleStatus(_currentCandidateBundleToDownload, BundlesDownloaderCandidate.BundleStatus.SizeCheckFailed, handle.OperationException);
                Results.GetDownloadSizeAsyncResult.BundlesFailed.Add(_currentCandidateBundleToDownload);
            }

            // Moves on whatever the outcome, so one bad label does not stop the others from being
            // checked.
            _currentCandidateBundleIndex++;

            if (_currentCandidateBundleIndex >= _candidateBundlesToDownload.Length)
            {
                OnGetDownloadSizeAsync();
            }
            else
            {
                GetNextDownloadSizeAsync();
            }
        }

        private void OnGetDownloadSizeAsync()
        {
            _logger.DEBUG(LogCategory.TELBENO, "Finished checking bundle sizes" +
                "\n* Cached bundles: " + string.Join(", ", Results.GetDownloadSizeAsyncResult.BundlesCached) +
                "\n* Bundles ready to download: " + string.Join(", ", Results.GetDownloadSizeAsyncResult.BundlesUncached) +
                "\n* Bundles error: " + string.Join(", ", Results.GetDownloadSizeAsyncResult.BundlesFailed));

            // The step succeeds if at least one label resolved. For example, with candidates a and
            // b where a is cached and b failed, the status is Succeeded; if both failed, it is
            // Failed.
            if (Results.GetDownloadSizeAsyncResult.BundlesUncached.Count > 0 || Results.GetDownloadSizeAsyncResult.BundlesCached.Count > 0)
            {
                Results.GetDownloadSizeAsyncResult.SetStatus(BundlesDownloaderStatus.Succeeded);
            }
            else
            {
                Results.GetDownloadSizeAsyncResult.SetStatus(BundlesDownloaderStatus.Failed, new Exception("Failed to check all bundles download size"));
            }

            _onGetDownloadSizeAsyncCallback?.Invoke(Results.GetDownloadSizeAsyncResult);
        }
        #endregion

        #region Download Dependecies
        /// <summary>
        /// Returns true once ClearPendingHandles has emptied the list, after a stop, a finished run
        /// or a failed initialization, or when a handler removed its own handle. Every completion
        /// handler calls it before touching any shared state.
        /// </summary>
        bool BundleDownloadCanceled(AsyncOperationHandle handle)
        {
            return !_handlesToClear.Contains(handle);
        }

        /**
        * Starts the actual download. Downloads dependencies asynchronously. Also checks the download size.
         * Fetches the remote bundles to the local cache.
        */
        private void DownloadDependenciesAsync(System.Action<BundlesDownloaderCandidate> onSingleDownloadFinishedCallback, System.Action<BundlesDownloadDependenciesAsyncResult> onAllDownloadsFinishedCallback)
        {
            Results.DownloadDependenciesAsyncResult.SetStatus(BundlesDownloaderStatus.Running);
            _onSingleDownloadFinishedCallback = onSingleDownloadFinishedCallback;
            _onDownloadDependenciesAsyncCallback = onAllDownloadsFinishedCallback;

            // The bundles to download come from Results, based on the statuses set during the size
            // check.
            _bundlesToDownload = Results.GetBundlesReadyToDownload();
            _currentDownloadBundleIndex = 0;

            // Check if there have been bundles left to download.
            if (_bundlesToDownload == null || _bundlesToDownload.Length == 0)
            {
                _logger.DEBUG(LogCategory.TELBENO, "No bundles available to download. Skipping step...");
                Results.DownloadDependenciesAsyncResult.SetStatus(BundlesDownloaderStatus.Skipped);
                _onDownloadDependenciesAsyncCallback?.Invoke(Results.DownloadDependenciesAsyncResult);
                return;
            }

            // Forcing cached catalogs (fail safe) should skip download bundles in not allowed
            if (!_downloadBundlesFromCachedCatalog && Results.IsUsingCachedCatalog)
            {
                _logger.DEBUG(LogCategory.TELBENO, "Using cached catalog... skipping download bundles step.");
                Results.DownloadDependenciesAsyncResult.SetStatus(BundlesDownloaderStatus.Failed);
                _onDownloadDependenciesAsyncCallback?.Invoke(Results.DownloadDependenciesAsyncResult);
                return;
            }

            _logger.DEBUG(LogCategory.TELBENO, "Downloading uncached bundles: " + string.Join(", ", _bundlesToDownload));
            DownloadNextDependencyAsync();
        }

        /**
         * Asynchronously download the next dependency (bundle).
         */
        private void DownloadNextDependencyAsync()
        {
            _logger.DEBUG(LogCategory.TELBENO, "Downloading Bundle: " + _currentDownloadBundle);

            // The speed and percent counters restart for each bundle, so Update reports progress
            // per bundle rather than for the whole run.
            ResetDownloadProgress();

            Results.SetBundleStatus(_currentDownloadBundle, BundlesDownloaderCandidate.BundleStatus.Downloading);

            // Not auto-released, so the handler can release it explicitly. Storing it lets Update
            // poll its download status.
            var downloadHandle = Addressables.DownloadDependenciesAsync(_currentDownloadBundle, false);
            _handlesToClear.Add(downloadHandle);
            downloadHandle.Completed += OnDownloadNextDependencyAsync;
            _currentDownloadHandle = downloadHandle;
            
            _lastDownloadedBytes = 0;
        }

        /**
         * Handles the onComplete event. When the next dependency (bundle) finish downloaded.
         * Just release here the acquired handle as there is no need to download more than one time.
         */
        private void OnDownloadNextDependencyAsync(AsyncOperationHandle handle)
        {
            handle.Completed -= OnDownloadNextDependencyAsync;
            if (BundleDownloadCanceled(handle)) return;

            // After this release the handle stays in _handlesToClear, but ClearPendingHandles
            // checks IsValid before releasing, so it is not released twice.
            Addressables.Release(handle);

            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                // Marks the bundle as cached before fetching its location ids. The next bundle
                // does not start until the ids are stored.
                Results.SetBundleStatus(_currentDownloadBundle, BundlesDownloaderCandidate.BundleStatus.Cached);
                Results.DownloadDependenciesAsyncResult.BundlesCached.Add(_currentDownloadBundle);

                _logger.DEBUG(LogCategory.TELBENO, "Downloaded bundle " + _currentDownloadBundle + ".");

                //Fetching locations ids
                var loadAsyncOp = Addressables.LoadResourceLocationsAsync(_currentDownloadBundle);
                _handlesToClear.Add(loadAsyncOp);
                // Declared as null first so the lambda can refer to itself and unsubscribe.
                Action<AsyncOperationHandle<IList<IResourceLocation>>> onLocationsLoaded = null;
                onLocationsLoaded = (locationsHandle) =>
                {
                    loadAsyncOp.Completed -= onLocationsLoaded;
                    if (BundleDownloadCanceled(loadAsyncOp)) return;

                    // Removed from tracking before its explicit Release, so ClearPendingHandles
                    // does not release it a second time.
                    _handlesToClear.Remove(loadAsyncOp);
                    var locationIdsList = new List<string>();
                    foreach (var item in locationsHandle.Result)
                    {
                        locationIdsList.Add(item.InternalId);
                    }
                    // Stores the internal ids of every location under this label, so Results can
                    // report what the bundle provides.
                    Results.SetBundleInternalLocationIDs(_currentDownloadBundle, locationIdsList.ToArray());

                    Addressables.Release(locationsHandle);


                    // Moves to the next bundle only after the location lookup has finished.
                    OnSingleDownloadFinished(Results.GetBundleDownloadCandidate(_currentDownloadBundle));
                };
                loadAsyncOp.Completed += onLocationsLoaded;
            }
            else
            {
                _logger.DEBUG(LogCategory.TELBENO, string.Format("Failed to download bundle {0}: {1}.", _currentDownloadBundle, handle.OperationException));
                // A failed bundle is recorded with its exception, and the sequence still continues
                // with the next label.
                Results.SetBundleStatus(_currentDownloadBundle, BundlesDownloaderCandidate.BundleStatus.DownloadFailed, handle.OperationException);
                Results.DownloadDependenciesAsyncResult.BundlesFailed.Add(_currentDownloadBundle);

                OnSingleDownloadFinished(Results.GetBundleDownloadCandidate(_currentDownloadBundle));
            }
        }
        /// <summary>
        /// Notifies the caller about one bundle, then either starts the next download or closes the
        /// step once the index passes the end of the array.
        /// </summary>
        private void OnSingleDownloadFinished(BundlesDownloaderCandidate candidate)
        {
            _onSingleDownloadFinishedCallback?.Invoke(candidate);

            _currentDownloadBundleIndex++;

            if (_currentDownloadBundleIndex >= _bundlesToDownload.Length)
            {
                OnDownloadDependenciesAsync();
            }
            else
            {
                DownloadNextDependencyAsync();
            }
        }

        private void OnDownloadDependenciesAsync()
        {
            _logger.DEBUG(LogCategory.TELBENO, "Finished downloading bundles" +
                            "\n* Cached bundles: " + string.Join(", ", Results.GetCachedBundles()) +
                            "\n* Bundles error: " + string.Join(", ", Results.DownloadDependenciesAsyncResult.BundlesFailed));

            // Succeeds if any bundle is cached. For example, with 3 downloads where 2 succeed and
            // 1 fails, the step is Succeeded, with the failure listed in BundlesFailed.
            if (Results.DownloadDependenciesAsyncResult.BundlesCached.Count > 0)
            {
                Results.DownloadDependenciesAsyncResult.SetStatus(BundlesDownloaderStatus.Succeeded);
            }
            else
            {
                Results.DownloadDependenciesAsyncResult.SetStatus(BundlesDownloaderStatus.Failed, new Exception("Failed to download all bundles"));
            }

            _onDownloadDependenciesAsyncCallback?.Invoke(Results.DownloadDependenciesAsyncResult);
        }
        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Installed as the ResourceManager exception handler. It only logs and ignores calls with
        /// no exception.
        /// </summary>
        private void OnResourceException(AsyncOperationHandle handle, System.Exception exception)
        {
            if (exception == null)
                return;

            _logger.EXCEPTION(LogCategory.TELBENO, exception, "resource exception=> " + exception.Message);
        }

        #region Download URLs

        /// <summary>
        /// Changes download sources loaded in Inspector, keep in mind this won't apply on the current downloading iteration on already started.
        /// </summary>
        /// <param name="bundleSourceURLs"></param>
        private void UpdateDownloadSources(string[] bundleSourceURLs, string deploy, string version)
        {
            var newSources = new List<BundlesDownloaderSource>();

            foreach (var URL in bundleSourceURLs)
            {
                newSources.Add(new BundlesDownloaderSource(URL, deploy, version));
            }
            if (_downloadSources == null ||
                newSources.Count != _downloadSources.Length ||
                Enumerable.Range(0, newSources.Count).Any(i => !newSources[i].Equals(_downloadSources[i])))
            {
                _downloadSources = newSources.ToArray();
                IterateDownloadSources(true);
            }
        }

        private bool IterateDownloadSources(bool resetIndex = false)
        {
            // Advances in a ring. With 3 sources, 2 becomes 0; with resetIndex, the index is set
            // to 0 directly.
            _currentDownloadSourceIndex = resetIndex ? 0 : (_currentDownloadSourceIndex + 1) % _downloadSources.Length;

            // Publishes the chosen source to the static state that BundlesUtils and
            // BundlesRuntimeVariables read, which the internal id transform relies on.
            BundlesUtils.BundlesBaseURL = _currentDownloadSource.BaseURL;
            BundlesUtils.BundlesDeploy = _currentDownloadSource.Deploy;
            BundlesUtils.BundlesVersion = _currentDownloadSource.Version;
            BundlesRuntimeVariables.bundlesURL = BundlesUtils.GetBundlesURL();

            _logger.DEBUG(LogCategory.TELBENO, "Active download URL set to: " + BundlesRuntimeVariables.bundlesURL);

            // Returns true for every source except index 0, so a full ring of failures stops the
            // retries once the index wraps around.
            return _currentDownloadSourceIndex > 0;
        }
        #endregion

        /// <summary>
        /// Runs once after each successful initialization and before the initialize callback. Both
        /// log lines reuse the single argument array.
        /// </summary>
        private void OverrideAddressablesCache()
        {
            logSingleArg[0] = "Checking cached bundles for corrupted data";
            _logger.DEBUG(LogCategory.TELBENO, logSingleArg);

            CacheExtensions.OverrideAddressablesCacheDirectory("");
            logSingleArg[0] = "Finished cleaning caches";
            _logger.DEBUG(LogCategory.TELBENO, logSingleArg);

        }

        private string[] GetFixedBundleURLs(string[] bundleURLs)
        {
            // Not defined on a remote server or no file url specified
            if (bundleURLs == null || bundleURLs.Length == 0)
                return bundleURLs;

            var fixedBundleURLs = new List<string>();
            foreach (var url in bundleURLs)
            {
                if (url.StartsWith("http"))
                {
                    fixedBundleURLs.Add(url);
                }
                else
                {
                    //If no "file://" then add something like "Projects/Desktop/" at the beginning of the URL.
                    string cleanURL = url.Replace("file://", "");
                    // Relative paths are resolved against the parent of Application.dataPath. For
                    // example, "ServerData" becomes Application.dataPath combined with ".." and
                    // "ServerData".
                    cleanURL = Path.IsPathRooted(cleanURL) ? cleanURL : Path.Combine(Application.dataPath, "..", cleanURL);

                    if (!Directory.Exists(cleanURL))
                    {
                        _logger.WARNING(LogCategory.TELBENO, $"Ignoring bundles path '{cleanURL}' as it doesn't exist");
                        continue;
                    }

                    fixedBundleURLs.Add("file://" + cleanURL);
                }
            }

            return fixedBundleURLs.ToArray();
        }

        /// <summary>
        /// Marks a running download as Interrupted, then always clears progress and all tracked
        /// handles. Every pending completion then finds its handle untracked and does nothing, so
        /// the finish callback of the stopped run is not invoked.
        /// </summary>
        public void ForceStopDownload()
        {
            if (Results.Status == BundlesDownloaderStatus.Running)
            {
                _logger.WARNING(LogCategory.TELBENO, $"Terminal requested bundle downloads to Stop!!!");
                Results.SetStatus(BundlesDownloaderStatus.Interrupted);
            }

            ResetDownloadProgress();
            ClearPendingHandles();
        }

        /// <summary>
        /// Releases only handles that are still valid, which skips handles already released by
        /// their own handlers, and then empties the list. This emptying is also what cancels the
        /// pending callbacks.
        /// </summary>
        private void ClearPendingHandles()
        {
            foreach (var handle in _handlesToClear)
            {
                if (handle.IsValid())
                {
                    Addressables.Release(handle);
                }
            }
            _handlesToClear.Clear();
        }

        /// <summary>
        /// Resetting _lastBpsTime to 0 makes Update take a speed sample on its first frame
        /// afterwards.
        /// </summary>
        private void ResetDownloadProgress()
        {
            _lastDownloadedBytes = 0;
            _lastBpsTime = 0;
            _bytesPerSecond = 0;
            _lastpercent = -1;
        }

        #region Update Method
        /// <summary>
        /// Main update.
        /// </summary>
        private void Update()
        {
            // Reports progress only after initialization, during a running run, and only while the
            // download step itself is running.
            if (!Results.AddressablesInitialized)
            {
                return;
            }

            if (Results.Status != BundlesDownloaderStatus.Running)
            {
                return;
            }

            if (Results.DownloadDependenciesAsyncResult.Status != BundlesDownloaderStatus.Running)
            {
                return;
            }

            // A released or unset handle fails IsValid, so nothing is reported between one bundle
            // finishing and the next one starting.
            if (_currentDownloadHandle.IsValid() && _currentDownloadBundleIndex < _bundlesToDownload.Length)
            {
                var status = _currentDownloadHandle.GetDownloadStatus();

                // Samples about once per second. The speed is the bytes downloaded since the
                // previous sample, so the first sample after a reset reports all bytes so far.
                if ((Time.realtimeSinceStartup - _lastBpsTime) > 1f)
                {
                    _lastBpsTime = Time.realtimeSinceStartup;
                    _bytesPerSecond = status.DownloadedBytes - _lastDownloadedBytes;
                    _lastDownloadedBytes = status.DownloadedBytes;
                }

                // Integer truncation: 2047 of 2048 bytes gives 99.95, reported as 99.
                int percent = (int)((float)status.DownloadedBytes / status.TotalBytes * 100f);

                // Reports only when the whole-number percentage changes, so a 60 fps loop does not
                // call the subscriber every frame.
                if (percent >= 0 && _lastpercent != percent)
                {
                    try
                    {
                        var progress = new BundlesDownloadProgress();
                        progress.Count = _currentDownloadBundleIndex + 1;
                        progress.Total = _bundlesToDownload.Length;
                        progress.Group = _bundlesToDownload[_currentDownloadBundleIndex];
                        progress.Percent = percent;
                        progress.BytesPerSecond = _bytesPerSecond;
                        _onBundlesDownloadProgressCallback?.Invoke(progress);
                    }
                    catch (Exception)
                    {
                        // An exception thrown by the progress subscriber is logged and swallowed,
                        // so it cannot stop Update from running in later frames.
                        Debug.Log("download update error");
                    }
                }

                if (percent >= 0)
                {
                    _lastpercent = percent;
                }
            }
        }
        #endregion
    }
}
