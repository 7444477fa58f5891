/*
 * Holds the symbol sprite set that reels draw from, and from the editor context menu fills its own
 * renderers with randomly chosen sprites.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class WFD_SetSymbols : MonoBehaviour
{
    [SerializeField] private Sprite[] sprites;
    [SerializeField] private SpriteRenderer[] spriteRenderers;

    public Sprite[] SymbolSprites => sprites;

    [ContextMenu("SetSymbols")]
    private void SetSymbols()
    {
        for (var i = 0; i < spriteRenderers.Length; i++)
        {
            var newIndex = Random.Range(0, sprites.Length);
            spriteRenderers[i].sprite = sprites[newIndex];
        }
    }
}
