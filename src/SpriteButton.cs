/*
 * A world-space button that shows its state by swapping sprites on a SpriteRenderer and tinting
 * its text. Interactable reads and writes the enabled flag of either the 3D or the 2D collider, as
 * is2DCollider selects. Press, release, cancel and disable each set the pressed, default or
 * disabled sprite when one is assigned. They also switch the text between toggleButtonColor's
 * faded and bright colors. With stayPressed, a release keeps the pressed look. GetMaterialInstance
 * gives the base class its own copy of the sprite material for color fades.
 */
using UnityEngine;

/// <summary>
/// Note: If you want a 3D Button, you require the following objects under the WorldButton hierarchy to work:
/// - Canvas (Screen space - Camera)
/// - Text/TPROText
/// </summary>

public class SpriteButton : WorldButtonBase
{
    [Header("SPRITE BUTTON")]
    [Space]
    [Header("Check if the collider is 2d")]
    [SerializeField]
    private bool is2DCollider;

    [Header("SpriteButton")]
    public SpriteRenderer spriteRenderer;
    [SerializeField]
    private Sprite defaultSprite;
    [SerializeField]
    private Sprite pressedSprite;
    [SerializeField]
    private Sprite disabledSprite;

    [Header("Turn this on if 2-state Play button")]
    [SerializeField]
    private bool stayPressed;

    [SerializeField]
    private Animation defaultAnimation;
    public Animation DefaultAnimation { get { return defaultAnimation; } }
    [SerializeField]
    private Animator animator;
    public Animator Animator { get { return animator; } }

    private Collider m_SpriteButtonCollider;

    private Collider2D m_SpriteButton2DCollider;

    public override bool Disabled
    {
        get
        {
            return base.Disabled;
        }
        set
        {
            // The visuals switch at once, before the base setter runs; a missing sprite leaves the
            // current one in place.
            if (value)
            {
                if (disabledSprite)
                {
                    spriteRenderer.sprite = disabledSprite;
                }

                if (toggleButtonColor)
                {
                    SetTextColor(toggleButtonColor.fadedColor);
                }
            }
            else
            {
                if (defaultSprite)
                {
                    spriteRenderer.sprite = defaultSprite;
                }

                if (toggleButtonColor)
                {
                    SetTextColor(toggleButtonColor.brightColor);
                }
            }

            base.Disabled = value;
        }
    }
    protected Collider spriteButtonCollider
    {
        get
        {
            // While no collider is found, each read queries GetComponent again.
            if (m_SpriteButtonCollider == null)
            {
                m_SpriteButtonCollider = GetComponent<Collider>();
            }

            return m_SpriteButtonCollider;
        }
    }
    protected Collider2D spriteButton2DCollider
    {
        get
        {
            if (m_SpriteButton2DCollider == null)
            {
                m_SpriteButton2DCollider = GetComponent<Collider2D>();
            }

            return m_SpriteButton2DCollider;
        }
    }
    public override bool Interactable
    {
        get
        {
            // Only the collider type chosen by is2DCollider counts, so that component must exist
            // on this object.
            if (!is2DCollider)
            {
                return spriteButtonCollider.enabled && base.Interactable;
            }
            else
            {
                return spriteButton2DCollider.enabled && base.Interactable;
            }
        }
        // Setting only toggles the collider and leaves base.Interactable untouched.
        set
        {
            if (is2DCollider)
            {
                spriteButton2DCollider.enabled = value;
            }
            else
            {
                spriteButtonCollider.enabled = value;
            }
        }
    }
    protected override void Awake()
    {
        // The colliders are cached before base.Awake, which goes on to WorldButtonBase's material
        // setup.
        m_SpriteButtonCollider = GetComponent<Collider>();
        m_SpriteButton2DCollider = GetComponent<Collider2D>();

        base.Awake();
    }
    protected override void Start()
    {
        base.Start();

        // An assigned defaultSprite overrides what the renderer shows. Without one, the renderer's
        // current sprite becomes the default, and the renderer is looked up on this object if none
        // is assigned.
        if (defaultSprite)
        {
            spriteRenderer.sprite = defaultSprite;
        }
        else
        {
            if (!spriteRenderer)
            {
                spriteRenderer = GetComponent<SpriteRenderer>();
            }

            defaultSprite = spriteRenderer.sprite;
        }
    }
    protected override void OnPressed()
    {
        base.OnPressed();

        if (pressedSprite)
        {
            spriteRenderer.sprite = pressedSprite;
        }

        if (toggleButtonColor)
        {
            SetTextColor(toggleButtonColor.fadedColor);
        }
    }
    protected override void OnRelease()
    {
        base.OnRelease();

        // A release on a disabled button restores the disabled look, not the default one.
        if (Disabled)
        {
            if (disabledSprite)
            {
                spriteRenderer.sprite = disabledSprite;
            }

            if (toggleButtonColor)
            {
                SetTextColor(toggleButtonColor.fadedColor);
            }
        }
        else
        {
            // stayPressed keeps the pressed sprite and faded text after release for a two-state
            // button; otherwise the default sprite and bright text come back.
            if (stayPressed && pressedSprite)
            {
                spriteRenderer.sprite = pressedSprite;
            }

            if (!stayPressed && defaultSprite)
            {
                spriteRenderer.sprite = defaultSprite;
            }

            if (toggleButtonColor && stayPressed)
            {
                SetTextColor(toggleButtonColor.fadedColor);
            }

            if (toggleButtonColor && !stayPressed)
            {
                SetTextColor(toggleButtonColor.brightColor);
            }
        }
    }
    protected override void OnCancel()
    {
        // Returns to the default sprite and bright text whatever Disabled or stayPressed is set
        // to.
        if (defaultSprite)
        {
            spriteRenderer.sprite = defaultSprite;
        }

        if (toggleButtonColor)
        {
            SetTextColor(toggleButtonColor.brightColor);
        }
    }
    protected override Material GetMaterialInstance()
    {
        // This runs from WorldButtonBase.Awake, before Start can look up spriteRenderer, so a
        // material copy needs the field assigned in the inspector. A null result makes FadeColor
        // return early.
        if (spriteRenderer == null) { return null; }

        Material newMaterial = new Material(spriteRenderer.material);

        // Assigning the copy back means color changes affect only this button's renderer.
        spriteRenderer.material = newMaterial;

        return newMaterial;
    }
}
