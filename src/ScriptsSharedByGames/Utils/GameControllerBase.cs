/*
 * Gives AbstractGameController empty or default versions of its bonus, grid and ticket hooks. In
 * Start it subscribes ContextsOrStateChanged to the hardware state-change event, and in OnDestroy
 * it unsubscribes before running the base teardown.
 */
using com.telbeno.cabinet;
using UnityEngine;

namespace ScriptsSharedByGames.Utils
{
	public class GameControllerBase : AbstractGameController
	{
		protected override BonusBase GetBonus(int index)
		{
			return null;
		}

		protected override void GenerateGridData(string ticket)
		{
		}

		protected override GRIDDATA BuildGridData<GRIDDATA>()
		{
			return default;
		}

		public override void OnServerTicketArrival(string rawTicket, int[] balances)
		{
		}

        /// <summary>
        /// Subclasses override this to react when the hardware contexts or state change; here it
        /// does nothing.
        /// </summary>
        protected virtual void ContextsOrStateChanged()
        {
        }

        protected override void Start()
        {
            Cabinet.hardwareControl.OnContextsOrStateChanged += ContextsOrStateChanged;
        }
        protected override void OnDestroy()
        {
            Cabinet.hardwareControl.OnContextsOrStateChanged -= ContextsOrStateChanged;
            base.OnDestroy();
        }

        public override void OnServerTicketFailed()
		{
		}
	}
}
