/*
 * Supplies the GameCameraBase singleton's camera as the reference value.
 */
using UnityEngine;

public class SetMainCameraReference : SetReferenceBase<Camera>
{
    protected override void GetReferenceValue()
    {
        m_ValueToBeSet = Singleton<GameCameraBase>.Instance.Camera;
    }
}
