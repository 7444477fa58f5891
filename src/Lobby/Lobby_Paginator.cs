/*
 * Slides a page container horizontally to show one page of icons at a time, and fades the previous
 * and next buttons in or out to match the current page. RecalculatePages sets the page count and
 * jumps to the first page. MoveToPage starts the slide animation, and the button states are
 * updated only after the animation ends.
 */
namespace Lobby
{
    using com.telbeno.common.log;
    using QuavoVia.Easing;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class Lobby_Paginator : MonoBehaviour
    {
        [SerializeField]
        private int iconsPerPage = 8;

        [SerializeField]
        private GridLayoutGroup gridLayout;

        [SerializeField]
        private RectTransform pageTransform;

        [SerializeField]
        private EaseStyle animationEaseStyle = EaseStyle.CircleEaseInOut;
        [SerializeField]
        private float transitionDuration = .75f;

        [field: SerializeField]
        public GenericButton previousButton { get; private set; }
        [field: SerializeField]
        public GenericButton nextButtonButton { get; private set; }
        public event Action<int> OnMoveToPageEvent;

        private CanvasGroup previousButtonCanvasGroup;
        private CanvasGroup nextButtonButtonCanvasGroup;
        [SerializeField]
        private float buttonFadeDuration = .25f;

        private float pageWidth;

        private int pages;

        private int currentPageIndex = 0;

        /// <summary>
        /// Each button needs a CanvasGroup. Both buttons start hidden, unclickable and non-blocking
        /// until RecalculatePages or a page move turns them on.
        /// </summary>
        private void Awake()
        {
            nextButtonButton.onClick.AddListener(GoToNextPage);
            previousButton.onClick.AddListener(GoToPreviousPage);

            previousButtonCanvasGroup = previousButton.GetComponent<CanvasGroup>();
            nextButtonButtonCanvasGroup = nextButtonButton.GetComponent<CanvasGroup>();

            previousButtonCanvasGroup.alpha = 0;
            previousButtonCanvasGroup.interactable = false;
            previousButtonCanvasGroup.blocksRaycasts = false;

            nextButtonButtonCanvasGroup.alpha = 0;
            nextButtonButtonCanvasGroup.blocksRaycasts = false;
            nextButtonButtonCanvasGroup.interactable = false;
        }

        public void RecalculatePages(int pages)
        {
            // One page moves two cell widths. For example, with a 300-wide cell, page 2 sits at x
            // = -1200.
            pageWidth = gridLayout.cellSize.x * 2;
            this.pages = pages;

            TurnButton(pages > 1, nextButtonButtonCanvasGroup);
            TurnButton(false, previousButtonCanvasGroup);
            MoveToPage(0);
        }

        private void TurnButton(bool on, CanvasGroup buttonCanvas)
        {
            // Turning on makes the button clickable only after the fade-in completes. Turning off
            // disables it at once, before the fade.
            if (on)
                buttonCanvas.FadeInCanvas(this, buttonFadeDuration, Interpolator.Get(EaseStyle.QuadEaseInOut), () => EnableButton(true, buttonCanvas));
            else
            {
                EnableButton(false, buttonCanvas);
                buttonCanvas.FadeToCanvas(this, buttonFadeDuration, 0.2f, Interpolator.Get(EaseStyle.QuadEaseInOut));
            }
        }

        private void EnableButton(bool enable, CanvasGroup buttonCanvas)
        {
            buttonCanvas.interactable = enable;
            buttonCanvas.blocksRaycasts = enable;
        }

        public void MoveToPage(int pageIndex)
        {
            // A new move cancels an unfinished slide, and the new slide starts from wherever the
            // page stopped.
            if (movePageRoutine != null)
            {
                StopCoroutine(movePageRoutine);
            }
            movePageRoutine = StartCoroutine(MovePageRoutine(pageIndex));

            // The event is raised at the start of the move, before the animation finishes.
            OnMoveToPageEvent?.Invoke(pageIndex);
        }

        public void MoveToGamePage(int gameIndex)
        {
            // For example, game index 9 with 8 icons per page gives floor(1.125) = 1, which is the
            // second page.
            var pageIndex = Mathf.FloorToInt((float)gameIndex / iconsPerPage);
            MoveToPage(pageIndex);
        }

        private Coroutine movePageRoutine;
        private IEnumerator MovePageRoutine(int pageIndex)
        {
            currentPageIndex = pageIndex;
            var currentPagePos = pageTransform.anchoredPosition;
            yield return CoroutineUtility.FloatRoutine(0, 1, transitionDuration, animationEaseStyle, result =>
            {
                // LerpUnclamped lets easing styles that overshoot move past the target page
                // briefly.
                pageTransform.anchoredPosition = Vector2.LerpUnclamped(
                        currentPagePos,
                        new Vector2(-(pageIndex * pageWidth), currentPagePos.y),
                        result.value);
            });

            TurnButton(pageIndex > 0, previousButtonCanvasGroup);
            // With one page or fewer, the next button is left as RecalculatePages set it, which is
            // hidden.
            if (pages > 1)
                TurnButton(pageIndex != pages - 1, nextButtonButtonCanvasGroup);

            movePageRoutine = null;
        }

        public void GoToNextPage()
        {
            if (currentPageIndex >= pages - 1)
            {

                return;
            }
            // The index is advanced here, and MovePageRoutine then sets it again to the same
            // value.
            MoveToPage(++currentPageIndex);
        }

        public void GoToPreviousPage()
        {
            if (currentPageIndex <= 0)
            {
                return;
            }
            MoveToPage(--currentPageIndex);
        }
    }
}
