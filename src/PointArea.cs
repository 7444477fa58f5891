/*
 * Gives positions derived from a set of transform points: their average as a center, and a random
 * point between them.
 */
using UnityEngine;

public class PointArea : MonoBehaviour
{
    #region Variables

    #region References

    [SerializeField] private Transform[] points;

    #endregion

    #endregion

    #region Properties

    public Vector3 CenterPosition
    {
        get
        {
            // An empty set yields the origin for both properties.
            if (points.Length == 0) return Vector3.zero;

            Vector3 accumulatedPosition = Vector3.zero;
            for (int i = 0; i < points.Length; i++)
            {
                accumulatedPosition += points[i].position;
            }

            accumulatedPosition /= points.Length;
            return accumulatedPosition;
        }
    }

    public Vector3 RandomPosition
    {
        get
        {
            if (points.Length == 0) return Vector3.zero;
            if (points.Length == 1) return points[0].position;

            // The random point chains lerps. With points A, B and C, it blends A toward B by r1,
            // then that result toward C by r2. The result stays inside the points' hull, but later
            // points carry more weight; C averages one half, while A averages one quarter.
            Vector3 lastRandom = points[0].position;
            for (int i = 1; i < points.Length; i++)
            {
                lastRandom = Vector3.Lerp(lastRandom, points[i].position, Random.Range(0f, 1f));
            }

            return lastRandom;
        }
    }

    #endregion
}
