/*
 * Camera for this game; adds nothing to the shared GameCamera.
 */
using UnityEngine;

namespace Games.WFD2._Scripts
{
    public class WFD_GameCamera: GameCamera
    {
    }
}
