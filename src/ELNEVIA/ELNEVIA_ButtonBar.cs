/*
 * Main button bar with an extra collector play button. Awake adds it to the shared buttons list so
 * base enabling and toggling cover it, and a click logs and plays the button's sound.
 */
using UnityEngine;

namespace ELNEVIA {
    public class ELNEVIA_ButtonBar : MainButtonBar
    {
        
        [Header("Game Mode")]
        [SerializeField] private GenericButton collectorPlayButton;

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

        protected virtual void OnCollectorPlayAction()
        {
            logger.PLAYER_DEBUG(GameLogCategory.BUTTON_BAR, $"Processing OnPlayAction");
            collectorPlayButton?.GetComponent<WorldButtonBase>().PlaySfx();
        }
    }
}
