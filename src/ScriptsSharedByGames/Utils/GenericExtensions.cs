/*
 * Independent extension helpers that share no state. They print lists, arrays and dictionaries as
 * readable text, check membership, add or update entries, and pick random elements. They also read
 * one column from a flat row-major symbol grid and turn enum names into title case. Two helpers
 * fade a SpriteRenderer's alpha: one is driven by DOTween and takes a completion callback, the
 * other is a coroutine that steps once per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace ScriptsSharedByGames.Utils
{
	public static class GenericExtensions
	{
        /// <summary>
        /// Returns "NULL" or "EMPTY" for those cases. Otherwise it joins each item's ToString with
        /// separator and cuts the trailing separator off by its length, so [1, 2] gives "1, 2". The
        /// array overload follows the same rules.
        /// </summary>
        public static string Print<T>(this List<T> list, string separator = ", ")
        {
            if (list == null)
            {
                return "NULL";
            }

            if (list.Count == 0)
            {
                return "EMPTY";
            }

            string ret = string.Empty;
            foreach (var item in list) ret += item + separator;
            if (ret.Length > 0)
            {
                ret = ret.Substring(0, ret.Length - separator.Length);
            }
            return ret;
        }

        public static string Print<T>(this T[] arr, string separator = ", ")
        {
            if (arr == null)
            {
                return "NULL";
            }

            if (arr.Length == 0)
            {
                return "EMPTY";
            }

            string ret = string.Empty;
            foreach (var item in arr) ret += item + separator;
            if (ret.Length > 0)
            {
                ret = ret.Substring(0, ret.Length - separator.Length);
            }
            return ret;
        }

        /// <summary>
        /// Each pair is written as "key -&gt; value" in enumeration order, so {a:1, b:2} gives "a
        /// -&gt; 1, b -&gt; 2".
        /// </summary>
        public static string Print<T, U>(this Dictionary<T, U> dict, string separator = ", ")
        {
            if (dict == null)
            {
                return "NULL";
            }

            if (dict.Keys.Count == 0)
            {
                return "EMPTY";
            }

            string ret = string.Empty;
            foreach (var item in dict) ret += string.Format("{0} -> {1}{2}", item.Key, item.Value, separator);
            if (ret.Length > 0)
            {
                ret = ret.Substring(0, ret.Length - separator.Length);
            }
            return ret;
        }

		/// <summary>
		/// Never replaces anything: it adds item only when no equal item (by Equals) is already
		/// present, and a null list is ignored.
		/// </summary>
		public static void AddOrUpdate<T>(this List<T> list, T item)
		{
			if (list == null)
			{
				return;
			}
			if (!list.Contains(item))
				list.Add(item);
		}

        // Extension method applied to objects of the target type
        public static string F(this string str, params object[] args)
        {
            // We can easily call the string.Format method
            return string.Format(str, args);
        }

		/// <summary>
		/// Reads column colNum from a row-major grid that is bounds.x wide and bounds.y tall. For
		/// example, width 5, 3 rows and colNum 2 pick indices 2, 7 and 12. syms.Length must be
		/// bounds.x × bounds.y and colNum must be below bounds.x.
		/// </summary>
		public static SymbolType[] GetColumnSymbols(this SymbolType[] syms, int colNum, Vector2Int bounds)
		{
			SymbolType[] ret = new SymbolType[bounds.y];
			for (int i = 0, j = 0; i < syms.Length; i += bounds.x, j++)
			{
				ret[j] = syms[i + colNum];
			}

			return ret;
		}

        /// <summary>
        /// Splits ToString on underscores, uppercases each part's first letter and lowercases the
        /// rest, then joins the parts with spaces, so BIG_WIN becomes "Big Win". Doubled
        /// underscores leave empty words.
        /// </summary>
        public static string ConvertToFancyString<GENERICTYPE>(GENERICTYPE targetType)
		{
			var splitBySpaces = targetType.ToString().Split('_');
			for (int i = 0; i < splitBySpaces.Length; i++)
			{
				if (splitBySpaces[i].Length > 0)
				{
					splitBySpaces[i] = char.ToUpper(splitBySpaces[i][0]) + splitBySpaces[i].Substring(1).ToLower();
				}
			}
			return string.Join(" ", splitBySpaces);
		}

		/// <summary>
		/// The integer Range excludes its upper bound, so every index from 0 to Count-1 can be
		/// chosen; an empty list throws.
		/// </summary>
		public static T Random<T>(this List<T> list)
		{
			return list[UnityEngine.Random.Range(0, list.Count)];
		}

		public static T Random<T>(this T[] list)
		{
			return list[UnityEngine.Random.Range(0, list.Length)];
		}

		/// <summary>
		/// False for a null or empty set; otherwise LINQ Contains with default equality decides.
		/// </summary>
		public static bool In<T>(this T item, params T[] items)
		{
			if (items == null || items.Length == 0)
				return false;

			return items.Contains(item);
		}

		public static bool In<T>(this T item, List<T> items)
		{
			if (items == null || items.Count == 0)
				return false;

			return items.Contains(item);
		}

		/// <summary>
		/// Overwrites the value for an existing key and adds a new key otherwise; a null key
		/// throws.
		/// </summary>
		public static void AddOrUpdate<T, U>(this Dictionary<T, U> dict, T key, U value)
		{
			if (dict.ContainsKey(key))
			{
				dict[key] = value;
			}
			else
			{
				dict.Add(key, value);
			}
		}

		/// <summary>
		/// Tweens a captured copy of the alpha and writes it back into the renderer's current
		/// colour on each update, so RGB changes made elsewhere during the fade are kept.
		/// </summary>
		public static void DOFade(this SpriteRenderer spriteRenderer, float endAlphaVal, float time, Action onComplete = null)
		{
			//I WAS SURPRISED THE .DOFade DIDN"T TAKE A DELEGATE FOR THIS... SO THIS WORKS!
			float curAlpha = spriteRenderer.color.a;

			DOTween.To(() => curAlpha, x => curAlpha = x, endAlphaVal, time)
				.OnUpdate(() =>
			{
				Color tmpColor = spriteRenderer.color; tmpColor.a = curAlpha;
				spriteRenderer.color = tmpColor;
			})
				.OnComplete(() =>
				{
					onComplete?.Invoke();
				});
		}

		public static IEnumerator DOFade(this SpriteRenderer spriteRenderer, float endAlphaVal, float time)
		{
			Color col = spriteRenderer.color;
			// Alpha changes by (distance to endAlphaVal) / time every frame, not by Time.deltaTime.
			// Example: from 0 to 1 over 10 gives 0.1 per frame.
			float step = Mathf.Abs(endAlphaVal - col.a) / time;

			// MoveTowards never overshoots, so the exact comparison does end the loop. A time of
			// zero makes the step infinite and finishes the fade in one frame.
			while (col.a != endAlphaVal)
			{
				col.a = Mathf.MoveTowards(col.a, endAlphaVal, step);
				spriteRenderer.color = col;
				yield return null;
			}
		}
	}
}
