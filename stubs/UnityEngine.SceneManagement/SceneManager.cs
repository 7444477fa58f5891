// Stand-in for Unity's SceneManagement.SceneManager: the loaded scenes. The player starts in its one scene, "GameTerminal"
// as the code names it, and ships no scene assets, so no other scene can be loaded.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly List<Scene> loaded = new List<Scene> { new Scene(1, "GameTerminal") };
        static Scene active = loaded[0];

        public static int sceneCount => loaded.Count;

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= loaded.Count) throw new ArgumentException("Invalid scene index " + index);
            return loaded[index];
        }

        // The invalid scene when none of that name is loaded.
        public static Scene GetSceneByName(string name)
        {
            return loaded.Find(s => s.name == name);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!IsLoaded(scene)) throw new ArgumentException("SceneManager.SetActiveScene failed; scene '" + scene.name + "' is not loaded and therefore cannot be set active");
            active = scene;
            return true;
        }

        // There is no scene asset to load: as Unity does for a scene not in the build, an error is logged and there is no operation.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return null;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnloadSceneAsync(GetSceneByName(sceneName));
        }

        // The scene leaves the loaded ones; the last one can't go. The objects of the player belong to no scene, so none is destroyed.
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!IsLoaded(scene)) throw new ArgumentException("Scene to unload is invalid");
            if (loaded.Count == 1)
            {
                Debug.LogWarning("Unloading the last loaded scene " + scene.name + ", is not supported. Please use SceneManager.LoadScene()/EditorSceneManager.OpenScene() to switch to another scene.");
                return null;
            }
            loaded.Remove(scene);
            if (active == scene) active = loaded[0];
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }

        internal static bool IsLoaded(Scene scene) => scene.IsValid() && loaded.Contains(scene);
    }
}
