/*
 * Adds a collector play button to the main button bar: Awake puts it in the inherited buttons
 * list, and Start hooks its click to a handler that logs and plays the button's sound.
 */
using _Core._Scripts.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Slot.ELNEVIA
{
	public class ELNEVIA_ButtonBar : MainButtonBar
    {
        [Header("Game Mode")]
        [SerializeField]
        private GenericButton collectorPlayButton;

        protected override void Awake()
        {
            base.Awake();
            
            buttons.Add(collectorPlayButton);
        }

        protected override void Start()
        {
            base.Start();
            collectorPlayButton?.onClick.AddListener(OnCollectorPlayAction);
        }

        /// <summary>
        /// The handler is virtual, so subclasses can override it to add game actions on top of the
        /// log and sound.
        /// </summary>
        protected virtual void OnCollectorPlayAction()
        {
            logger.PLAYER_DEBUG(GameLogCategory.BUTTON_BAR, $"Processing OnPlayAction");
            
            collectorPlayButton?.GetComponent<WorldButtonBase>().PlaySfx();
        }
    }
}
