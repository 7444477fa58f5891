/*
 * A clickable thumbnail in the game recall screenshot strip. Load reads the sprite, caption, image
 * id and time from a screenshot path through GameRecall, and the thumbnail starts unselected. A
 * pointer click asks the owning details view to select it, and the view sets the border colour
 * through Select and Unselect.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using com.telbeno.cabinet.gamerecall;

public class GameRecallScreenshot : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] GameRecallDetails recallDetails;

    [Header("References")]
    [SerializeField] private Image img;
    [SerializeField] private Image border;
    [SerializeField] private TextMeshProUGUI caption;

    //attributes
    [HideInInspector] public Sprite sprite;
    [HideInInspector] public string rawpath;
    [HideInInspector] public string imageId;
    [HideInInspector] public string captionText;
    [HideInInspector] public DateTime time;

    [Header("Colors")]
    [SerializeField] private Color selectedColor;
    [SerializeField] private Color normalColor;


    public void Load(string rawPath, GameRecallDetails grd)
    {
        recallDetails = grd;
        rawpath = rawPath;
        sprite = GameRecall.LoadSprite(rawPath);
        img.sprite = sprite;
        captionText = GameRecall.GetCaptionFromPath(rawPath);
        caption.text = captionText.ToUpper();
        imageId = GameRecall.GetImageId(rawPath);
        time = GameRecall.GetTimeFromPath(rawpath);
        Unselect();
    }

    /// <summary>
    /// Destroys the loaded sprite and its texture together with the thumbnail, so clearing the
    /// strip releases what each Load obtained.
    /// </summary>
    private void OnDestroy()
    {
        if (sprite)
        {
            if (sprite.texture)
            {
                Destroy(sprite.texture);
            }
            Destroy(sprite);
        }
    }

    public void OnClickScreenshot()
    {
        recallDetails.SelectScreenshot(this);
    }

    public void Select()
    {
        border.color = selectedColor;
    }

    public void Unselect()
    {
        border.color = normalColor;
    }

    /// <summary>
    /// Unity's event system calls this for clicks that hit this object's UI graphic.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        OnClickScreenshot();
    }

}
