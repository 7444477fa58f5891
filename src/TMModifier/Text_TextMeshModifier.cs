/*
 * Adapts the shared text modifier to a legacy uGUI Text component, supplying its text and font
 * size, a loop offset of 1, and each quad's vertices in rotated order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMModifier
{
    [RequireComponent(typeof(Text))]
    public class Text_TextMeshModifier : UITextComponentModifierBase
    {
        private Text textComponent;

        protected override string text => textComponent.text;

        protected override int forLoopIndexOffset => 1;

        protected override float fontSize => textComponent.fontSize;

        protected override void Awake()
        {
            base.Awake();
            textComponent = GetComponent<Text>();
            // Must follow the GetComponent call, because text reads through textComponent.
            this.lastTextValue = text;
        }

        /// <summary>
        /// Rotates the quad so its fourth vertex comes first: index 8 yields vertices 11, 8, 9, 10.
        /// </summary>
        protected override (UIVertex, UIVertex, UIVertex, UIVertex) GetFourVertex(List<UIVertex> vertexList, int index)
        {
            UIVertex v3 = vertexList[index + 3];
            UIVertex v0 = vertexList[index + 0];
            UIVertex v1 = vertexList[index + 1];
            UIVertex v2 = vertexList[index + 2];
            return (v3, v0, v1, v2);
        }
    }
}
