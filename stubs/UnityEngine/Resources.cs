// Stand-in for Unity's UnityEngine.Resources: the player has no assets, so nothing is found.
namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return new T[0];
        }

        public static void UnloadUnusedAssets()
        {
        }
    }
}
