/*
 * Unity helpers: creating a GameObject with a component, loading and unloading Addressables
 * scenes, and routing the logger's editor callback to the Unity console. The unload helpers act
 * only on scenes in the shared scenes list. configureEditorLog installs the callback, and
 * formatdebuglog and str build each colored console line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.ResourceManagement.AsyncOperations;
using com.telbeno.common.log;
using System.Linq;
using com.telbeno.common.utils;

namespace Packages.telbeno_common.Runtime.Utils
{
    public static class UnityUtils
    {
        /// <summary>
        /// Shared list read by both unload helpers; entries stay in it after they are unloaded.
        /// </summary>
        public static List<SceneInstance> scenes = new List<SceneInstance>();

        /// <summary>
        /// A null parent leaves the new object at the scene root. The name defaults to "generic".
        /// </summary>
        public static T AddToScene<T>(Transform parent = null, string goName = "generic") where T : Component
        {
            var go = new GameObject(goName);

            go.transform.SetParent(parent);

            return go.AddComponent<T>();
        }

        public static void UnloadAllScenes()
        {
            // Each tracked scene is unloaded along with its embedded objects.
            for (var i = 0; i < scenes.Count; i++)
                Addressables.UnloadSceneAsync(scenes[i], UnloadSceneOptions.UnloadAllEmbeddedSceneObjects);
        }

        public static void UnloadAllScenesExcept(string sceneName)
        {
            for (var i = 0; i < scenes.Count; i++)
            {
                SceneInstance scene = scenes[i];
                // Comparison is by scene name, so every tracked scene with a different name is
                // unloaded, and every scene with that name is kept.
                if (scene.Scene.name != sceneName)
                    Addressables.UnloadSceneAsync(scene, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects);
            }
        }

        public static void configureEditorLog()
        {
            HydraLogger.editorPlayerLogCallback = (currentState, type, classname, category, e, isPlayerLog, data) =>
            {
                try
                {
                    // An exception takes priority over the type. Otherwise the type bytes are
                    // compared with the logger's ERROR and WARNI markers to pick the console
                    // level.
                    if (e != null)
                    {
                        Debug.LogException(e);
                    }
                    else if (type.SequenceEqual(HydraLogger.ERROR_TYPE))
                    {
                        Debug.LogError(
                            formatdebuglog(currentState, type, classname, category, data));
                    }
                    else if (type.SequenceEqual(HydraLogger.WARNI_TYPE))
                    {
                        Debug.LogWarning(
                            formatdebuglog(currentState, type, classname, category, data));
                    }
                    else
                    {
                        Debug.Log(
                            formatdebuglog(currentState, type, classname, category, data));
                    }
                }
                catch (Exception exception_)
                {
                    // A failure while formatting is logged here instead of being thrown back into
                    // the logger.
                    Debug.LogException(exception_);
                }
            };
        }

        private static string formatdebuglog(byte[] currentState, byte[] type, byte[] classname, Enum category, object[] data)
        {
            // Items are joined with no separator, so {"a", 1} becomes "a1".
            var dataStr = string.Join("", data);
            // Fields are padded to widths 5, 17, 17 and 17 and wrapped in Unity rich-text color
            // tags.
            return "["+
                "<color=cyan>"     + str( type,         5) +  "</color>" +
                "|<color=fuchsia>" + str( currentState, 17) +  "</color>" +
                "|<color=lime>"    + str( classname,    17) +  "</color>" +
                "|<color=lightblue>" + StringUtil.padStringToSize(17, category.ToString()) + "</color>" +
                "]<color=yellow> " + dataStr + "</color>";
        }
        private static string str(byte[] bytes, int size)
        {
            // Bytes are decoded with the platform default encoding before padding.
            return StringUtil.padStringToSize(size, Encoding.Default.GetString(bytes));
        }
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(this string sceneName, LoadSceneMode loadSceneMode)
        {
            // The key is the name plus ".unity". The scene loads without activation at priority
            // 100, so the caller must activate it.
            return Addressables.LoadSceneAsync(sceneName + ".unity", loadSceneMode, false, 100);
        }

        public static void LoadScene(string sceneName, LoadSceneMode loadSceneMode)
        {
            // Uses the name as the key without the ".unity" suffix and activates the scene on
            // load.
            Addressables.LoadScene(sceneName, loadSceneMode, true);
        }
    }
}
