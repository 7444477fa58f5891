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
    /// An item picked at random with UnityEngine.Random; the default value when the list is empty.
    /// </summary>
    public static T GetRandom<T>(this IList<T> source)
    {
        return source.Count == 0 ? default : source[UnityEngine.Random.Range(0, source.Count)];
    }
}
