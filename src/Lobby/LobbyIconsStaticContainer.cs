using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Lobby
{
    /// <summary>
    /// Container especializado na funcionalidade de exibição não paginada.
    /// Guarda conjuntos de jogos na hierarquia, alternando (ligando/desligando) o conjton de jogos que será utilizado.
    /// </summary>
    public sealed class LobbyIconsStaticContainer : LobbyIconsContainerBase
    {
        public List<LobbyGameIcon> CenterIcons => centerIcons;
        public List<LobbyGameIcon> GeneralIcons => generalIcons;

        public Action<bool> onCenterIconsGroupEnabled;
        public Action<bool> onGeneralIconsGroupsEnabled;

        [Header("Centralized panel references")]
        [SerializeField]
        private List<LobbyGameIcon> centerIcons = new List<LobbyGameIcon>();

        [SerializeField]
        private CanvasGroup centerIconsGroup;

        [Header("General panel references")]
        [SerializeField]
        private List<LobbyGameIcon> generalIcons = new List<LobbyGameIcon>();

        [SerializeField]
        private CanvasGroup generalIconsGroup;

        private const int MAX_CENTER_PANEL_ICONS = 2;

        /// <summary>
        /// Count from the last SetGamesList. GetVisibleIcons uses it to pick the panel that was
        /// shown. Zero picks the center panel, which is hidden in that case.
        /// </summary>
        private int gameCount;

        /// <summary>
        /// Alpha, interactable and raycast blocking always change together; GetVisibleIcons treats
        /// alpha 0 as a hidden panel.
        /// </summary>
        private void SetCanvasGroupEnabled(bool enabled, CanvasGroup target)
        {
            target.alpha = enabled? 1 : 0;
            target.interactable = enabled;
            target.blocksRaycasts = enabled;
        }

        /// <summary>
        /// Exibe a lista de jogos do lobby
        /// </summary>
        /// <param name="gameData"></param>
        public override void SetGamesList(List<LobbyGameData> gameData)
        {
            if (gameData == null || gameData.Count == 0)
            {
                SetCanvasGroupEnabled(false, centerIconsGroup);
                onCenterIconsGroupEnabled?.Invoke(false);

                SetCanvasGroupEnabled(false, generalIconsGroup);
                onGeneralIconsGroupsEnabled?.Invoke(false);

                gameCount = 0;
            }
            else
            {
                gameCount = gameData.Count;

                // One or two games use the center panel and more use the general panel; only one
                // panel is shown at a time.
                if (gameData.Count <= MAX_CENTER_PANEL_ICONS)
                {
                    // Exibe o painel central com os jogos centrais
                    SetCanvasGroupEnabled(true, centerIconsGroup);
                    onCenterIconsGroupEnabled?.Invoke(true);

                    // Termina se limpar os geral, pois nenhum foi preenchido
                    SetCanvasGroupEnabled(false, generalIconsGroup);
                    onGeneralIconsGroupsEnabled?.Invoke(false);

                    // Configura os jogos centrais
                    for (int i = 0; i < centerIcons.Count; i++)
                    {
                        // Icons past the game count are deactivated so games from an earlier list
                        // do not stay visible.
                        if (i < gameData.Count)
                        {
                            centerIcons[i].Setup(gameData[i]);
                            centerIcons[i].SetGameObjectActive(true);
                        }
                        else
                        {
                            centerIcons[i].SetGameObjectActive(false);
                        }
                    }
                }
                else
                {
                    // Esconde o painel central pois vai ter mais jogos para exibir
                    SetCanvasGroupEnabled(false, centerIconsGroup);
                    onCenterIconsGroupEnabled?.Invoke(false);

                    // Exibe o painel geral com os jogos gerais
                    SetCanvasGroupEnabled(true, generalIconsGroup);
                    onGeneralIconsGroupsEnabled?.Invoke(true);

                    // Configura os jogos gerais
                    for (int i = 0; i < generalIcons.Count; i++)
                    {
                        // The loop is bounded by the icon count, so games beyond
                        // generalIcons.Count are not shown.
                        if (i < gameData.Count)
                        {
                            generalIcons[i].Setup(gameData[i]);
                            generalIcons[i].SetGameObjectActive(true);
                        }
                        else
                        {
                            generalIcons[i].SetGameObjectActive(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Atualiza o estado de clique dos jogos exibidos. Afeta alpha dependendo do estado
        /// </summary>
        /// <param name="value"></param>
        public override void SetIconsIteractable(bool value, bool affectAlpha = true)
        {
            // Both panels are updated, including the hidden one, so a later panel switch keeps the
            // same state.
            for (int i = 0; i < centerIcons.Count; i++)
            {
                centerIcons[i].setInteractable(value, affectAlpha);
            }

            for (int i = 0; i < generalIcons.Count; i++)
            {
                generalIcons[i].setInteractable(value, affectAlpha);
            }
        }

        /// <summary>
        /// Retorna a lista de jogos visiveis no momento de chamada
        /// </summary>
        /// <returns></returns>
        public List<LobbyGameIcon> GetVisibleIcons()
        {
            if(gameCount <= MAX_CENTER_PANEL_ICONS)
            {
                // A hidden panel yields an empty list rather than null.
                if (centerIconsGroup.alpha == 0)
                {
                    return new List<LobbyGameIcon>();
                }
                else
                {
                    return centerIcons.Where(i => i.isActiveAndEnabled && i.IsVisible == true).ToList();
                }
            }
            else
            {
                if (generalIconsGroup.alpha == 0)
                {
                    return new List<LobbyGameIcon>();
                }
                else
                {
                    return generalIcons.Where(i => i.isActiveAndEnabled && i.IsVisible == true).ToList();
                }
            }
        }
    }
}
