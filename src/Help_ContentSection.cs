/*
 * Base for one help section, made of a tab button and a content object that ToggleEnabled switches
 * between active and inactive looks. Activation swaps the button's sprite, text colour and scale,
 * shows the object, rewinds its optional paginator to page one and fades it in. Deactivation
 * restores the button and hides the object at once. Subclasses override Constructor, Populate and
 * ResetState, which the main controller calls.
 */
using QuavoVia.Easing;
using UnityEngine;
using UnityEngine.UI;
using SlotsGame.SharedResources;

public class Help_ContentSection : MonoBehaviour
{
    [Header("Static References")]
    [SerializeField] private Help_Paginator pageToggler;
    [SerializeField] private Image sectionButtonImage;

    [SerializeField] private Sprite ativeButtonSprite;
    [SerializeField] private Sprite inativeButtonSprite;

    [SerializeField] private Text sectionButtonText;

    [SerializeField] protected CanvasGroup canvasGroup;

    [SerializeField] private Color ativeTextCollor;
    [SerializeField] private Color inactiveTextCollor;
    [SerializeField] private Vector3 activeButtonImageScale;

    // Dynamic Values
    public string name = "";
    private float transitionSpeed = 0.55f;

    private void Awake()
    {
        // Replaces any inspector value; if no CanvasGroup is on this object the field becomes null
        // and the alpha steps below are skipped.
        canvasGroup = GetComponent<CanvasGroup>();
    }

    public virtual void Constructor()
    {
        if (pageToggler)
        {
            pageToggler.Construct();
        }
    }

    public virtual void Populate(GameServerData _serverData) { }

    public virtual void ResetState()
    {

    }

    public void ToggleEnabled(bool _active)
    {
        // Puts pages at their swipe targets before the section changes state.
        if (pageToggler)
        {
            pageToggler.ForceIntoAnchorPosition();
        }

        // Clears coroutines running on this component before a new fade or hide starts.
        StopAllCoroutines();

        if (_active)
        {
            // Colors
            sectionButtonText.color = ativeTextCollor;
            sectionButtonImage.transform.localScale = activeButtonImageScale;

            // Sprite
            sectionButtonImage.sprite = ativeButtonSprite;

            gameObject.SetActive(true);

            if (pageToggler)
            {
                pageToggler.Reset();
            }

            FadeIN();
        }
        else
        {
            // Colors
            sectionButtonText.color = inactiveTextCollor;
            sectionButtonImage.transform.localScale = Vector3.one;

            // Sprite
            sectionButtonImage.sprite = inativeButtonSprite;

            FadeOUT();
        }
    }


    private void FadeIN()
    {
        if (canvasGroup == null)
            return;

        canvasGroup.FadeInCanvas(this, 0.35f, Interpolator.Get(EaseStyle.CubicEaseInOut), null);
    }


    private void FadeOUT()
    {

        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0;
        }

        gameObject.SetActive(false);
    }
}
