/*
 * Main button bar that adds a game-mode event: OnGameModeAction logs, then raises
 * OnGameModeActionEvent if there are subscribers. OnCollectorPlayAction only logs and can be
 * overridden; Awake and Start just call the base.
 */
using System;
using UnityEngine;

namespace DoubleEagle
{
    public class DE_ButtonBar : MainButtonBar
    {
        #region Events

        public event Action OnGameModeActionEvent;

        #endregion

        #region Unity lifecycle

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
        }

        #endregion

        #region Action callbacks

        protected virtual void OnCollectorPlayAction()
        {
            logger.PLAYER_DEBUG(GameLogCategory.BUTTON_BAR, "Processing OnPlayAction");
        }

        private void OnGameModeAction()
        {
            logger.PLAYER_DEBUG(GameLogCategory.BUTTON_BAR, "Processing OnGameModeAction");

            OnGameModeActionEvent?.Invoke();
        }

        #endregion
    }
}
