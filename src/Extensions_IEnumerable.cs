using System;
using System.Collections;
using System.Collections.Generic;

public static class Extensions_IEnumerable
{
    /// <summary>
    /// Deferred: action runs only as results are enumerated, once per pass.
    /// </summary>
    public static IEnumerable<T> Map<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (T item in source)
        {
            action?.Invoke(item);
            yield return item;
        }
    }

    /// <summary>
    /// A random element; the list must not be empty.
    /// </summary>
    public static T GetRandom<T>(this IList<T> source)
    {
        return source[UnityEngine.Random.Range(0, source.Count)];
    }

    /// <summary>
    /// Puts the elements in a random order, in place (Fisher-Yates).
    /// </summary>
    public static void Shuffle<T>(this IList<T> source)
    {
        for (int i = source.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T swap = source[i];
            source[i] = source[j];
            source[j] = swap;
        }
    }
}
