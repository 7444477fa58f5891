using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lobby
{
    /// <summary>
    /// Classe de agrupamento de jogos de lobby.
    /// Utilizada pelo <see cref="LobbyIconsPaginatedContainer"/> como referência
    /// para posicionamento de jogos.
    /// </summary>
    public class LobbyIconGroup : MonoBehaviour
    {
        /// <summary>
        /// Lista de jogos referentes ao grupo
        /// </summary>
        public List<LobbyGameIcon> IconsList => iconsList;

        /// <summary>
        /// Evento de update da posição local do container
        /// Utilizado para debug em tempo real
        /// </summary>
        public Action<Vector3> onLocalPositionUpdated;

        /// <summary>
        /// Evento de update do alpha do grupo
        /// </summary>
        public Action<float> onAlphaUpdated;

        /// <summary>
        /// Evento de update do estado do bloqueio de raycast dos jogos do grupo
        /// </summary>
        public Action<bool> onCanvasGroupUpdated;

        /// <summary>
        /// Referência de todos os jogos do grupo
        /// </summary>
        [SerializeField]
        private List<LobbyGameIcon> iconsList = new List<LobbyGameIcon>();

        /// <summary>
        /// CanvasGroup do grupo de jogos
        /// </summary>
        [SerializeField]
        private CanvasGroup canvasGroup;

        /// <summary>
        /// Seta o alpha do grupo
        /// </summary>
        /// <param name="alpha">Novo alpha, de 0 a 1</param>
        public void SetGroupAlpha(float alpha)
        {
            // Only alpha changes here; interactability and raycast blocking are set separately
            // through SetCanvasGroupEnabled.
            canvasGroup.alpha = alpha;
            onAlphaUpdated?.Invoke(alpha);
        }

        /// <summary>
        /// Seta o estado do bloqueio de raycast dos jogos do grupo
        /// </summary>
        /// <param name="enabled">Se os jogos serão bloqueios (false) ou desbloqueados (true)</param>
        public void SetCanvasGroupEnabled(bool enabled)
        {
            // Both flags move together, so a locked group's icons neither respond nor intercept
            // raycasts meant for elements behind it.
            canvasGroup.interactable = enabled;
            canvasGroup.blocksRaycasts = enabled;
            onCanvasGroupUpdated?.Invoke(enabled);
        }

        /// <summary>
        /// Retorna o x do objeto do grupo
        /// </summary>
        public float GetPositionX => gameObject.transform.localPosition.x;

        /// <summary>
        /// Seta a transformação local do grupo
        /// </summary>
        /// <param name="position">Vetor de posição local</param>
        public void SetLocalPosition(Vector3 position)
        {
            transform.localPosition = position;
            // The event reports the position read back from the transform after assignment.
            onLocalPositionUpdated?.Invoke(transform.localPosition);
        }

        /// <summary>
        /// Seta a posição X local do grupo
        /// </summary>
        /// <param name="positionX"></param>
        public void SetLocalPositionX(float positionX)
        {
            // Only X changes; Y and Z are kept from the current local position.
            transform.localPosition = new Vector3(positionX, transform.localPosition.y, transform.localPosition.z);
            onLocalPositionUpdated?.Invoke(transform.localPosition);
        }

        /// <summary>
        /// Seta a informação de um jogo
        /// </summary>
        /// <param name="gameData">Informaçãoo do jogo</param>
        /// <param name="index">Índice do jogo na lista do grupo</param>
        public void SetIconsData(LobbyGameData gameData, int index)
        {
            // Index is the slot inside this group. The paginated container only uses 0 and 1, so
            // the group needs at least two icons; an index outside iconsList throws
            // ArgumentOutOfRangeException.
            iconsList[index].Setup(gameData);
        }

        /// <summary>
        /// Seta o estado iteragivel do grupo de jogos
        /// </summary>
        /// <param name="value">Se os jogos estarão iteragiveis (true), ou não (false)</param>
        /// <param name="affectAlpha">SE a chamada afetará o alpha dos jogos no estado (true)</param>
        public void SetIconsIteractable(bool value, bool affectAlpha = true)
        {
            for (int i = 0; i < iconsList.Count; i++)
            {
                // affectAlpha is passed to every icon unchanged; the group's own CanvasGroup alpha
                // is untouched.
                iconsList[i].setInteractable(value, affectAlpha);
            }
        }
    }
}
