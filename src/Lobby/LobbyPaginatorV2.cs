using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lobby
{
    /// <summary>
    /// Chooses between the static container, for six games or fewer, and the paginated one, for
    /// more. Buttons and icons are locked while a page animates or while interaction is forced off.
    /// </summary>
    public class LobbyPaginatorV2 : MonoBehaviour
    {
        public Action<bool> OnButtonsEnabled;

        private const int MAX_GAMES_DISPLAYED = 6;

        /// <summary>
        /// Script estatico para exibição de jogos
        /// </summary>
        [field: SerializeField]
        [field: Header("Lobby containers")]
        public LobbyIconsStaticContainer staticContainer { get; private set; }

        /// <summary>
        /// Script paginado para exibição de jogos
        /// </summary>
        [SerializeField]
        public LobbyIconsPaginatedContainer paginatedContainer;

        [Header("Distance between containers")]
        [SerializeField]
        private float horizontalOffset = 1440f;

        [Header("External references")]
        [SerializeField]
        private LobbyIconsButtonCycler buttonCycler;

        [SerializeField]
        private LobbyGamesHandler lobbyGamesHandler;

        /// <summary>
        /// Botão da esquerda do terminal, para iniciar as paginaçãos
        /// </summary>
        [field: SerializeField]
        [field: Header("Pagination buttons references")]
        public GenericButton previousButton { get; private set; }

        /// <summary>
        /// Botão da direita do terminal, para iniciar as paginações
        /// </summary>
        [field: SerializeField]
        public GenericButton nextButton { get; private set; }

        private CanvasGroup leftButtonCanvasGroup;
        private CanvasGroup rightButtonCanvasGroup;

        private bool forcedDisable;

        private bool paginationMode;

        private bool newGamesInformationAvaliable;
        private bool isPaginating;

        private void Awake()
        {
            // The cycler's left request takes the same path as the next button.
            buttonCycler.OnRequestPaginationMoveLeft += MoveLeft;
            lobbyGamesHandler.onGamesListUpdated += SetupNewGamesList;
            paginatedContainer.onPaginationEnded += OnPaginationEnded;

            // Both buttons need a CanvasGroup component, which SetPaginationEnable writes to
            // without null checks.
            leftButtonCanvasGroup = previousButton.GetComponent<CanvasGroup>();
            rightButtonCanvasGroup = nextButton.GetComponent<CanvasGroup>();

            // The next button slides content left to reveal later games; the previous button
            // slides it right.
            nextButton.onClick.AddListener(MoveLeft);
            previousButton.onClick.AddListener(MoveRight);
        }

        private void Start()
        {
            // Both containers start hidden, with everything locked until the first
            // onGamesListUpdated arrives.
            staticContainer.SetGamesList(null);
            staticContainer.SetContainerEnabled(false);

            paginatedContainer.SetGamesList(null);
            paginatedContainer.SetContainerEnabled(false);

            SetPaginationEnable(false);
            SetIconsIteractable(false);

            // The lobby exit subscription only happens if GameTerminal exists at Start.
            if (GameTerminal.Instance != null)
            {
                GameTerminal.Instance.OnLobbyExitEvent += ForceStop;
            }
        }

        private void OnEnable()
        {
            // A fresh enable clears forced disable and any pagination left over from before.
            forcedDisable = false;
            isPaginating = false;
        }

        private void OnDisable()
        {
            // ForceFinish raises onPaginationEnded for a pending page, which clears isPaginating
            // and applies any deferred game list.
            paginatedContainer.ForceFinish();
        }

        /// <summary>
        /// Methodo de wrapper para cycling de jogos selecionados, levando em conta o status atual de cycling (paginando ou não)
        /// Esse script e funcionalidade são para ser utilizados em comunhão com o botão cycler <see cref="LobbyIconsButtonCycler"/> 
        /// </summary>
        public void CycleSelectedGame()
        {
            // Ignored while a page animates, so the selection cannot move onto icons in motion.
            if (!isPaginating)
            {
                buttonCycler.AdvanceCyclerSelection();
            }
        }

        /// <summary>
        /// Methodo para confirmar a escolha do jogador da iteração atual.
        /// Esse script e funcionalidade são para ser utilizados em comunhão com o botão cycler <see cref="LobbyIconsButtonCycler"/>
        /// </summary>
        public void ConfirmSelectedGame()
        {
            if (!isPaginating)
            {
                buttonCycler.ConfirmSelection();
            }
        }

        /// <summary>
        /// Reseta e força a fim do loop do cycler, para ser utilizada em efeitos colaterais do controle do lobby.
        /// Esse script e funcionalidade são para ser utilizados em comunhão com o botão cycler <see cref="LobbyIconsButtonCycler"/>
        /// </summary>
        public void ResetCycler()
        {
            buttonCycler.ResetCycler();
        }

        private void ForceStop()
        {
            // Only a running page needs stopping; ForceFinish then completes it at once.
            if (isPaginating)
            {
                paginatedContainer.ForceFinish();
            }
        }

        #region Lógica de controle do lobby paginado com os containers

        /// <summary>
        /// Methodo de wrapper para funcionar a paginação do lado esquerdo, so será executado caso o script esteja paginando.
        /// Esse methodo não inicia a paginação em caso da exibição do lobby ser feita de forma estatica pelo <see cref="LobbyIconsStaticContainer"/>
        /// Esse methodo automatizado usa o <see cref="LobbyGamesHandler"/>.
        /// </summary>
        public void MoveLeft()
        {
            if (isPaginating || !paginationMode || paginatedContainer == null || !paginatedContainer.isActiveAndEnabled)
            {
                return;
            }

            // isPaginating takes the container's result, so a refused move locks nothing. Icons
            // are locked without dimming while they slide.
            isPaginating = paginatedContainer.MoveLeft(lobbyGamesHandler.GetNextGames());
            if (isPaginating)
            {
                SetPaginationEnable(false);
                SetIconsIteractable(false, false);
            }
        }

        /// <summary>
        /// Methodo de wrapper para funcionar a paginação do lado direito, so será executado caso o script esteja paginando.
        /// Esse methodo não inicia a paginação em caso da exibição do lobby ser feita de forma estatica pelo <see cref="LobbyIconsStaticContainer"/>
        /// Esse methodo automatizado usa o <see cref="LobbyGamesHandler"/>.
        /// </summary>
        public void MoveRight()
        {
            if (isPaginating || !paginationMode || paginatedContainer == null || !paginatedContainer.isActiveAndEnabled)
            {
                return;
            }

            isPaginating = paginatedContainer.MoveRight(lobbyGamesHandler.GetPreviousGames());
            if (isPaginating)
            {
                SetPaginationEnable(false);
                SetIconsIteractable(false, false);
            }
        }

        /// <summary>
        /// Seta o estado iteragivel dos botões de paginação
        /// </summary>
        /// <param name="enable">Se os botões ficaram ativos (true) ou não (false)</param>
        private void SetPaginationEnable(bool enable)
        {
            // Enabling is refused while paginating, under forced disable, or outside pagination
            // mode. Disabling always applies and dims both buttons to 0.3.
            if (isPaginating & enable)
            {
                return;
            }
            if (forcedDisable && enable)
            {
                return;
            }
            if (enable && !paginationMode)
            {
                return;
            }

            leftButtonCanvasGroup.alpha = enable ? 1 : 0.3f;
            rightButtonCanvasGroup.alpha = enable ? 1 : 0.3f;
            leftButtonCanvasGroup.interactable = enable;
            rightButtonCanvasGroup.interactable = enable;
            leftButtonCanvasGroup.blocksRaycasts = enable;
            rightButtonCanvasGroup.blocksRaycasts = enable;

            OnButtonsEnabled?.Invoke(enable);
        }

        /// <summary>
        /// Seta o estado iteragivel dos containers de jogos
        /// </summary>
        /// <param name="iteractable">Se os jogos de lobby são iteragiveis (true, não (false)</param>
        /// <param name="affectAlpha">Se a chamada de atualização de estado afeta o alpha do clique</param>
        private void SetIconsIteractable(bool iteractable, bool affectAlpha = true)
        {
            // Unlike the buttons, icons do not depend on pagination mode.
            if (isPaginating & iteractable)
            {
                return;
            }
            if (forcedDisable && iteractable)
            {
                return;
            }

            staticContainer.SetIconsIteractable(iteractable, affectAlpha);
            paginatedContainer.SetIconsIteractable(iteractable, affectAlpha);
        }

        /// <summary>
        /// Methodo para configurar o setup de uma nova lista de jogos na ativação do lobby.
        /// Caso tenha maior que <see cref="MAX_GAMES_DISPLAYED"/> o script vai adaptar a exibição baseado nela. Caso seja menor ou igual
        /// O script vai se comportar como estatico.
        /// </summary>
        /// <param name="gameData"></param>
        private void SetupNewGamesList(List<LobbyGameData> gameData)
        {
            ResetCycler();
            // The mode is recomputed at once, even mid-page; only the panel rebuild waits for
            // OnPaginationEnded.
            paginationMode = false;

            if (gameData != null && gameData.Count > MAX_GAMES_DISPLAYED)
            {
                paginationMode = true;
            }

            if (isPaginating)
            {
                newGamesInformationAvaliable = true;
                return;
            }
            else
            {
                SetupPanels();
            }
        }

        private void SetupPanels()
        {
            if (paginationMode)
            {
                staticContainer.SetContainerEnabled(false);
                paginatedContainer.SetContainerEnabled(true);
                // GetInitialGames resets the handler's direction and moves its cursor past the six
                // games returned, so calling it again would return the next six.
                paginatedContainer.SetGamesList(lobbyGamesHandler.GetInitialGames());

                SetPaginationEnable(true);
            }
            else
            {
                staticContainer.SetContainerEnabled(true);
                paginatedContainer.SetContainerEnabled(false);
                staticContainer.SetGamesList(lobbyGamesHandler.GetInitialGames());

                SetPaginationEnable(false);
            }

            SetIconsIteractable(true, true);
        }

        private void OnPaginationEnded()
        {
            // Cleared first, because SetPaginationEnable and SetIconsIteractable refuse to enable
            // while it is set.
            isPaginating = false;

            if (newGamesInformationAvaliable)
            {
                newGamesInformationAvaliable = false;
                SetupPanels();
            }
            else
            {
                SetPaginationEnable(true);
                SetIconsIteractable(true, true);
            }
        }

        /// <summary>
        /// Desativa toda a iteração do lobby, usado em estados de transição do cassino
        /// </summary>
        /// <param name="value">Se as iterações serão forçadas a desativar (true), ou forçadas a ativar (false)</param>
        public void ForceIteractionDisable(bool value)
        {
            forcedDisable = value;
            // Passing false re-enables icons, but buttons stay off outside pagination mode or
            // mid-page.
            SetPaginationEnable(!forcedDisable);
            SetIconsIteractable(!forcedDisable);
        }
        #endregion

    }
}
