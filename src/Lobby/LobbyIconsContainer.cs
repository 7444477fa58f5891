using UnityEngine;
using System;

namespace Lobby
{
    /// <summary>
    /// Script especializado em configurar o lobby. Faz o vinculo entre a visualização do lobby
    /// e <see cref="LobbyGamesHandler"/> que contêm a lógica dos jogos.
    /// </summary >
    /// <remarks>
    /// Nomenclatura de estados:
    /// Empty - 0 jogos
    /// One - 1 jogo
    /// Two - 2 jogos
    /// </remarks>
    public class LobbyIconsContainer : MonoBehaviour
    {
        public Action<Vector3> onLocalPositionUpdated;
        public Action<bool, bool> onIconsStateUpdated;

        public LobbyGameIcon GetFirstIcon => firstIcon;
        public LobbyGameIcon GetSecondIcon => secondIcon;

        [SerializeField]
        private LobbyGameIcon firstIcon;

        [SerializeField]
        private LobbyGameIcon secondIcon;

        public float GetPositionX => gameObject.transform.localPosition.x;

        public void SetLocalPosition(Vector3 position)
        {
            transform.localPosition = position;
            // Invoked without a null check, so a subscriber must be attached before any position
            // is set, or a NullReferenceException is thrown.
            onLocalPositionUpdated(transform.localPosition);
        }

        /// <summary>
        /// Seta a posição X local do container
        /// </summary>
        /// <param name="positionX">Posição X do container</param>
        public void SetLocalPositionX(float positionX)
        {
            transform.localPosition = new Vector3(positionX, transform.localPosition.y, transform.localPosition.z);
            onLocalPositionUpdated(transform.localPosition);
        }

        /// <summary>
        /// Configura o container para ser visualizado sem jogos configurados
        /// </summary>
        public void SetupEmpty()
        {
            firstIcon.SetGameObjectActive(false);
            secondIcon.SetGameObjectActive(false);
            // onIconsStateUpdated also needs a subscriber. Its two flags report whether the first
            // and second slots are active.
            onIconsStateUpdated(false, false);
        }

        /// <summary>
        /// Configura o container para ser visualizado com um jogo configurado
        /// (O outro slot fica inativo)
        /// </summary>
        /// <param name="data">Dados do slot ativo</param>
        public void SetupOneIcon(LobbyGameData data)
        {
            // Activation state is set and reported before data is applied, so listeners see the
            // new state while the icon still shows its previous game.
            firstIcon.SetGameObjectActive(true);
            secondIcon.SetGameObjectActive(false);
            onIconsStateUpdated(true, false);

            firstIcon.Setup(data);
        }

        /// <summary>
        /// Configura o container para ser visualizado com dois jogos configurados
        /// (Os dois slots ficam ativos)
        /// </summary>
        /// <param name="firstData">Dados do jogo do slot 1</param>
        /// <param name="secondData">Dados do jogo do slot 2</param>
        public void SetupTwoIcons(LobbyGameData firstData, LobbyGameData secondData)
        {
            firstIcon.SetGameObjectActive(true);
            secondIcon.SetGameObjectActive(true);
            onIconsStateUpdated(true, true);

            firstIcon.Setup(firstData);
            secondIcon.Setup(secondData);
        }

        public void SetIconsIteractable(bool value)
        {
            firstIcon.setInteractable(value, true);
            secondIcon.setInteractable(value, true);
        }
    }
}
