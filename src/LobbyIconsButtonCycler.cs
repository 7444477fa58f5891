/*
 * Lets one button step a highlight through the visible lobby game icons and another enter the
 * highlighted game, reading the icon list afresh from whichever container is active on each call.
 * In a paginated lobby, stepping past the last icon asks for a page move and ignores input until
 * the container reports the page change. After that change the highlight lands on the
 * second-to-last icon. A cycleIndex of -1 means nothing is highlighted.
 */
using System;
using _Core._Scripts.Utility;
using System.Collections.Generic;
using com.telbeno;
using Lobby;
using UnityEngine;
using UnityEngine.EventSystems;

public class LobbyIconsButtonCycler : MonoBehaviour
{
    [SerializeField] LobbyIconsStaticContainer staticContainer;
    [SerializeField] LobbyIconsPaginatedContainer paginatedContainer;

    int cycleIndex = -1;
    List<LobbyGameIcon> icons;
    bool isPaginating = false;

    public Action OnRequestPaginationMoveLeft;

    bool isLobbyPaginated => paginatedContainer.isActiveAndEnabled;

    List<LobbyGameIcon> staticIcons => staticContainer.GetVisibleIcons();
    List<LobbyGameIcon> paginatedIcons => paginatedContainer.GetVisibleIcons();

    void Start()
    {
        paginatedContainer.onPaginationEnded += OnContainerEndsPaginating;
    }

    void OnDestroy()
    {
        paginatedContainer.onPaginationEnded -= OnContainerEndsPaginating;
    }

    public void AdvanceCyclerSelection()
    {
        if (isPaginating)
        {
            return;
        }

        icons = GetIconsList();

        if (icons.Count == 0)
        {
            return;
        }

        GameTerminal.Instance.PlayBtnSound();

        cycleIndex++;

        // Past the end, a paginated lobby requests a page move and leaves cycleIndex past the end,
        // while a static lobby wraps to the first icon.
        if (cycleIndex > icons.Count - 1)
        {
            if (isLobbyPaginated)
            {
                OnRequestPaginationMoveLeft?.Invoke();
                // Preemptively consider paginating, even before paginating ends
                isPaginating = true;
                return;
            }

            cycleIndex = 0;
        }

        SetSelectedIcon();
    }

    public void ConfirmSelection()
    {
        if (cycleIndex == -1)
        {
            return;
        }

        icons = GetIconsList();
        
        // Also rejects an index the current list no longer covers, for example index 5 with five
        // icons.
        if (isPaginating || icons is null || icons.Count < cycleIndex + 1)
        {
            return;
        }

        icons[cycleIndex].EnterGame();
    }

    public void ResetCycler()
    {
        icons = GetIconsList();
        for (int i = 0; i < icons.Count; i++)
        {
            icons[i].SetUnselected();
        }

        cycleIndex = -1; // 1 less than 0, which is not highlighted
    }

    void OnContainerEndsPaginating()
    {
        icons = GetIconsList();
        // With four visible icons this selects index 2.
        cycleIndex = icons.Count - 2;
        isPaginating = false;
        SetSelectedIcon();
    }
    
    void SetSelectedIcon()
    {
        icons = GetIconsList();
        for (int i = 0; i < icons.Count; i++)
        {
            if (i == cycleIndex)
            {
                icons[i].SetSelected();
                continue;
            }

            icons[i].SetUnselected();
        }
    }

    List<LobbyGameIcon> GetIconsList()
    {
        return isLobbyPaginated ? paginatedIcons : staticIcons;
    }
}
