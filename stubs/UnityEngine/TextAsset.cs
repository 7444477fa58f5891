// Stand-in for Unity's TextAsset: a text or binary file shipped as an asset.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            data = Encoding.UTF8.GetBytes(text);
        }

        public string text => Encoding.UTF8.GetString(data);

        public byte[] bytes => (byte[])data.Clone();

        public override string ToString() => text;
    }
}
