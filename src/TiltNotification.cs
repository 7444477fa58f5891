/*
 * Controls one notification label. It is shown through its Animator, or, while the NEXT_PLAY
 * hardware context is active, by setting its CanvasGroup alpha directly. isActive reports whether
 * the GameObject itself is active.
 */
using com.telbeno.cabinet.context;
using UnityEngine;
using UnityEngine.UI;

    public class TiltNotification : MonoBehaviour
    {
        [SerializeField] Animator anim;
        [SerializeField] Text txt;
        [SerializeField] CanvasGroup canvasGroup;

        public string GetTiltText()
        {
            return txt.text;
        }

        public void SetText(string value)
        {
            txt.text = value;
        }

        public void Activate(bool value)
        {
            // The active state is set first, so isActive below already equals value.
            gameObject.SetActive(value);
            if (GameTerminal.Instance.hardwareControl.containsAny(ControlContext.NEXT_PLAY))
            {
                anim.enabled = false;
                if (canvasGroup == null)
                {
                    canvasGroup = GetComponent<CanvasGroup>();
                }

                // With the animator off, visibility comes only from alpha: 1 when shown and 0 when
                // hidden.
                canvasGroup.alpha = value ? 1 : 0;
            }
            else
            {
                anim.enabled = true;
                // After SetActive(value) this is true only when value is true, so Display is only
                // ever set to true here.
                if (isActive)
                {
                    anim.SetBool("Display", value);
                }
            }
        }

        public bool isActive => gameObject.activeSelf;

        public void OnOutEnd()
        {
            // Deactivating the object also makes isActive false.
            gameObject.SetActive(false);
        }
    }
