// Stand-in for Unity's Hash128: a 128-bit hash kept as its 32 hex digits.
namespace UnityEngine
{
    public struct Hash128
    {
        readonly string hex;

        Hash128(string hex) { this.hex = hex; }

        public static Hash128 Parse(string hashString)
        {
            return new Hash128((hashString ?? "").ToLowerInvariant().PadLeft(32, '0'));
        }

        public override string ToString() { return hex ?? new string('0', 32); }
    }
}
