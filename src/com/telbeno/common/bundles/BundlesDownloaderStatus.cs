/*
 * Lifecycle states of a pipeline step result; None, Bypassed and Skipped make SetStatus clear the
 * result's collected data.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace com.telbeno.common.bundles
{
    public enum BundlesDownloaderStatus
    {
        None,
        Running,
        Bypassed,
        Skipped,
        Succeeded,
        Failed,
        Failed_NotCrucial,
        Interrupted
    }
}
