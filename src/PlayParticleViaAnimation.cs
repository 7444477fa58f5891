/*
 * Keeps this object's ParticleSystem playing while playParticle is true and stopped while it is
 * false. It checks every frame, also in edit mode, so setting the field from an animation starts
 * and stops the effect.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PlayParticleViaAnimation : MonoBehaviour {

    public bool playParticle;
    ParticleSystem thisParticleSystem;
	// Use this for initialization
	void Start () {
        thisParticleSystem = GetComponent<ParticleSystem>();

    }
	
	// Update is called once per frame
	void Update () {

        if (thisParticleSystem != null)
        {
            if (!thisParticleSystem.isPlaying && playParticle)
            {
                thisParticleSystem.Play();
            }
            else if (thisParticleSystem.isPlaying && !playParticle)
            {
                thisParticleSystem.Stop();
            }
        }
        else
        {
            // Retried every frame until found, with the error logged on each frame the component
            // is missing.
            thisParticleSystem = GetComponent<ParticleSystem>();

            if (thisParticleSystem == null)
            {
                Debug.LogError("No particle system component in this object. Add a particle system to this object.");
            }
        }
	}
}
