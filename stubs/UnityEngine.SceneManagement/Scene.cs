// Stand-in for Unity's SceneManagement.Scene: a loaded scene, by handle; the default one is invalid.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(int handle, string name)
        {
            this.handle = handle;
            this.name = name;
        }

        public int handle { get; }

        public string name { get; }

        public bool IsValid() => handle != 0;

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.handle == rhs.handle;

        public static bool operator !=(Scene lhs, Scene rhs) => lhs.handle != rhs.handle;

        public override bool Equals(object other) => other is Scene s && s == this;

        public override int GetHashCode() => handle;
    }
}
