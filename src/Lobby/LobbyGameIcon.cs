using UnityEngine;
using UnityEngine.UI;

namespace Lobby
{
    /// <summary>
    /// A game's icon in the lobby: shows the game set by Setup, and enters its game through the
    /// LobbyUI when it is interactable. While the button cycler highlights another icon this one
    /// is unselected: its dimming overlay shows. Selected (the resting look) hides it.
    /// </summary>
    public class LobbyGameIcon : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private Text titleText;
        [SerializeField] private GameObject unselectedOverlay;
        [SerializeField, Range(0f, 1f)] private float disabledAlpha = 0.5f;

        private bool interactable = true;

        public LobbyGameData GameData { get; private set; }

        /// <summary>Shows a game and is not faded out to nothing.</summary>
        public bool IsVisible => GameData != null && (canvasGroup == null || canvasGroup.alpha > 0f);

        public void Setup(LobbyGameData gameData)
        {
            GameData = gameData;
            if (titleText != null)
            {
                titleText.text = gameData != null ? gameData.gameTitle : string.Empty;
            }
        }

        public void SetGameObjectActive(bool value)
        {
            gameObject.SetActive(value);
        }

        public void setInteractable(bool value, bool affectAlpha)
        {
            interactable = value;
            if (canvasGroup == null)
            {
                return;
            }
            canvasGroup.interactable = value;
            canvasGroup.blocksRaycasts = value;
            if (affectAlpha)
            {
                canvasGroup.alpha = value ? 1f : disabledAlpha;
            }
        }

        public void SetSelected()
        {
            if (unselectedOverlay != null)
            {
                unselectedOverlay.SetActive(false);
            }
        }

        public void SetUnselected()
        {
            if (unselectedOverlay != null)
            {
                unselectedOverlay.SetActive(true);
            }
        }

        public void EnterGame()
        {
            if (!interactable || GameData == null)
            {
                return;
            }
            LobbyUI lobbyUI = FindObjectOfType<LobbyUI>();
            if (lobbyUI != null)
            {
                lobbyUI.LoadGame(GameData);
            }
        }
    }
}
