/*
 * On receiving, waits for a physics step and then pushes every listed body away from the origin
 * with a random impulse.
 */
using System.Collections;
using UnityEngine;

public class AddForce_2D_Explosive : Receiver_Generic
{
	public Vector2 explosion_Radius = new Vector2(1,9);
	public Vector2 explosion_force = new Vector2(3, 27);

	public Rigidbody2D[] bodies;
	public Transform    explosion_Origin;

	[SerializeField, HideInInspector] int bodies_Amount;

    protected override bool After_Receiving(Sender_Generic sender, Data_Generic data)
    {
        Explode();
        return base.After_Receiving(sender, data);
    }

    public void Explode()
	{	
		// Coroutines can't start on an inactive object, so the call does nothing then.
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		
		// A new explosion cancels one that is still waiting for its physics step.
		StopAllCoroutines();
		StartCoroutine(ApplyForce());
	}

	public void SetBodies(Rigidbody2D[] bodies)
    {
		this.bodies = bodies;
    }

	IEnumerator ApplyForce()
	{
		yield return new WaitForFixedUpdate();
		int length = bodies.Length;

		for (int i = 0; i < length; i++)
		{
			// Each body draws its own force and radius from the x..y ranges, for example force 3
			// to 27.
			Extensions_Physics.AddExplosionForce(bodies[i], Random.Range(explosion_force.x, explosion_force.y), explosion_Origin.position, Random.Range(explosion_Radius.x, explosion_Radius.y), 0f, ForceMode2D.Impulse);
		}
	}
}
