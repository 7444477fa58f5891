/*
 * Lets callers place the bondaries transform in world space and make the golden powder particles
 * emit from a given skinned mesh.
 */
using UnityEngine;

public class PrizeRevealVFX : GroupOfEvents
{
    [SerializeField] private Transform bondaries;
    [SerializeField] private ParticleSystem goldenPowderParticleSystem;

    public void SetBoudariesWoldPosition(Vector3 pos)
    {
        bondaries.position = pos;
    }

    public void SetGoldenPowderSkinnedMesh(SkinnedMeshRenderer skinnedMeshRenderer)
    {
        var shape = goldenPowderParticleSystem.shape;
        shape.skinnedMeshRenderer = skinnedMeshRenderer;
    }
}
