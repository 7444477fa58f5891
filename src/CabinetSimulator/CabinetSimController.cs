/*
 * Drives three simulated cabinet buttons, each set up in the inspector as a ButtonConfig. A
 * ButtonConfig moves its button mesh between a resting and a pressed height and swaps the
 * materials on the button and on its light. Awake records each button's resting local position,
 * which SetButtonPosition later needs to restore the button and to keep its x and z while pressed.
 */
using System;
using UnityEngine;

namespace CabinetSimulator
{
    public class CabinetSimController : MonoBehaviour
    {
        [SerializeField] private ButtonConfig button1;
        [SerializeField] private ButtonConfig button2;
        [SerializeField] private ButtonConfig button3;

        private void Awake()
        {
            // The buttons are struct fields, so calling Initialize on the field itself updates the
            // stored value; defaultPosition is only valid after this runs.
            button1.Initialize();
            button2.Initialize();
            button3.Initialize();
        }

        [Serializable]
        private struct ButtonConfig
        {
            public MeshRenderer renderer;
            [SerializeField] private Transform transform;

            [SerializeField] private Material defaultButtonMaterial;
            [SerializeField] private Material pressedButtonMaterial;

            public MeshRenderer lightRenderer;
            [SerializeField] private Material buttonLightEnableMaterial;
            [SerializeField] private Material buttonLightDisableMaterial;

            public float pressedYPos;

            [ReadOnly]
            public Vector3 defaultPosition;
            
            private bool isPressed;
            private bool isEnabled;

            public void Initialize()
            {
                defaultPosition = transform.localPosition;
            }
            
            public void SetButtonPosition(bool pressed)
            {
                // isPressed starts false, so a first call with false changes nothing and leaves
                // the authored position and material in place.
                if (isPressed == pressed)
                {
                    return;
                }
                
                isPressed = pressed;

                // Pressing keeps x and z and replaces only y, e.g. rest (1, 2, 3) with pressedYPos
                // 1.5 gives (1, 1.5, 3).
                transform.localPosition = pressed
                    ? new Vector3(defaultPosition.x, pressedYPos, defaultPosition.z)
                    : defaultPosition;

                renderer.sharedMaterial = pressed ? pressedButtonMaterial : defaultButtonMaterial;
            }

            public void SetButtonLight(bool enabled)
            {
                // isEnabled also starts false, so the disable material is first applied only after
                // the light has been enabled once.
                if (isEnabled == enabled)
                {
                    return;
                }
                
                isEnabled = enabled;

                lightRenderer.sharedMaterial = enabled
                    ? buttonLightEnableMaterial
                    : buttonLightDisableMaterial;
            }
        }
    }
}
