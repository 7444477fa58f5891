/*
 * Adapts the shared text modifier to a TextMeshProUGUI component, supplying its text and font size
 * and each character quad's four vertices in stored order.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TMModifier
{
    [RequireComponent(typeof(TextMeshProUGUI))]
	public class TMP_TextMeshModifier : UITextComponentModifierBase
    { 
        TextMeshProUGUI textComponent;

        protected override string text => textComponent.text;

        protected override float fontSize => textComponent.fontSize;
        protected override void Awake()
        {
            base.Awake();
            textComponent = GetComponent<TextMeshProUGUI>();
            // Runs after textComponent is set, because the text property reads through it.
            this.lastTextValue = text;
        }

        /// <summary>
        /// Returns the four consecutive vertices starting at index unchanged, e.g. index 4 yields
        /// vertices 4, 5, 6, 7.
        /// </summary>
        protected override (UIVertex, UIVertex, UIVertex, UIVertex) GetFourVertex(List<UIVertex> vertexList,  int index)
        {
            UIVertex v0 = vertexList[index + 0];
            UIVertex v1 = vertexList[index + 1];
            UIVertex v2 = vertexList[index + 2];
            UIVertex v3 = vertexList[index + 3];
            return (v0, v1, v2, v3);
        }

    }
}
