// Stand-in for Unity's Addressables: the player ships no content catalog, so the main catalog it
// loads is empty; keys are looked up in the loaded catalogs, and every operation is finished when
// it is handed out.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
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

        /// <summary>A scene is loaded by its key's location; a key the catalogs don't hold fails the operation.</summary>
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            if (Locate(key, null).Count == 0)
                return new AsyncOperationHandle<SceneInstance>(default, new Exception("No location found for scene key " + key));
            return new AsyncOperationHandle<SceneInstance>(new SceneInstance { Scene = new Scene { name = key.ToString() } }, null);
        }

        public static AsyncOperationHandle<SceneInstance> LoadScene(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            return LoadSceneAsync(key, loadMode, activateOnLoad, priority);
        }

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(SceneInstance scene, UnloadSceneOptions unloadOptions, bool autoReleaseHandle = true)
        {
            return new AsyncOperationHandle<SceneInstance>(scene, null);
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
