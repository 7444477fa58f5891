// Stand-in for Spine's Spine.Unity.SkeletonRenderer (rest): the MeshRenderer it would draw with, which it requires on its object.
using UnityEngine;

namespace Spine.Unity
{
    [RequireComponent(typeof(MeshRenderer))]
    public partial class SkeletonRenderer
    {
        public MeshRenderer meshRenderer => GetComponent<MeshRenderer>();
    }
}
