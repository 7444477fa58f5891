/*
 * Plays a flipbook on a renderer by stepping a frame counter at frameRate and writing the matching
 * cell's tiling and offset into a per-renderer property block. Update advances the frame,
 * UpdateFrame stores it, and UpdateData pushes the vector that TilingOffset computes.
 */
using UnityEngine;

/// <summary>
/// Este componente anima as propriedades _BaseMap_ST de um material para criar uma animação "em mosaico".
/// </summary>
[RequireComponent(typeof(Renderer))]
[ExecuteInEditMode]
internal class AnimatedTileMaterial : MonoBehaviour
{
    [SerializeField] private string tilingOffsetPropertyName = "_BaseMap_ST";

    [SerializeField, Min(0)] private float columns = 2f;
    [SerializeField, Min(0)] private float rows = 2f;
    [SerializeField] private int maxFrames = 50;

    [SerializeField] public bool play = true;
    [SerializeField] public int frameRate = 30;

    [SerializeField] private int frame;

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
    }

    private void UpdateFrame(int frame)
    {
        this.frame = frame;
        UpdateData();
    }

    void Update()
    {
        if (play)
        {
            time += Time.deltaTime;

            if (time >= 1f / frameRate)
            {
                // Leftover time is dropped rather than carried, so at most one frame advances per
                // Update.
                time = 0;
                // The frame after maxFrames - 1 wraps back to 0.
                UpdateFrame((int)Mathf.Repeat(frame + 1, maxFrames));
            }
        }
    }

    void UpdateData()
    {
        if (propertyBlock == null)
        {
            propertyBlock = new MaterialPropertyBlock();
        }

        meshrenderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetVector(propertyID, TilingOffset());
        meshrenderer.SetPropertyBlock(propertyBlock);
    }

    Vector4 TilingOffset()
    {
        // With 2 columns, 2 rows and frame 3: col = 1, row = 1, giving (0.5, 0.5, 0.5, 0.5), which
        // selects the cell offset by half on both axes.
        int finalFrame = (int)Mathf.Repeat(frame, maxFrames);
        int col = (int)Mathf.Repeat(finalFrame, columns);
        int row = Mathf.FloorToInt(finalFrame / columns);

        float colWidth = 1f / columns;
        float rowWidth = 1f / rows;

        return new Vector4(colWidth, rowWidth, colWidth * col, rowWidth * row);
    }
}
