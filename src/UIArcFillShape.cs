using UnityEngine;
using UnityEngine.UI;

public class UIArcFillShape : MaskableGraphic
{
    [MinAttribute(0.1f), SerializeField]
    float radius = 50;    // arc's radius
    [MinAttribute(0.1f), SerializeField]
    float width = 12;     // width of arc
    [RangeAttribute(0, 1f), SerializeField]
    float fill = .5f;     // how much of our circle is the arc
    [MinAttribute(4), SerializeField]
    int sectors = 60;     // arc smoothness (big value = smoother) 
    [MinAttribute(3), SerializeField]
    int capsSectors = 20;
    [SerializeField]
    float pixelsPerUnitMultiplier = 1;
    [SerializeField]
    bool enableCaps = true;
    [RangeAttribute(1, 5), SerializeField]
    float antialiasing = 1f;

    [SerializeField] Texture m_Texture;
    [SerializeField] float startAngleOffset = 0;

    /// <summary>
    /// Gets or sets the texture used to render the arc.
    /// </summary>
    public Texture texture
    {
        get { return m_Texture; }
        set
        {
            // Assigning the same texture again skips the vertex and material rebuild.
            if (m_Texture == value)
                return;

            m_Texture = value;
            SetVerticesDirty();
            SetMaterialDirty();
        }
    }

    /// <summary>
    /// Main texture. Uses the texture assigned to the component or the white texture when not assigned.
    /// </summary>
    public override Texture mainTexture
    {
        get
        {
            // Falls back to Unity's white texture so that the vertex color alone shows when no
            // texture is set.
            return m_Texture == null ? s_WhiteTexture : m_Texture;
        }
    }

    /// <summary>
    /// set/get RadiusSetting component value, will dirty the mesh when set
    /// </summary>
    public float Radius
    {
        get { return radius; }
        // UpdateGeometry rebuilds the mesh right away, so setting several properties in a row
        // rebuilds it once per set.
        set { radius = value; UpdateGeometry(); }
    }

    /// <summary>
    /// set/get WidthSetting component value, will dirty the mesh when set
    /// </summary>
    public float Width
    {
        get { return width; }
        set { width = value; UpdateGeometry(); }
    }

    /// <summary>
    /// set/get FillSetting component value, will dirty the mesh when set
    /// </summary>
    public float Fill
    {
        get { return fill; }
        set { fill = value; UpdateGeometry(); }
    }

    /// <summary>
    /// set/get AngleSettings component value, will dirty the mesh when called
    /// </summary>
    public float StartAngle
    {
        get { return startAngleOffset; }
        set { startAngleOffset = value; UpdateGeometry(); }
    }

    /// <summary>
    /// set/get SectorSetting component component value, will dirty the mesh when set
    /// </summary>
    public int Sectors
    {
        get { return sectors; }
        set { sectors = value; UpdateGeometry(); }
    }

    /// <summary>
    /// set/get SectorSetting component component value, will dirty the mesh when set
    /// </summary>
    public int CapSectors
    {
        get { return capsSectors; }
        set { capsSectors = value; UpdateGeometry(); }
    }

    /// <summary>
    /// set/get PixelsPerUnitMultiplierSetting component value, will dirty the mesh when set
    /// </summary>
    public float PixelsPerUnitMultiplier
    {
        get { return pixelsPerUnitMultiplier; }
        set { pixelsPerUnitMultiplier = value; UpdateGeometry(); }
    }

    public bool EnableCaps
    {
        get { return enableCaps; }
        set { enableCaps = value; UpdateGeometry(); }
    }

    // reduce memory alloc
    UI_JShape.JArcShape mainArc = new UI_JShape.JArcShape();
    UI_JShape.JDiscShape startCap = new UI_JShape.JDiscShape();
    UI_JShape.JDiscShape endCap = new UI_JShape.JDiscShape();

    /// <summary>
    /// Both caps read mainArc.vertexList, so the arc must be built before either cap. Clear drops
    /// any vertices left from a previous fill.
    /// </summary>
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        BuildMainArc(vh);
        if(enableCaps)
        {
            BuildStartCaps(vh);
            BuildEndCaps(vh);
        }
    }

    void BuildMainArc(VertexHelper vh)
    {
        mainArc.color = color;
        mainArc.fill = fill;
        mainArc.radius = radius;
        mainArc.sectors = sectors;
        mainArc.startAngle = startAngleOffset;
        mainArc.width = width;
        mainArc.sectors = sectors;
        mainArc.pixelsPerUnitMultiplier = pixelsPerUnitMultiplier;
        mainArc.antialiasingAmount = antialiasing;

        mainArc.Build(vh, rectTransform);
    }

    /// <summary>
    /// Places a half disc (fill 0.5) whose diameter equals the arc width at the midpoint of the
    /// arc's first and fourth vertices. With no arc vertices it falls back to mainArc.startOrigin.
    /// </summary>
    void BuildStartCaps(VertexHelper vh)
    {
        Vector2 center = Vector2.zero;
        if(mainArc.vertexList.Count > 0)
        {
            int lastStartIndex = 0;
            center = Vector2.Lerp(mainArc.vertexList[lastStartIndex].position, mainArc.vertexList[lastStartIndex + 3].position, .5f);
        }
        else
            center = mainArc.startOrigin;

        startCap.position = center;
        startCap.color = color;
        startCap.fill = 0.5f;
        startCap.radius = width * 0.5f;
        startCap.sectors = capsSectors;
        // Turned by -1 from the start angle whenever the arc has any fill. With fill 0 or less it
        // keeps the start angle.
        startCap.startAngle = startAngleOffset + (fill <= 0 ? 0 : -1);
        startCap.pixelsPerUnitMultiplier = pixelsPerUnitMultiplier;
        startCap.antialiasingAmount = antialiasing;

        startCap.Build(vh, rectTransform);
    }

    /// <summary>
    /// Mirrors the start cap, using the last vertex and the one three before it.
    /// </summary>
    void BuildEndCaps(VertexHelper vh)
    {
        Vector2 center = Vector2.zero;
        if(mainArc.vertexList.Count > 0)
        {
            int lastStartIndex = mainArc.vertexList.Count - 1;
            center = Vector2.Lerp(mainArc.vertexList[lastStartIndex].position, mainArc.vertexList[lastStartIndex - 3].position, .5f);
        }
        else
            center = mainArc.startOrigin;

        endCap.position = center;
        endCap.color = color;
        endCap.fill = 0.5f;
        endCap.radius = width * 0.5f;
        endCap.sectors = capsSectors;
        // With fill above 0 the cap turns by fill * 2, e.g. offset 0 and fill 0.25 give 0.5.
        // Otherwise it turns by (fill + 0.5) * 2, so fill 0 gives 1.
        endCap.startAngle = startAngleOffset + (fill > 0 ? fill * 2 : (fill + .5f) * 2);
        endCap.pixelsPerUnitMultiplier = pixelsPerUnitMultiplier;
        endCap.antialiasingAmount = antialiasing;

        endCap.Build(vh, rectTransform);
    }
}
