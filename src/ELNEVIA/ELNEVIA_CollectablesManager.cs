/*
 * Runs the end-of-spin collection of red, green and blue symbols into their pot collectors, and
 * stores per-symbol collector counts. A caller passes a callback to ProcessCollect. A coroutine
 * then checks the grid's current symbols and, for each color present, waits for that collector's
 * StartCollect in the order red, green, blue. After that it invokes the callback. Wager and
 * input-mode changes from the game controller are cached here, and the input mode picks which
 * PlayerPrefs keys are read and written.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace ELNEVIA
{
	public class ELNEVIA_CollectablesManager : MonoBehaviour
	{
		[SerializeField]
		private SymbolType greenSymbolType;
		[SerializeField]
		private SymbolType redSymbolType;
		[SerializeField]
		private SymbolType blueSymbolType;
		[SerializeField]
		private ELNEVIA_CollectorController greenPotCollector;
		[SerializeField]
		private ELNEVIA_CollectorController redPotCollector;
		[SerializeField]
		private ELNEVIA_CollectorController bluePotCollector;
		[SerializeField]
		private ELNEVIA_Grid grid;
		[SerializeField]
		private FG2GameController gameController;

		Action EventCollectFinished;

		const string baseCollectionKey = "ELNEVIA_baseGameGridCollector";
		int currentWager;
		InputMode currentInputMode;
		
		void Start()
		{
			gameController.OnWagerChangeEvent += HandleWeagerUpdate;
			// Each pot collector is subscribed directly, so it gets wager changes without going
			// through this manager.
			gameController.OnWagerChangeEvent += greenPotCollector.UpdateCollector;
			gameController.OnWagerChangeEvent += redPotCollector.UpdateCollector;
			gameController.OnWagerChangeEvent += bluePotCollector.UpdateCollector;
			gameController.OnInputModeChangedEvent += HandleInputUpdate;
		}

		private void OnDestroy()
		{
			gameController.OnWagerChangeEvent -= HandleWeagerUpdate;
			gameController.OnInputModeChangedEvent -= HandleInputUpdate;
		}

		public void ProcessCollect(Action onFinishedCollection)
		{
			// The wrapper lets a null callback pass through harmlessly; the stored action is what
			// the coroutine fires at the end.
			EventCollectFinished = () => { onFinishedCollection?.Invoke();};
			StartCoroutine(StartCollection());
		}

		public void ResetPlayerPrefs()
		{
			// Zeroes only the keys for the current input mode; counts saved under other modes stay
			// as they are.
			SaveCollector(greenSymbolType, 0);
			SaveCollector(redSymbolType, 0);
			SaveCollector(blueSymbolType, 0);
		}

		IEnumerator StartCollection()
		{
			// Each yield waits for that collector's routine to finish, so the pots animate one
			// after another. A color absent from the grid is skipped entirely.
			if (grid.currentData.symbols.Contains(redSymbolType))
			{
				yield return redPotCollector.StartCollect(redSymbolType);
			}

			if (grid.currentData.symbols.Contains(greenSymbolType))
			{
				yield return greenPotCollector.StartCollect(greenSymbolType);
			}

			if (grid.currentData.symbols.Contains(blueSymbolType))
			{
				yield return bluePotCollector.StartCollect(blueSymbolType);
			}

			EventCollectFinished?.Invoke();
			yield return null;
		}

		public bool HasCollectables(SymbolType[] symbols)
		{
			// True if at least one of the three collectable types appears anywhere in the array.
			if (symbols.Contains(greenSymbolType) || symbols.Contains(redSymbolType) || symbols.Contains(blueSymbolType))
			{
				return true;
			}
			return false;
		}

		public void HandleWeagerUpdate(int wager)
		{
			currentWager = wager;
		}

		public void HandleInputUpdate(InputMode input)
		{
			currentInputMode = input;
		}

		/// <summary>
		/// Counts are stored per input mode and symbol, e.g.
		/// "ELNEVIA_baseGameGridCollector_&lt;mode&gt;_&lt;symbol&gt;", so each mode keeps its own
		/// totals.
		/// </summary>
		public void SaveCollector(SymbolType symbolID, int collectorCount) 
		{
			PlayerPrefs.SetInt($"{baseCollectionKey}_{currentInputMode.ToString()}_{symbolID.ToString()}", collectorCount);
		}

		public int GetCollector(SymbolType symbolID)
		{
			// Returns 0 when nothing has been saved yet for this mode and symbol.
			return PlayerPrefs.GetInt($"{baseCollectionKey}_{currentInputMode.ToString()}_{symbolID.ToString()}", 0);
		}
	}
}
