// Stand-in for Unity's QualitySettings: the player's quality settings, held as values.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static SkinWeights skinWeights { get; set; } = SkinWeights.FourBones;

        public static float shadowDistance { get; set; } = 150f;

        public static int vSyncCount { get; set; } = 1;
    }
}
