// Stand-in for Spine's Spine.Unity.SpineAnimation: marks a string field as an animation name for the inspector (editor only; does nothing here).
using UnityEngine;

namespace Spine.Unity
{
    public class SpineAnimation : PropertyAttribute
    {
    }
}
