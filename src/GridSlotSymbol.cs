/*
 * Drives the symbol through its Animator: the symbol type goes in as the float parameter ID, while
 * appear, pop, hide and expect are triggers. Parameter names are hashed once per instance.
 */
using UnityEngine;

//Extends the base symbol. Custom anims and visuals can be added or modified from here
[RequireComponent(typeof(Animator))]
public class GridSlotSymbol : SpriteSlotSymbolBase
{
    private readonly int idAnimatorString = Animator.StringToHash("ID");
	private readonly int popAnimatorString = Animator.StringToHash("Pop");
	private readonly int hideAnimatorString = Animator.StringToHash("Hide");
	private readonly int expectAnimatorString = Animator.StringToHash("Expect");
	private readonly int appearAnimatorString = Animator.StringToHash("Appear");
	private readonly int animatingAnimatorString = Animator.StringToHash("Animating");
	private readonly int loopAnimationAnimatorString = Animator.StringToHash("LoopAnimation");
	
    [SerializeField] protected Animator animator;

    public Animator Animator => animator;

    protected override void Awake()
    {
        base.Awake();

        if (!animator)
            animator = GetComponent<Animator>();
    }
    
    public override void SetSymbol(SymbolType type)
    {
        Symbol = type;
        // The enum value cast to float selects the symbol in the Animator.
        animator.SetFloat(idAnimatorString, (float) type);
    }

    public override void Appear()
    {
        animator.SetTrigger(appearAnimatorString);
        ResetAnimation();
    }

    public override void AppearRaw()
    {
        animator.SetTrigger(popAnimatorString);
        ResetAnimation();
    }
    
    public override void Hide()
    {
        animator.SetTrigger(hideAnimatorString);
    }

    /// <summary>
    /// The first call turns Animating on; calls while it is already on fire the LoopAnimation
    /// trigger instead. ResetAnimation clears it, and Appear and AppearRaw call that after their
    /// triggers.
    /// </summary>
    public override void TriggerAnimation()
    {
        if (!animator.GetBool(animatingAnimatorString))
        {
            animator.SetBool(animatingAnimatorString, true);
            return;
        }

        animator.SetTrigger(loopAnimationAnimatorString);
    }
    
    public override void Expect()
    {
        animator.SetTrigger(expectAnimatorString);
    }

    public override void ResetAnimation()
    {
        animator.SetBool(animatingAnimatorString, false);
    }
}
