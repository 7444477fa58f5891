/*
 * Image-based button that swaps the Image's sprite, and its colour when useTinging is set, on
 * press, release, cancel and disable changes. A state whose sprite is unset leaves the current
 * sprite as it is. Interactable is tied to the Image's raycastTarget, and the image setters pass
 * their changes on to a slave that is also an ImageButton.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageButton : WorldButtonBase
{
    [Header("IMAGE BUTTON")]
    [Space]

    [Header("General image state")]
    [SerializeField]
    public Image img;
    [SerializeField]
    private Sprite defaultSprite;
    [SerializeField]
    private Sprite pressedSprite;
    [SerializeField]
    private Sprite disabledSprite;

    [Header("Tinting")]
    [SerializeField]
    private bool useTinging;
    [SerializeField]
    private Color defaultColor = Color.white;
    [SerializeField]
    private Color pressedColor = Color.gray;
    [SerializeField]
    private Color disabledColor = Color.gray;

    public override bool Disabled
    {
        get { return base.Disabled; }
        set
        {
            // Visuals are updated on every set, even when the value is unchanged, before the base
            // setter decides whether the state really changed.
            if (value)
            {
                if (disabledSprite)
                {
                    this.img.sprite = this.disabledSprite;
                }

                if (useTinging)
                {
                    this.img.color = disabledColor;
                }
            }
            else
            {
                if (defaultSprite)
                {
                    this.img.sprite = this.defaultSprite;
                }

                if (useTinging)
                {
                    this.img.color = defaultColor;
                }
            }

            base.Disabled = value;
        }
    }

    public override bool Interactable
    {
        get
        {
            // Both the stored flag and raycastTarget must be true, and img has to be assigned for
            // this to be read.
            return base.Interactable && this.img.raycastTarget;
        }
        set
        {
            // The chained assignment sets raycastTarget first, then the base flag and, through it,
            // the slave.
            base.Interactable = this.img.raycastTarget = value;
        }
    }

    protected override void Start()
    {
        base.Start();
        if (this.img)
        {
            if (defaultSprite)
            {
                this.img.sprite = this.defaultSprite;
            }
            else
            {
                // Without an assigned default sprite, the Image's current sprite becomes the
                // default that release and cancel restore.
                this.defaultSprite = this.img.sprite;
            }
            if (useTinging)
            {
                this.img.color = this.defaultColor;
            }
        }
    }

    protected override Material GetMaterialInstance()
    {
        if (img == null)
        {
            return null;
        }

        // Each call makes a new copy of the current material and assigns it, so repeated calls
        // replace the Image's material every time.
        var material = new Material(img.material);
        img.material = material;

        return material;
    }

    protected override void OnPressed()
    {
        base.OnPressed();
        if (pressedSprite)
        {
            this.img.sprite = this.pressedSprite;
        }
        if (useTinging)
        {
            this.img.color = this.pressedColor;
        }
    }

    public void SetImageAlpha(float alpha)
    {
        img?.SetAlpha(alpha);

        if (this.slaveButton != null)
        {
            (this.slaveButton as ImageButton)?.SetImageAlpha(alpha);
        }
    }

    public void SetImageColor(Color color)
    {
        img?.SetColor(color);

        if (this.slaveButton != null)
        {
            (this.slaveButton as ImageButton)?.SetImageColor(color);
        }
    }

    protected override void OnRelease()
    {
        base.OnRelease();

        // Release restores the disabled look if the button was disabled during the press, and the
        // default look otherwise.
        if (Disabled)
        {
            if (disabledSprite)
            {
                this.img.sprite = this.disabledSprite;
            }
            if (useTinging)
            {
                this.img.color = this.disabledColor;
            }
        }
        else
        {
            if (defaultSprite)
            {
                this.img.sprite = this.defaultSprite;
            }
            if (useTinging)
            {
                this.img.color = this.defaultColor;
            }
        }
    }

    protected override void OnCancel()
    {
        base.OnCancel();
        // Cancel always returns to the default look, whatever the Disabled state.
        if (defaultSprite)
        {
            this.img.sprite = this.defaultSprite;
        }
        if (useTinging)
        {
            this.img.color = this.defaultColor;
        }
    }

    /// <summary>
    /// With changeDefaultSprite false only the shown sprite changes, and the next release or cancel
    /// puts the default back. The same call is repeated on an ImageButton slave.
    /// </summary>
    public void SetSprite(Sprite sprite, bool changeDefaultSprite = true)
    {
        this.img.sprite = sprite;

        if (changeDefaultSprite)
        {
            this.defaultSprite = sprite;
        }

        (this.slaveButton as ImageButton)?.SetSprite(sprite, changeDefaultSprite);
    }
}
