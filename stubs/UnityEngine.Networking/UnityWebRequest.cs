// Stand-in for Unity's Networking.UnityWebRequest: a web request and the address it goes to.
namespace UnityEngine.Networking
{
    public class UnityWebRequest : System.IDisposable
    {
        public string url { get; set; }

        public void Dispose() { }
    }
}
