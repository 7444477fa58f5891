/*
 * Holds serializable per-character transform settings for the text modifiers: position, scale and
 * skew offsets with pivots, a strength and an on/off switch. Two subclasses decide through
 * InsideRange which character indices a setting covers. One uses a fixed index range; the other
 * uses every occurrence of a substring, which Validate must first find in the current text.
 * UITextComponentModifierSettings groups lists of both kinds with global values. Each class has a
 * copy constructor, so a full settings set can be duplicated without sharing entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TMModifier
{
    [Serializable]
    public abstract class ModifierSettingsBase
    {
        public float effectAmount = 1;
        public bool enable = true;

        public Vector2 scaleOffset;
        public float scalePivotX;
        public float scalePivotY;
        public Vector2 skewOffset;
        public float skewPivotX;
        public float skewPivotY;
        public Vector2 positionOffset;

        /// <summary>
        /// Pivots arrive as Vector2 but are stored as separate X and Y floats.
        /// </summary>
        public ModifierSettingsBase(Vector2 positionOffset, Vector2 scaleOffset, Vector2 scalePivot, Vector2 skewOffset, Vector2 skewPivot, float effectAmount = 1, bool enable = true) {
            this.positionOffset = positionOffset;
            this.scaleOffset = scaleOffset;
            this.scalePivotX = scalePivot.x;
            this.scalePivotY = scalePivot.y;
            this.skewOffset = skewOffset;
            this.skewPivotX = skewPivot.x;
            this.skewPivotY = skewPivot.y;
            this.effectAmount     = effectAmount;
            this.enable           = enable;
        }
        /// <summary>
        /// Tells whether the character at the given index is affected by this setting.
        /// </summary>
        public abstract bool InsideRange(int index);
    }

    [Serializable]
    public class RangeModifierSettings : ModifierSettingsBase
    {
        /// <summary>
        /// The setters and main constructor clamp negatives to 0, so -3 becomes 0; the copy
        /// constructor takes the source's already clamped fields directly.
        /// </summary>
        public int Index
        {
            get => index;
            set
            {
                index = Mathf.Max(value, 0);
            }
        }
        public int Length
        {
            get => length;
            set
            {
                length = Mathf.Max(value, 0);
            }
        }

        [SerializeField]
        int index;
        [SerializeField]
        int length;

        public RangeModifierSettings(
            int index = 0,
            int length = 1, 
            Vector2 positionOffset = new Vector2(), 
            Vector2 scaleOffset = new Vector2(), 
            Vector2 scalePivot = new Vector2(), 
            Vector2 skewOffset = new Vector2(), 
            Vector2 skewPivot = new Vector2(), 
            float effectAmount = 1, 
            bool enable = true) : base(positionOffset, scaleOffset, scalePivot, skewOffset, skewPivot, effectAmount, enable)
        {
            this.index = Mathf.Max(index, 0);
            this.length = Mathf.Max(length, 0);
        }

        public RangeModifierSettings(RangeModifierSettings source) : base(
                source.positionOffset, 
                source.scaleOffset, 
                new Vector2(source.scalePivotX,source.scalePivotY), 
                source.skewOffset, 
                new Vector2(source.skewPivotX, source.skewPivotY), 
                source.effectAmount, 
                source.enable)
        {
            index = source.index;
            length = source.length;
        }

        /// <summary>
        /// Covers the half-open range from index up to index + length, so index 2 with length 3
        /// covers 2, 3 and 4, and length 0 covers nothing.
        /// </summary>
        public override bool InsideRange(int index) => index >= this.index && index < this.index + length;
    }

    [Serializable]
    public class TextModifierSettings : ModifierSettingsBase
    {
        public TextModifierSettings(
            string character,
            Vector2 positionOffset = new Vector2(), 
            Vector2 scaleOffset = new Vector2(), 
            Vector2 scalePivot = new Vector2(), 
            Vector2 skewOffset = new Vector2(), 
            Vector2 skewPivot = new Vector2(), 
            float effectAmount = 1, 
            bool enable = true) : base(positionOffset, scaleOffset, scalePivot, skewOffset, skewPivot, effectAmount, enable) {
            this.text = character;
        }

        /// <summary>
        /// Only the text is copied; the occurrence list starts empty and isValid false, so Validate
        /// must run on the copy before InsideRange can match.
        /// </summary>
        public TextModifierSettings(TextModifierSettings source): base(
                source.positionOffset, 
                source.scaleOffset, 
                new Vector2(source.scalePivotX, source.scalePivotY),
                source.skewOffset, 
                new Vector2(source.skewPivotX,source.skewPivotY), 
                source.effectAmount, 
                source.enable) {
            text = source.text;
        }

        [HideInInspector] [SerializeField] string text;
        [HideInInspector] [SerializeField] bool isValid;
        /// <summary>
        /// Requires both a successful Validate and a non-empty text.
        /// </summary>
        public bool IsValid => isValid && !string.IsNullOrEmpty(text);

        /// <summary>
        /// Start index of each match, filled by Validate; it carries no serialization attribute, so
        /// it holds matches only after Validate runs.
        /// </summary>
        List<int> indexesOfAllOccurrences = new List<int>();

        /// <summary>
        /// Stores the list AllIndexesOf returns for text in source; the setting is valid only when
        /// that list has at least one entry, and an empty text is always invalid.
        /// </summary>
        public void Validate(string source)
        {
            if (text.Length > 0)
            {
                indexesOfAllOccurrences = source.AllIndexesOf(text);
                isValid = indexesOfAllOccurrences.Count > 0;
            }
            else {
                isValid = false;
            }
        }

        public override bool InsideRange(int index)
        {
            for (int i = 0; i < indexesOfAllOccurrences.Count; i++) {
                int targetIndex = indexesOfAllOccurrences[i];
                // Each match spans text.Length characters from its start, e.g. "ab" found at 3
                // covers 3 and 4; matches are checked one after another.
                if(index >= targetIndex && index <= targetIndex + text.Length - 1)
                {
                    return true;
                }
            }
            return false;
        }

        public string Text
        {
            get => text;
            set => text = value;
        }
    }

    [Serializable]
    public class UITextComponentModifierSettings
    {
        public List<TextModifierSettings> textModifierSettingsList = new List<TextModifierSettings>();
        public List<RangeModifierSettings> rangeModifierSettingsList = new List<RangeModifierSettings>();

        public float globalAmount;

        public Vector2 globalPosition;
        public Vector2 globalScale;
        public Vector2 globalSkew;

        public float baseFontSize;

        public UITextComponentModifierSettings() { }
        /// <summary>
        /// Copies the global values and builds new copies of each settings entry, so edits to the
        /// copy never touch the source's entries.
        /// </summary>
        public UITextComponentModifierSettings(UITextComponentModifierSettings source)
        {
            globalAmount = source.globalAmount;
            globalPosition = source.globalPosition;
            globalScale = source.globalScale;
            globalSkew = source.globalSkew;
            baseFontSize = source.baseFontSize;

            for (int i = 0; i < source.textModifierSettingsList.Count; i++) {
                textModifierSettingsList.Add(new TextModifierSettings(source.textModifierSettingsList[i])); 
            }

            for (int i = 0; i < source.rangeModifierSettingsList.Count; i++) {
                rangeModifierSettingsList.Add(new RangeModifierSettings(source.rangeModifierSettingsList[i]));
            }
        }


    }
}
