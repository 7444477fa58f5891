// Stand-in for Cinemachine's ICinemachineCamera: a camera the brain can make live.
namespace Cinemachine
{
    public interface ICinemachineCamera
    {
    }
}
