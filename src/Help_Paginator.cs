/*
 * Drives side-by-side pages with dot indicators and optional header labels. Construct places every
 * page and replaces the dots with fresh ones centred on nodePivot, and must run before Reset or
 * MoveSelection. Reset returns to page 0. MoveSelection steps once, swiping every page by one
 * spacing and moving the active dot and header.
 */
using UnityEngine;
using UnityEngine.UI;

public class Help_Paginator : MonoBehaviour
{
    [SerializeField]
    private float swipeSpeed = 0.1f;

    [Header("Nodes")]
    [SerializeField]
    private GameObject nodePrefab;
    [SerializeField]
    private RectTransform nodePivot;
    [SerializeField]
    private Sprite activePageDot;
    [SerializeField]
    private Sprite inactivePageDot;
    [SerializeField]
    private int nodesSpacing;

    // External References
    [Header("External References")]
    [SerializeField]
    private Color activePageHeader;
    [SerializeField]
    private Color inactivePageHeader;
    [SerializeField]
    private int spacing;
    [SerializeField]
    private AudioClipCollection pageSwipeSfxs;

    // Game References
    [Header("Game References")]
    [SerializeField]
    private Help_ContentPage[] blocks;
    [SerializeField]
    private Image[] nodes;
    [SerializeField]
    private Text[] headers;

    // Dynamic Values
    private int currentIndex;
    private int totalPages;

    public void Construct()
    {
        totalPages = blocks.Length;

        for (int i = 0; i < blocks.Length; i++)
        {
            blocks[i].Constructor(i, spacing, swipeSpeed);
        }

        if (nodes != null)
        {
            for (int i = 0; i < nodes.Length; i++)
            {
                // Dots from a previous Construct are destroyed before new ones are made, so
                // repeated calls do not pile them up.
                Destroy(nodes[i].gameObject);
            }
        }

        nodes = new Image[blocks.Length];

        // Integer division centres the row. With spacing 20, 3 dots start at -20, giving -20, 0,
        // 20; 4 dots also start at -20, are shifted half a spacing to -30, and give -30, -10, 10,
        // 30.
        var parentOffset = Vector2.right * nodesSpacing * ((blocks.Length - 1) / 2) * -1;

        if (blocks.Length % 2 == 0)
            parentOffset -= Vector2.right * nodesSpacing * 0.5f;

        for (int j = 0; j < nodes.Length; j++)
        {
            nodes[j] = Instantiate(nodePrefab, nodePivot).GetComponent<Image>();
            (nodes[j].transform as RectTransform).anchoredPosition =
                parentOffset + Vector2.right * nodesSpacing * j;
        }
    }

    public void Reset()
    {
        foreach (var item in headers)
        {
            item.color = inactivePageHeader;
        }

        foreach (var item in nodes)
        {
            item.sprite = inactivePageDot;
        }

        currentIndex = 0;
        // Unlike MoveSelection, this indexes headers and nodes without a length check, so both
        // need at least one entry.
        headers[currentIndex].color = activePageHeader;
        nodes[currentIndex].sprite = activePageDot;

        for (int i = 0; i < blocks.Length; i++)
        {
            blocks[i].ResetPosition();
        }
    }

    public void MoveSelection(int direction)
    {
        if (direction == 0)
            return;

        int newIndex = currentIndex + direction;

        // Steps past the first or last page are ignored, with no sound.
        if (newIndex < 0 || newIndex >= totalPages)
        {
            return;
        }

        Singleton<SoundManager>.Instance.PlaySingle(pageSwipeSfxs.RandomClip);

        nodes[currentIndex].sprite = inactivePageDot;

        // Header changes are skipped for pages beyond the headers array, which may be shorter than
        // blocks.
        if (headers.Length - 1 >= currentIndex)
            headers[currentIndex].color = inactivePageHeader;

        nodes[newIndex].sprite = activePageDot;

        if (headers.Length - 1 >= newIndex)
            headers[newIndex].color = activePageHeader;

        for (int i = 0; i < blocks.Length; i++)
        {
            // Pages move opposite to the step: direction +1 shifts every page left by one spacing,
            // bringing the next page into view.
            blocks[i].SwipeSideways(Vector2.right * direction * -1);
        }

        currentIndex = newIndex;
    }

    public void ForceIntoAnchorPosition()
    {
        for (int i = 0; i < blocks.Length; i++)
        {
            blocks[i].ForceIntoAnchorPosition();
        }
    }
}
