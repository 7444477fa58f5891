/*
 * Loads an Addressables asset reference as soon as the loader is constructed, using a coroutine
 * hosted by the given MonoBehaviour. It passes the loaded asset to onLoaded and releases it on
 * Unload.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class GenericAssetReferenceLoader<T> where T : UnityEngine.Object {

    AssetReferenceT<T> typedReference;

    public GenericAssetReferenceLoader(AssetReferenceT<T> reference, Action<T> onLoaded, MonoBehaviour host) {
        typedReference = reference;
        host.StartCoroutine(Load(onLoaded));
    }

    IEnumerator Load(Action<T> onLoaded) {
        AsyncOperationHandle<T> operation = typedReference.LoadAssetAsync<T>();
        yield return operation;

        // onLoaded runs only if the handle is still valid after completion. It receives Asset cast
        // with as, which yields null if the cast fails.
        if (operation.IsValid()) {
            onLoaded(typedReference.Asset as T);
        }
    }

    public void Unload() {
        if (typedReference != null) {
            if (typedReference.IsValid()) {
                typedReference.ReleaseAsset();
            }
        }
    }

}
