/*
 * Camera for this game; it adds no members to GameCamera.
 */
namespace Games.RTR2._Scripts
{
    public class RTR_GameCamera : GameCamera
    {
    }
}
