/*
 * Builds a list of editable debug entries by spawning pooled HackCustomEntryItem rows under
 * contentRoot and setting each one up for a single value type. It subscribes to the game
 * controller's OnWillDestroy, and subscribes again after each load-screen fade ends. On that event
 * it despawns every spawned entry, so callers must add their entries again for the new controller.
 */
using QuavoVia.Pool;
using System;
using System.Collections.Generic;
using UnityEngine;

public class HackCustomEntryEditor : PoolManagerGeneric<HackCustomEntryItem>
{
	[SerializeField] private Transform contentRoot;

	public void AddBoleanEntry(string entryName, bool startValue, Action<bool> onValueChanged)
	{
		Spawn(Vector3.zero, Quaternion.identity, contentRoot, false, entryName).SetBoleanEntry(entryName, startValue, onValueChanged);
	}

	public void AddIntEntry(string entryName, int startValue, Action<int> onValueChanged)
	{
		Spawn(Vector3.zero, Quaternion.identity, contentRoot, false, entryName).SetIntEntry(entryName, startValue, onValueChanged);
	}

	public void AddFloatEntry(string entryName, float startValue, Action<float> onValueChanged)
	{
		Spawn(Vector3.zero, Quaternion.identity, contentRoot, false, entryName).SetFloatEntry(entryName, startValue, onValueChanged);
	}

	public void AddStringEntry(string entryName, string startValue, Action<string> onValueChanged)
	{
		Spawn(Vector3.zero, Quaternion.identity, contentRoot, false, entryName).SetStringEntry(entryName, startValue, onValueChanged);
	}

	public void AddButtonEntry(string entryName, Action onValueChanged)
	{
		Spawn(Vector3.zero, Quaternion.identity, contentRoot, false, entryName).SetButtonEntry(entryName, onValueChanged);
	}

	public void Start()
	{
		SceneLoader.OnLoadScreenFadeEndEvent += RegisterEvents;
		RegisterEvents();
	}

	private void OnDestroy()
	{
		SceneLoader.OnLoadScreenFadeEndEvent -= RegisterEvents;
		UnregisterEvents();
	}

	private void RegisterEvents()
	{
		// Removing before adding leaves a single subscription, because this runs both from Start
		// and after every load-screen fade.
		Singleton<AbstractGameController>.Instance.OnWillDestroy -= GameController_OnWillDestroy;
		Singleton<AbstractGameController>.Instance.OnWillDestroy += GameController_OnWillDestroy;
	}

	private void UnregisterEvents()
	{
		Singleton<AbstractGameController>.IfInstanceNotNull((gameController) =>
		{
			gameController.OnWillDestroy -= GameController_OnWillDestroy;
		});
	}

	private void GameController_OnWillDestroy(AbstractGameController gameController)
	{
		// Iterates over a snapshot so the loop is unaffected if Despawn changes spawnedClonesList
		// while it runs.
		List<HackCustomEntryItem> spawnedItemsCopy = new List<HackCustomEntryItem>(spawnedClonesList);
		for (int i = 0; i < spawnedItemsCopy.Count; i++)
		{
			Despawn(spawnedItemsCopy[i], 0);
		}
	}
}
