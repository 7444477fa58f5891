namespace Slot.ELNEVIA
{
	using UnityEngine;

#if UNITY_EDITOR
	using UnityEditor;
#endif

	[ExecuteInEditMode]
	public class FG2Slot_ExtendedPlaysWildTrail : MonoBehaviour
	{
        public SpriteRenderer WaterSpriteRenderer;
        public SpriteRenderer FishSpriteRenderer;
        public Animator FishAnimator;
    }
}
