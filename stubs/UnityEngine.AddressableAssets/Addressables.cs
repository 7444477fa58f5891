// Stand-in for Unity's Addressables: the player ships no content catalog, so the main catalog it
// loads is empty; keys are looked up in the loaded catalogs, and every operation is finished when
// it is handed out. Loads of assets finish Failed with an exception naming the key, as nothing holds them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets
{
    public static partial class Addressables
    {
        // How the assets found under several keys are put together.
        public enum MergeMode
        {
            None = 0,
            UseFirst = 0,
            Union,
            Intersection
        }

        static readonly List<IResourceLocator> locators = new List<IResourceLocator>();

        public static Func<IResourceLocation, string> InternalIdTransformFunc { get; set; }

        public static IEnumerable<IResourceLocator> ResourceLocators { get { return locators; } }

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync()
        {
            var main = locators.FirstOrDefault();
            if (main == null)
            {
                main = new ResourceLocationMap("AddressablesMainContentCatalog");
                locators.Add(main);
            }
            return new AsyncOperationHandle<IResourceLocator>(main, null);
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            return new AsyncOperationHandle<TObject>(default, NotFound(key));
        }

        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(IEnumerable keys, Action<TObject> callback, MergeMode mode, bool releaseDependenciesOnFailure = true)
        {
            return new AsyncOperationHandle<IList<TObject>>(null, NotFound(string.Join(", ", keys.Cast<object>())));
        }

        static Exception NotFound(object key)
        {
            return new KeyNotFoundException("No content holds the key '" + key + "': the player ships no addressable assets.");
        }

        public static string ResolveInternalId(string id)
        {
            return id;
        }

        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null)
        {
            return new AsyncOperationHandle<IList<IResourceLocation>>(Locate(key, type), null);
        }

        /// <summary>Bundles of the key's locations that are not in the cache; there are none to download.</summary>
        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key)
        {
            return new AsyncOperationHandle<long>(0L, null);
        }

        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false)
        {
            return new AsyncOperationHandle<IList<IResourceLocation>>(Locate(key, null), null);
        }

        public static AsyncOperationHandle<List<string>> CheckForCatalogUpdates(bool autoReleaseHandle = true)
        {
            return new AsyncOperationHandle<List<string>>(new List<string>(), null);
        }

        public static AsyncOperationHandle<List<IResourceLocator>> UpdateCatalogs(IEnumerable<string> catalogs = null, bool autoReleaseHandle = true)
        {
            return new AsyncOperationHandle<List<IResourceLocator>>(new List<IResourceLocator>(), null);
        }

        public static AsyncOperationHandle<bool> CleanBundleCache(IEnumerable<string> catalogsIds = null)
        {
            return new AsyncOperationHandle<bool>(true, null);
        }

        public static void Release(AsyncOperationHandle handle)
        {
            if (handle.state != null) handle.state.released = true;
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            Release((AsyncOperationHandle)handle);
        }

        // Releases an asset loaded through Addressables. No load here ever finds an asset, so
        // there is none to let go.
        public static void Release<TObject>(TObject obj)
        {
        }

        static IList<IResourceLocation> Locate(object key, Type type)
        {
            var found = new List<IResourceLocation>();
            foreach (var locator in locators)
                if (locator.Locate(key, type, out var locations))
                    found.AddRange(locations);
            return found;
        }
    }
}
