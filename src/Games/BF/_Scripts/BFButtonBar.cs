/*
 * Extends the main button bar with one extra collector play button, registering it in the shared
 * button list on Awake and wiring its click to a handler on Start.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Games.BF._Scripts
{
	public class BFButtonBar : MainButtonBar
	{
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
			logger.PLAYER_DEBUG(GameLogCategory.BUTTON_BAR, "Processing OnPlayAction");
			// The base handler only logs and plays the button's sound; derived classes can
			// override it to add behaviour.
			collectorPlayButton?.GetComponent<WorldButtonBase>().PlaySfx();
		}
	}
}
