/*
 * Scrolls a renderer's tiling and offset vector over time by writing defaultValue plus amount
 * times elapsed seconds into a per-renderer property block each frame while play is set.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
[ExecuteInEditMode]
class AnimatedMaterialOffset : MonoBehaviour
{
    [SerializeField] private string tilingOffsetPropertyName = "_BaseMap_ST";

    [SerializeField] public Vector4 amount;
    [SerializeField] public Vector4 defaultValue;
    [SerializeField] public bool play = true;

    Renderer meshrenderer;
    MaterialPropertyBlock propertyBlock;
    private int propertyID;
    private float time = 0;

    private void Awake()
    {
        propertyID = Shader.PropertyToID(tilingOffsetPropertyName);

        if (meshrenderer == null)
        {
            meshrenderer = GetComponent<Renderer>();
        }

        time = 0;
    }

    void Update()
    {
        if (play)
        {
            time += Time.deltaTime;

            Vector4 finalValue = defaultValue + amount * time;
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
            }

            // Reading the current block first keeps any other per-renderer properties already set
            // on it.
            meshrenderer.GetPropertyBlock(propertyBlock);
            propertyBlock.SetVector(propertyID, finalValue);
            meshrenderer.SetPropertyBlock(propertyBlock);

            // Elapsed time wraps to 0 after 100 seconds, so the value jumps back to defaultValue
            // then.
            time = Mathf.Repeat(time, 100);
        }
    }
}
