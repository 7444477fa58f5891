// Stand-in for Unity's Shader: a shader by name, and the ids of property names.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        // The same name gives the same id for the whole run.
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id))
                {
                    id = ids.Count + 1;
                    ids[name] = id;
                }
                return id;
            }
        }

        // Shaders are built into the player, so every name gives one.
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }
}
