using UnityEngine;

public static class Extensions_Physics
{
    public static void AddExplosionForce (this Rigidbody2D rb, float explosionForce, Vector2 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode2D mode = ForceMode2D.Force)
    {
        Vector2 explosionDir = rb.position - explosionPosition;
        float explosionDistance = explosionDir.magnitude;

        if (upwardsModifier == 0)
            explosionDir /= explosionDistance;
        else
        {
            explosionDir.y += upwardsModifier;
            explosionDir.Normalize ();
        }

        // Mathf.Lerp clamps t, so force falls off linearly over explosionRadius: a quarter of the radius away gives 75% of
        // explosionForce, and the radius or more gives none.
        rb.AddForce (Mathf.Lerp (0, explosionForce, 1f - (explosionDistance / explosionRadius)) * explosionDir, mode);
    }
}
