using UnityEngine;

using UnityEngine.UI;


using _Core._Scripts.Utility;



public class OperatorSideMenu : MonoBehaviour

{
	[SerializeField] Animator anim;

	/// <summary>

	/// Description: Displays with animation the side menu bar

	/// </summary>
	public void Show()
	{
		// Skipped when the animator is missing or inactive, so an inactive menu does not get its
		// Show flag set.
		if (anim != null && anim.isActiveAndEnabled) anim.SetBool("Show", true);
	}

	/// <summary>

	/// Description: Hides with animation the side menu bar

	/// </summary>
	public void Hide()
	{
		if (anim != null && anim.isActiveAndEnabled) anim.SetBool("Show", false);
	}




}
