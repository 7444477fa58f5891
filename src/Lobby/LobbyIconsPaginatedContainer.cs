/*
 * Slides a row of LobbyIconGroup objects one step sideways to page the lobby, with the first and
 * last groups kept transparent as buffers and the inner groups visible. MoveLeft or MoveRight
 * loads two games into the buffer on the side being revealed and starts MoveRoutine to animate
 * every group by HORIZONTAL_OFFSET. It also starts ExecutePaginationRoutine, which waits for that
 * animation. Then FinishAnimationAssertions rotates the list so indexes match screen order again
 * and snaps each group to the home X recorded in Awake for its index. Visibility is reapplied
 * before onPaginationEnded fires, and ForceFinish runs those finishing steps when a move is cut
 * short.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Lobby
{
    /// <summary>
    /// Container especializado na funcionalidade paginada de exibição de jogos.
    /// Guarda 4 diferentes container, e os move para alcançar a funcionalidade paginada.
    /// </summary>
    public class LobbyIconsPaginatedContainer : LobbyIconsContainerBase
    {
        /// <summary>
        /// Exposes the live list, whose order changes after each page move.
        /// </summary>
        public List<LobbyIconGroup> LobbyIconGroups => lobbyIconGroups;

        /// <summary>
        /// Deslocamento horizontal dos containers do script
        /// </summary>
        private const float HORIZONTAL_OFFSET = 363f;

        /// <summary>
        /// Raised after each completed or forced page move, once groups are rotated and their
        /// visibility restored.
        /// </summary>
        public Action onPaginationEnded;

        [Header("Animation configs")]
        [SerializeField]
        private float animationTime = 0.7f;

        [SerializeField]
        private AnimationCurve movimentAnimationCurve;

        [Header("Icons group references")]
        [SerializeField]
        private List<LobbyIconGroup> lobbyIconGroups = new List<LobbyIconGroup>();

        /// <summary>
        /// Home X for each list index, taken once from the groups' starting positions; after a move
        /// every index is back at its original place.
        /// </summary>
        private List<float> iconGroupPositions = new List<float>();

        /// <summary>
        /// Non-null while the slide animation runs; cleared by the onEnd callback passed to
        /// MoveRoutine.
        /// </summary>
        private Coroutine moveRoutine;
        /// <summary>
        /// Non-null while a move awaits completion; a new move starts only when both handles are
        /// null.
        /// </summary>
        private Coroutine executePaginationRoutine;
        /// <summary>
        /// Direction of the latest move, read by FinishAnimationAssertions to pick which way to
        /// rotate the list.
        /// </summary>
        private bool positiveMoviment;

        private void Awake()
        {
            // Must be filled before any move, since MoveRoutine and FinishAnimationAssertions
            // index it alongside lobbyIconGroups.
            iconGroupPositions = new List<float>();
            for (int i = 0; i < lobbyIconGroups.Count; i++)
            {
                iconGroupPositions.Add(lobbyIconGroups[i].GetPositionX);
            }
        }

        /// <summary>
        /// Força o fim da paginação vigente
        /// </summary>
        public void ForceFinish()
        {
            // Stopping the slide first keeps it from repositioning groups after they are snapped
            // below.
            if (moveRoutine != null)
            {
                StopCoroutine(moveRoutine);
                moveRoutine = null;
            }

            // Finishing steps run only if a move was still pending; when idle nothing changes.
            if(executePaginationRoutine != null)
            {
                StopCoroutine(executePaginationRoutine);
                executePaginationRoutine = null;

                FinishAnimationAssertions();
                UpdateInteractableGroups();
                onPaginationEnded?.Invoke();
            }
        }

        /// <summary>
        /// Move os containers para a esquerda
        /// </summary>
        /// <param name="gameData">Novos dados de jogos para os 2 containers da direita</param>
        public bool MoveLeft(List<LobbyGameData> gameData)
        {
            // A move already in flight rejects the request with false, so the caller does not
            // treat itself as paginating.
            if(moveRoutine != null | executePaginationRoutine != null)
            {
                return false;
            }
            
            // The last group is the hidden right-hand buffer; it receives the two incoming games,
            // so gameData needs at least two entries.
            lobbyIconGroups[lobbyIconGroups.Count - 1].SetIconsData(gameData[0], 0);
            lobbyIconGroups[lobbyIconGroups.Count - 1].SetIconsData(gameData[1], 1);

            positiveMoviment = false;
            // Direction -1 slides every group left; the callback clears moveRoutine, which
            // ExecutePaginationRoutine waits on.
            moveRoutine = StartCoroutine(MoveRoutine(positiveMoviment, animationTime, movimentAnimationCurve,()=>
            {
                moveRoutine = null;
            }));

            // Started after moveRoutine is assigned, so its wait sees the running slide.
            executePaginationRoutine = StartCoroutine(ExecutePaginationRoutine());

            return true;
        }

        /// <summary>
        /// Move os containers para a direita
        /// </summary>
        /// <param name="gameData">Novos dados de jogos para os 2 containers da esquerda</param>
        public bool MoveRight(List<LobbyGameData> gameData)
        {
            if (moveRoutine != null | executePaginationRoutine != null)
            {
                return false;
            }

            // Group 0 is the hidden left-hand buffer and receives the two games revealed by a
            // rightward slide.
            lobbyIconGroups[0].SetIconsData(gameData[0], 0);
            lobbyIconGroups[0].SetIconsData(gameData[1], 1);

            positiveMoviment = true;
            moveRoutine = StartCoroutine(MoveRoutine(positiveMoviment, animationTime, movimentAnimationCurve, () =>
            {
                moveRoutine = null;
            }));

            executePaginationRoutine = StartCoroutine(ExecutePaginationRoutine());

            return true;
        }

        private IEnumerator ExecutePaginationRoutine()
        {
            // Checks each frame until the slide's callback clears moveRoutine.
            yield return new WaitWhile(()=> { return moveRoutine != null; });
            // Cleared before the finishing steps so a move requested from onPaginationEnded is not
            // rejected.
            executePaginationRoutine = null;
            FinishAnimationAssertions();
            UpdateInteractableGroups();
            onPaginationEnded?.Invoke();
        }

        private void FinishAnimationAssertions()
        {
            LobbyIconGroup optimizableGroup;

            // After a rightward slide the last group wraps to index 0: A,B,C,D,E becomes
            // E,A,B,C,D, and A, loaded by MoveRight, is now an inner group.
            if (positiveMoviment)
            {
                optimizableGroup = lobbyIconGroups[lobbyIconGroups.Count - 1];
                for(int i = lobbyIconGroups.Count - 1; i > 0; i--)
                {
                    lobbyIconGroups[i] = lobbyIconGroups[i - 1];
                }
                lobbyIconGroups[0] = optimizableGroup;
            }
            else
            {
                // After a leftward slide the first group wraps to the end: A,B,C,D,E becomes
                // B,C,D,E,A, and E, loaded by MoveLeft, is now an inner group.
                optimizableGroup = lobbyIconGroups[0];
                for (int i = 0; i < lobbyIconGroups.Count - 1; i++)
                {
                    lobbyIconGroups[i] = lobbyIconGroups[i + 1];
                }
                lobbyIconGroups[lobbyIconGroups.Count - 1] = optimizableGroup;
            }

            // The last animated frame uses a timer below time, so snapping to the home positions
            // puts every group, the wrapped one included, at its exact slot.
            for (int i = 0; i < lobbyIconGroups.Count; i++)
            {
                lobbyIconGroups[i].SetLocalPositionX(iconGroupPositions[i]);

                // Outer groups become transparent buffers; their raycast state is reset by
                // UpdateInteractableGroups afterwards.
                if(i == 0 || i == lobbyIconGroups.Count - 1)
                {
                    lobbyIconGroups[i].SetGroupAlpha(0f);
                }
                else
                {
                    lobbyIconGroups[i].SetGroupAlpha(1f);
                }
            }
        }

        private IEnumerator MoveRoutine(bool positiveMoviment, float time, AnimationCurve curve, Action onEnd)
        {
            // The parameter shadows the field of the same name; 1 moves right, -1 moves left.
            float direction = positiveMoviment ? 1 : -1;
            float movimentTimer = 0f;
            float transformationOffset = 0f;
            float distance = HORIZONTAL_OFFSET;

            while (movimentTimer < time)
            {
                // Offset grows from 0 toward 363 along the curve over normalized time; with a
                // linear curve and 0.7 s, a timer of 0.35 gives 181.5.
                transformationOffset = Mathf.Lerp(0, distance, curve.Evaluate(movimentTimer / time));

                for (int i = 0; i < iconGroupPositions.Count; i++)
                {
                    // Each group moves from its index's home position rather than its current one,
                    // so frames do not accumulate error.
                    lobbyIconGroups[i].SetLocalPositionX(iconGroupPositions[i] + (transformationOffset * direction));
                }
                movimentTimer += Time.deltaTime;

                yield return null;
            }

            onEnd?.Invoke();
        }

        /// <summary>
        /// Setup de visualização dos jogos de lobby.
        /// </summary>
        /// <param name="gameData">Lista de dados dos jogos a ser visualizados</param>
        public override void SetGamesList(List<LobbyGameData> gameData)
        {
            // With no games every group is hidden and made non-interactive, and no data is
            // written.
            if(gameData == null || gameData.Count == 0)
            {
                for (int i = 0; i < lobbyIconGroups.Count; i++)
                {
                    lobbyIconGroups[i].SetGroupAlpha(0f);
                    lobbyIconGroups[i].SetCanvasGroupEnabled(false);
                }
            }
            else
            {
                int currentIndex = 0;

                // A primeira e ultima iteração, não serão definidas no nivel de config, pois elas fazem parte dos
                // jogos que estão sendo paginados
                for (int i = 1; i < lobbyIconGroups.Count - 1; i++)
                {
                    // Inner groups take consecutive pairs, so six entries fill three inner groups;
                    // fewer than two entries per inner group throws on indexing.
                    lobbyIconGroups[i].SetIconsData(gameData[currentIndex], 0);
                    currentIndex++;
                    lobbyIconGroups[i].SetIconsData(gameData[currentIndex], 1);
                    currentIndex++;
                }

                // Resets alpha and raycast state so only inner groups show and accept input.
                UpdateInteractableGroups();
            }
        }

        /// <summary>
        /// Atualiza os estados iteragiveis dos jogos, usado para bater com a visualização principal do terminal
        /// </summary>
        public void UpdateInteractableGroups()
        {
            for (int i = 0; i < lobbyIconGroups.Count; i++)
            {
                if (i == 0 || i == lobbyIconGroups.Count - 1)
                {
                    lobbyIconGroups[i].SetGroupAlpha(0f);
                    lobbyIconGroups[i].SetCanvasGroupEnabled(false);
                }
                else
                {
                    lobbyIconGroups[i].SetGroupAlpha(1f);
                    lobbyIconGroups[i].SetCanvasGroupEnabled(true);
                }
            }
        }

        /// <summary>
        /// Atualiza o estado dos jogos. Afeta o alpha dependendo do valor passado
        /// </summary>
        /// <param name="value"></param>
        public override void SetIconsIteractable(bool value, bool affectAlpha = true)
        {
            for (int i = 0; i < lobbyIconGroups.Count; i++)
            {
                // Applies to the hidden buffers too, so a buffer entering view already carries the
                // current state.
                lobbyIconGroups[i].SetIconsIteractable(value, affectAlpha);
            }
        }

        /// <summary>
        /// Retorna a lista de jogos visiveis no momento de chamada
        /// </summary>
        /// <returns></returns>
        public List<LobbyGameIcon> GetVisibleIcons()
        {
            List<LobbyGameIcon> allIcons = new List<LobbyGameIcon>();
            // Skips both buffers and keeps only icons that are active and enabled.
            for (int i = 1; i < lobbyIconGroups.Count - 1; i++)
            {
                allIcons.AddRange(lobbyIconGroups[i].IconsList);
            }

            return allIcons.Where(i => i.isActiveAndEnabled == true).ToList();
        }
    }
}
