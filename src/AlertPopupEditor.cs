/*
 * Shows an alert panel whose title is the alert type and whose body is the message, opens the
 * editor console if it is closed, and logs the message at a level that matches the type. Show can
 * also freeze game time by setting Time.timeScale to 0. Hide, wired to the close button in Awake,
 * hides the panel, closes the console, and restores time only if this popup froze it. Visibility
 * is driven entirely by the CanvasGroup's alpha, raycast blocking and interactable flags, which
 * Awake resets so that the panel starts hidden.
 */
using com.telbeno.common.log;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AlertPopupEditor : Singleton<AlertPopupEditor>
{
    #region INTERNAL TYPES

    public enum EAlertType
    {
        ERROR,
        WARNING,
        INFO
    }

    #endregion

    #region FIELDS

    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text messageText;
    [SerializeField] private Button closeButton;
    [SerializeField] private EditorConsole editorConsole;
    [SerializeField] private CanvasGroup canvasGroup;

    /// <summary>
    /// Records whether this popup set timeScale to 0, so that Hide only resumes time that it froze
    /// itself.
    /// </summary>
    private bool gameIsPausedByAlertPopup = false;
    private readonly String logTitle = "Alert Window Opened. Message: ";

    private static readonly ILog logger = LoggerFactory.getLogger(typeof(AlertPopupEditor));
    #endregion

    #region METHODS

    #region Lifecycle

    protected override void Awake()
    {
        base.Awake();
        closeButton.onClick.AddListener(Hide);
        canvasGroup.alpha = 0F;
        canvasGroup.blocksRaycasts = false;
        canvasGroup.interactable = false;
    }

    #endregion

    public void Show(EAlertType type, String message, bool pauseGame = true)
    {
        // The title is the enum name, for example "WARNING".
        titleText.text = type.ToString();
        messageText.text = message;

        // Toggle is called only when the console's state differs from the one wanted, because it
        // flips rather than sets.
        if (!editorConsole.IsHackWindowOpened) editorConsole.Toggle();

        canvasGroup.alpha = 1F;
        canvasGroup.blocksRaycasts = true;
        canvasGroup.interactable = true;
        // A pausing Show stays in effect until Hide, even if a non-pausing Show follows it.
        gameIsPausedByAlertPopup = gameIsPausedByAlertPopup || pauseGame;

        switch (type)
        {
            case EAlertType.ERROR:
                logger.PLAYER_ERROR(GameLogCategory.INFRA, logTitle, message);
                break;
            case EAlertType.WARNING:
                logger.PLAYER_WARNING(GameLogCategory.INFRA, logTitle, message);
                break;
            // The default branch covers INFO.
            default:
                logger.PLAYER_INFO(GameLogCategory.INFRA, logTitle, message);
                break;
        }

        if (gameIsPausedByAlertPopup)
        {
            Time.timeScale = 0F;
        }
    }

    private void Hide()
    {
        canvasGroup.alpha = 0F;
        canvasGroup.blocksRaycasts = false;
        canvasGroup.interactable = false;

        if (editorConsole.IsHackWindowOpened) editorConsole.Toggle();

        if (gameIsPausedByAlertPopup)
        {
            // Time resumes at 1 no matter what the scale was before Show.
            Time.timeScale = 1F;
            gameIsPausedByAlertPopup = false;
        }
    }

    #endregion
}
