// Stand-in for Cinemachine's NoiseSettings: a noise profile asset a camera can shake by.
namespace Cinemachine
{
    public sealed class NoiseSettings : SignalSourceAsset
    {
    }
}
