using System.Collections.Generic;
using UnityEngine;
using System;

namespace Lobby
{
    /// <summary>
    /// Common base of the static and paginated containers. A shown container sits at local X 0. A
    /// hidden one is moved to X OFFSET_POSITION and also deactivated.
    /// </summary>
    public abstract class LobbyIconsContainerBase : MonoBehaviour
    {
        public Action<Vector3> onLocalPositionUpdated;

        private const float OFFSET_POSITION = 1440f;

        public abstract void SetGamesList(List<LobbyGameData> gameData);
        public abstract void SetIconsIteractable(bool value, bool affectAlpha = true);

        public float GetPositionX => gameObject.transform.localPosition.x;

        /// <summary>
        /// Seta o estado de exibição do container
        /// </summary>
        /// <param name="enabled">Se deve fica visivel ou escondido</param>
        public virtual void SetContainerEnabled(bool enabled)
        {
            if (enabled)
            {
                SetLocalPositionX(0f);
                gameObject.SetActive(true);
            }
            else
            {
                SetLocalPositionX(OFFSET_POSITION);
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Seta o local do container
        /// </summary>
        /// <param name="position">Posição local</param>
        public void SetLocalPosition(Vector3 position)
        {
            transform.localPosition = position;
            onLocalPositionUpdated?.Invoke(transform.localPosition);
        }

        /// <summary>
        /// Seta a posição X local do container
        /// </summary>
        /// <param name="positionX">Posição X do container</param>
        public void SetLocalPositionX(float positionX)
        {
            // Only X changes; Y and Z are kept.
            transform.localPosition = new Vector3(positionX, transform.localPosition.y, transform.localPosition.z);
            onLocalPositionUpdated?.Invoke(transform.localPosition);
        }
    }
}
