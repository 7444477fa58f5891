/*
 * Rewrites the quads of a UI text mesh so each character can be moved, scaled and skewed. Per
 * character, ModifyMesh sums the values of the range modifiers and text modifiers that cover it.
 * It then applies per-character scale, global scale, skew and a position offset, all weighted by
 * GlobalAmount. Subclasses supply the text, the font size, the vertex order of one quad and a
 * loop-bound offset. Global property setters rebuild the mesh immediately, while the add, remove
 * and settings methods only mark it dirty. Settings can be replaced or appended from another
 * settings object or from JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;

namespace TMModifier
{
    public abstract class UITextComponentModifierBase : BaseMeshEffect
    {
        /// <summary>
        /// Each character is one quad of four vertices.
        /// </summary>
        private const int VERTICES_PER_INDEX = 4;

        [SerializeField]
        private UITextComponentModifierSettings m_GlobalSettings;
        protected abstract string text { get; }
        protected abstract float fontSize { get; }
        /// <summary>
        /// Text seen at the last mesh modification. A change triggers revalidation of the text
        /// modifiers.
        /// </summary>
        protected string lastTextValue;
        /// <summary>
        /// Reused buffer for the mesh's vertices, cleared on every ModifyMesh.
        /// </summary>
        private List<UIVertex> vertexList = new List<UIVertex>();

        /// <summary>
        /// Copies the serialized global fields into the settings object before returning it, so the
        /// result (for example, for SettingsToJson) carries current values. SetSettings performs
        /// the reverse copy.
        /// </summary>
        public UITextComponentModifierSettings GlobalSettings
        {
            get
            {
                m_GlobalSettings.globalAmount = GlobalAmount;
                m_GlobalSettings.globalPosition = GlobalPosition;
                m_GlobalSettings.globalScale = GlobalScale;
                m_GlobalSettings.globalSkew = GlobalSkew;
                m_GlobalSettings.baseFontSize = BaseFontSize;
                return m_GlobalSettings;
            }
        }
        /// <summary>
        /// Creates an empty settings object on first access, so callers get a list even before
        /// Awake runs.
        /// </summary>
        public List<TextModifierSettings> TextModifierSettingsList
        {
            get
            {
                if (m_GlobalSettings == null)
                {
                    m_GlobalSettings = new UITextComponentModifierSettings();
                }
                return m_GlobalSettings.textModifierSettingsList;
            }
        }
        public List<RangeModifierSettings> RangeModifierSettingsList
        {
            get
            {
                if (m_GlobalSettings == null)
                {
                    m_GlobalSettings = new UITextComponentModifierSettings();
                }
                return m_GlobalSettings.rangeModifierSettingsList;
            }
        }

        /// <summary>
        /// Added to the loop bound in ModifyMesh. With 12 vertices, an offset of 0 lets i take 0
        /// and 4, while an offset of 1 to 4 also lets it reach 8.
        /// </summary>
        protected virtual int forLoopIndexOffset
        {
            get { return 0; }
        }

        /// <summary>
        /// Multiplies every effect; at 0, ModifyMesh leaves the mesh untouched.
        /// </summary>
        [SerializeField]
        private float m_GlobalAmount = 1f;
        public float GlobalAmount
        {
            get { return m_GlobalAmount; }
            set
            {
                m_GlobalAmount = value;
                ForceUpdateMesh();
            }
        }
        [SerializeField]
        private Vector2 m_GlobalPosition = Vector2.zero;
        public Vector2 GlobalPosition
        {
            get { return m_GlobalPosition; }
            set
            {
                m_GlobalPosition = value;
                ForceUpdateMesh();
            }
        }
        [SerializeField]
        private Vector2 m_GlobalScale = Vector2.zero;
        public Vector2 GlobalScale
        {
            get { return m_GlobalScale; }
            set
            {
                m_GlobalScale = value;
                ForceUpdateMesh();
            }
        }
        [SerializeField]
        private Vector2 m_GlobalSkew = Vector2.zero;
        public Vector2 GlobalSkew
        {
            get { return m_GlobalSkew; }
            set
            {
                m_GlobalSkew = value;
                ForceUpdateMesh();
            }
        }
        /// <summary>
        /// Font size at which position offsets apply unscaled.
        /// </summary>
        [SerializeField]
        private float m_BaseFontSize = 25f;
        public float BaseFontSize
        {
            get { return m_BaseFontSize; }
            set
            {
                m_BaseFontSize = value;
                ForceUpdateMesh();
            }
        }

        /// <summary>
        /// Marks the vertices dirty and rebuilds right away, so a setter's change shows without
        /// waiting for the canvas update.
        /// </summary>
        private void ForceUpdateMesh()
        {
            SetVerticesDirty();
            graphic.Rebuild(CanvasUpdate.PreRender);
        }

        protected override void Awake()
        {
            if (m_GlobalSettings == null)
            {
                m_GlobalSettings = new UITextComponentModifierSettings();
            }
        }

        /// <summary>
        /// Validation runs before base.OnEnable so the rebuild it triggers sees validated
        /// modifiers.
        /// </summary>
        protected override void OnEnable()
        {
            if (m_GlobalSettings == null)
            {
                m_GlobalSettings = new UITextComponentModifierSettings();
            }

            InternalValidateTextModifierSettings();
            base.OnEnable();
        }

        public void ValidateTextModifierSettings()
        {
            InternalValidateTextModifierSettings();
            ForceUpdateMesh();
        }

        /// <summary>
        /// Lets each text modifier check itself against the current text. Its IsValid flag later
        /// decides whether it is applied.
        /// </summary>
        private void InternalValidateTextModifierSettings()
        {
            for (int i = 0; i < TextModifierSettingsList.Count; i++)
            {
                TextModifierSettingsList[i].Validate(text);
            }
        }

        protected abstract (UIVertex v2, UIVertex v3, UIVertex v1, UIVertex v4) GetFourVertex(List<UIVertex> vertexList, int index);

        /// <summary>
        /// Copies the vertices out, adjusts each quad, and writes its four vertices back into their
        /// original slots.
        /// </summary>
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive() || text.Length == 0 || GlobalAmount == 0f)
            {
                return;
            }

            // Text modifiers are validated against the text, so a changed text needs revalidation
            // before they are used.
            if (!string.Equals(lastTextValue, text))
            {
                InternalValidateTextModifierSettings();
                lastTextValue = text;
            }

            UIVertex vertex = new UIVertex();

            vertexList.Clear();
            for (int i = 0; i < vh.currentVertCount; i++)
            {
                vh.PopulateUIVertex(ref vertex, i);
                vertexList.Add(vertex);
            }

            // Character index, kept apart from i because whitespace is skipped here without
            // consuming a quad.
            int textIndex = 0;
            for (int i = 0; i < vertexList.Count - VERTICES_PER_INDEX + forLoopIndexOffset; i += VERTICES_PER_INDEX)
            {
                Vector2 scalePivot = Vector2.zero;
                Vector2 scaleOffset = Vector2.zero;
                Vector2 skewPivot = Vector2.zero;
                Vector2 skewOffset = Vector2.zero;
                Vector3 positionOffset = GlobalPosition;

                // Adds one modifier's values, weighted by its effectAmount. Scale offset is halved
                // because it later moves each of two opposite edges: a scaleOffset.y of 1 on a
                // 20-unit-tall quad with pivot 0 moves the top up 10 and the bottom down 10.
                void ApplyMofifierValues(ModifierSettingsBase modifierSettings)
                {
                    scalePivot += new Vector2(modifierSettings.scalePivotX, modifierSettings.scalePivotY) * modifierSettings.effectAmount;
                    scaleOffset += modifierSettings.scaleOffset * 0.5f * modifierSettings.effectAmount;
                    skewPivot += new Vector2(modifierSettings.skewPivotX, modifierSettings.skewPivotY) * modifierSettings.effectAmount;
                    skewOffset += modifierSettings.skewOffset * modifierSettings.effectAmount;
                    positionOffset += (modifierSettings.positionOffset * modifierSettings.effectAmount).ToVector3();
                }

                // Past the end of the text, a quad still gets the global position, scale and skew,
                // but no per-character modifiers.
                if (textIndex < text.Length)
                {
                    // Skips a run of whitespace, stopping at the last character so text[textIndex]
                    // stays in range.
                    if (Char.IsWhiteSpace(text[textIndex]))
                    {
                        while (Char.IsWhiteSpace(text[textIndex]) && textIndex < text.Length - 1)
                        {
                            textIndex++;
                        }
                    }

                    // Range modifiers apply first, then text modifiers, and all matching ones add
                    // up.
                    for (int j = 0; j < RangeModifierSettingsList.Count; j++)
                    {
                        RangeModifierSettings range = RangeModifierSettingsList[j];
                        if (range.enable && range.InsideRange(textIndex))
                        {
                            ApplyMofifierValues(range);
                        }

                    }
                    for (int j = 0; j < TextModifierSettingsList.Count; j++)
                    {
                        TextModifierSettings item = TextModifierSettingsList[j];

                        // Text modifiers also need IsValid, which is set by validation against the
                        // current text.
                        if (item.IsValid && item.enable && item.InsideRange(textIndex))
                        {
                            ApplyMofifierValues(item);
                        }
                    }

                    textIndex++;
                }

                // As used below, v3 and v1 form the top edge and v2 and v4 the bottom; v3 and v2
                // form the left edge and v1 and v4 the right.
                var (v2, v3, v1, v4) = GetFourVertex(vertexList, i);

                //上边点垂直运算
                float yAmount = Mathf.Abs(v3.position.y - v2.position.y) - scalePivot.y;
                // scalePivot.y splits the growth between edges: a pivot of 1 doubles the top shift
                // and cancels the bottom one, and -1 does the reverse.
                float y2Offset = (scaleOffset.y * yAmount) * (1 + scalePivot.y) * GlobalAmount;
                float y1Offset = (scaleOffset.y * yAmount) * (1 - scalePivot.y) * GlobalAmount;

                v3.position.y += y2Offset;
                v1.position.y += y2Offset;
                v2.position.y -= y1Offset;
                v4.position.y -= y1Offset;

                // Global scale works on the height left after the per-character scale.
                yAmount = Mathf.Abs(v3.position.y - v2.position.y) - scalePivot.y;
                float yOffset = GlobalScale.y * yAmount * GlobalAmount;

                v3.position.y += yOffset;
                v1.position.y += yOffset;
                v2.position.y -= yOffset;
                v4.position.y -= yOffset;
                //上边点垂直运算结束

                //左右边点水平运算
                float xAmount = Mathf.Abs(v3.position.x - v1.position.x) - scalePivot.x;
                // Same split for width: the left edge is weighted by (1 + scalePivot.x) and the
                // right by (1 - scalePivot.x).
                float x1Offset = (scaleOffset.x * xAmount) * (1 + scalePivot.x) * GlobalAmount;
                float x2Offset = (scaleOffset.x * xAmount) * (1 - scalePivot.x) * GlobalAmount;

                v3.position.x -= x1Offset;
                v1.position.x += x2Offset;
                v2.position.x -= x1Offset;
                v4.position.x += x2Offset;

                xAmount = Mathf.Abs(v3.position.x - v1.position.x) - scalePivot.x;
                float xOffset = GlobalScale.x * xAmount * GlobalAmount;

                v3.position.x -= xOffset;
                v1.position.x += xOffset;
                v2.position.x -= xOffset;
                v4.position.x += xOffset;
                //左右边点水平运算结束

                xAmount = Mathf.Abs(v3.position.x - v1.position.x);
                // Skew uses the final width and height after both scalings.
                yAmount = Mathf.Abs(v3.position.y - v2.position.y);

                //倾斜运算
                float xSkewAmount = (skewOffset.x + m_GlobalSkew.x) * fontSize * yAmount * GlobalAmount * 0.005f;
                float x1Skew = xSkewAmount * (1 + skewPivot.y);
                float x2Skew = xSkewAmount * (1 - skewPivot.y);
                float ySkewAmount = ((skewOffset.y + m_GlobalSkew.y) * fontSize * xAmount) * GlobalAmount * 0.005f;
                float y1Skew = ySkewAmount * (1 + skewPivot.x);
                float y2Skew = ySkewAmount * (1 - skewPivot.x);

                v3.position.x += x1Skew;
                v1.position.x += x1Skew;
                v2.position.x -= x2Skew;
                v4.position.x -= x2Skew;
                v3.position.y += y1Skew;
                v2.position.y += y1Skew;
                v1.position.y -= y2Skew;
                v4.position.y -= y2Skew;

                // Position offsets follow font size: fontSize 50 with a base of 25 doubles them.
                float sizeMultiplier = fontSize / m_BaseFontSize;

                v3.position += positionOffset * GlobalAmount * sizeMultiplier;
                v1.position += positionOffset * GlobalAmount * sizeMultiplier;
                v2.position += positionOffset * GlobalAmount * sizeMultiplier;
                v4.position += positionOffset * GlobalAmount * sizeMultiplier;

                // Written back in the same slot order that GetFourVertex read them.
                vh.SetUIVertex(v2, i);
                vh.SetUIVertex(v3, i + 1);
                vh.SetUIVertex(v1, i + 2);
                vh.SetUIVertex(v4, i + 3);
            }
        }

        /// <summary>
        /// atIndex is clamped to -1..Count-1. A value of -1 or below appends, and a value past the
        /// end inserts before the last item; for example, with Count 3, atIndex 10 inserts at 2. An
        /// empty list always appends.
        /// </summary>
        public void AddTextModifier(TextModifierSettings setting, int atIndex = -1)
        {
            atIndex = Mathf.Clamp(atIndex, -1, TextModifierSettingsList.Count - 1);

            if (atIndex == -1)
            {
                TextModifierSettingsList.Add(setting);
            }
            else
            {
                TextModifierSettingsList.Insert(atIndex, setting);
            }

            InternalValidateTextModifierSettings();
            SetVerticesDirty();
        }

        public TextModifierSettings AddTextModifier(string text, Vector2 positionOffset, Vector2 scaleOffset, Vector2 scalePivot, Vector2 skewOffset, Vector2 skewPivot, float effectAmount, int atIndex = -1)
        {
            TextModifierSettings settings = new TextModifierSettings(text, positionOffset, scaleOffset, scalePivot, skewOffset, skewPivot, effectAmount, true);
            atIndex = Mathf.Clamp(atIndex, -1, TextModifierSettingsList.Count - 1);

            if (atIndex == -1)
            {
                TextModifierSettingsList.Add(settings);
            }
            else
            {
                TextModifierSettingsList.Insert(atIndex, settings);

            }

            InternalValidateTextModifierSettings();
            SetVerticesDirty();

            return settings;
        }

        /// <summary>
        /// Unlike text modifiers, range modifiers are not revalidated here; only the mesh is marked
        /// dirty.
        /// </summary>
        public void AddRangeModifier(RangeModifierSettings setting, int atIndex = -1)
        {
            atIndex = Mathf.Clamp(atIndex, -1, RangeModifierSettingsList.Count - 1);

            if (atIndex == -1)
            {
                RangeModifierSettingsList.Add(setting);
            }
            else
            {
                RangeModifierSettingsList.Insert(atIndex, setting);
            }

            SetVerticesDirty();
        }

        public RangeModifierSettings AddRangeModifier(int index, int length, Vector2 positionOffset, Vector2 scaleOffset, Vector2 scalePivot, Vector2 skewOffset, Vector2 skewPivot, float effectAmount, int atIndex = -1)
        {
            RangeModifierSettings settings = new RangeModifierSettings(index, length, positionOffset, scaleOffset, scalePivot, skewOffset, skewPivot, effectAmount, true);
            atIndex = Mathf.Clamp(atIndex, -1, RangeModifierSettingsList.Count - 1);

            if (atIndex == -1)
            {
                RangeModifierSettingsList.Add(settings);
            }
            else
            {
                RangeModifierSettingsList.Insert(atIndex, settings);
            }

            SetVerticesDirty();

            return settings;
        }

        public void RemoveAllTextModifiersWith(string text)
        {
            TextModifierSettingsList.RemoveAll(item => item.Text == text.Truncate(1));
            SetVerticesDirty();
        }

        /// <summary>
        /// Matches entries whose Index equals startIndex and whose Length equals endIndex.
        /// </summary>
        public void RemoveAllRangeModifiersWith(int startIndex, int endIndex)
        {
            RangeModifierSettingsList.RemoveAll(item => item.Index == startIndex && item.Length == endIndex);
            SetVerticesDirty();
        }

        public List<TextModifierSettings> GetAllTextModifiersWith(string text)
        {
            return TextModifierSettingsList.Where(item => item.Text == text.Truncate(1)).ToList();
        }

        public List<RangeModifierSettings> GetAllRangeModifiersWith(int startIndex, int endIndex)
        {
            return RangeModifierSettingsList.Where(item => item.Index == startIndex && item.Length == endIndex).ToList();
        }

        /// <summary>
        /// Returns a line of C# source that declares the JSON as a verbatim string, with every
        /// quote doubled as such a literal requires.
        /// </summary>
        public static string SettingsToJson(UITextComponentModifierSettings source)
        {
            return "string json = @\"" + JsonUtility.ToJson(source).Replace("\"", "\"\"") + "\";";
        }
        /// <summary>
        /// Collapses doubled quotes back to single ones before parsing with JsonUtility.
        /// </summary>
        public static UITextComponentModifierSettings JsonSettingsToObject(string jsonSettings)
        {
            jsonSettings = jsonSettings.Replace("\"\"", "\"");
            return JsonUtility.FromJson<UITextComponentModifierSettings>(jsonSettings);
        }
        /// <summary>
        /// Stores a copy made by the copy constructor rather than the source object itself.
        /// </summary>
        public void SetSettings(UITextComponentModifierSettings source)
        {
            m_GlobalSettings = new UITextComponentModifierSettings(source);

            //global setting values should be updated after assigning settings
            m_GlobalAmount = m_GlobalSettings.globalAmount;
            m_GlobalPosition = m_GlobalSettings.globalPosition;
            m_GlobalScale = m_GlobalSettings.globalScale;
            m_GlobalSkew = m_GlobalSettings.globalSkew;
            m_BaseFontSize = m_GlobalSettings.baseFontSize;

            InternalValidateTextModifierSettings();
            SetVerticesDirty();
        }
        public void SetSettings(string jsonSettings)
        {
            SetSettings(JsonSettingsToObject(jsonSettings));
        }
        /// <summary>
        /// Appends copies of the source's modifiers after the existing ones. With
        /// overrideGlobalSettings, only amount, position and scale come from the source, written to
        /// the fields directly.
        /// </summary>
        public void AddSettings(UITextComponentModifierSettings source, bool overrideGlobalSettings = false)
        {
            if (overrideGlobalSettings)
            {
                m_GlobalAmount = source.globalAmount;
                m_GlobalPosition = source.globalPosition;
                m_GlobalScale = source.globalScale;
            }

            List<TextModifierSettings> copyTextSettings = new List<TextModifierSettings>();
            for (int i = 0; i < source.textModifierSettingsList.Count; i++)
            {
                copyTextSettings.Add(new TextModifierSettings(source.textModifierSettingsList[i]));
            }

            List<RangeModifierSettings> copyRangeSettings = new List<RangeModifierSettings>();
            for (int i = 0; i < source.rangeModifierSettingsList.Count; i++)
            {
                copyRangeSettings.Add(new RangeModifierSettings(source.rangeModifierSettingsList[i]));
            }

            m_GlobalSettings.textModifierSettingsList.AddRange(copyTextSettings);
            m_GlobalSettings.rangeModifierSettingsList.AddRange(copyRangeSettings);
            InternalValidateTextModifierSettings();
            SetVerticesDirty();
        }
        public void AddSettings(string jsonSettings, bool overrideGlobalSettings)
        {
            AddSettings(JsonSettingsToObject(jsonSettings), overrideGlobalSettings);
        }
    }
}
