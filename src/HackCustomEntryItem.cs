/*
 * One pooled row of the debug entry list, showing a name and one input control: a toggle, int
 * field, float field, text field or button, chosen by whichever Set call configures it. Every Set
 * call, and each spawn and despawn, first clears the listeners on all five controls and hides
 * them. This means a reused row never keeps the previous owner's callback or control.
 */
using QuavoVia.Pool;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HackCustomEntryItem : PoolObjectBehaviour
{
	[SerializeField] private TMP_Text entryNameText;
	[SerializeField] private Toggle boleanField;
	[SerializeField] private TMP_InputField intField;
	[SerializeField] private TMP_InputField floatField;
	[SerializeField] private TMP_InputField stringField;
	[SerializeField] private Button buttonField;

	public void SetBoleanEntry(string entryName, bool startValue, Action<bool> onValueChanged)
	{
		ResetReferences();
		boleanField.gameObject.SetActive(true);
		entryNameText.text = entryName;
		boleanField.isOn = startValue;
		boleanField.onValueChanged.AddListener(onValueChanged.Invoke);
	}

	public void SetIntEntry(string entryName, int startValue, Action<int> onValueChanged)
	{
		ResetReferences();
		intField.gameObject.SetActive(true);
		entryNameText.text = entryName;
		intField.SetTextWithoutNotify(startValue.ToString());
		intField.onValueChanged.AddListener((value) =>
		{
			// Text that fails int.TryParse, such as an empty field or a lone minus sign while
			// typing, is ignored rather than reported, so the callback only ever receives whole
			// numbers.
			if (int.TryParse(value, out int parsed))
				onValueChanged?.Invoke(parsed);
		});
	}

	public void SetFloatEntry(string entryName, float startValue, Action<float> onValueChanged)
	{
		ResetReferences();
		floatField.gameObject.SetActive(true);
		entryNameText.text = entryName;
		// ToString here and float.TryParse below both use the current culture, so the shown start
		// value parses back the same way.
		floatField.SetTextWithoutNotify(startValue.ToString());
		floatField.onValueChanged.AddListener((value) =>
		{
			if (float.TryParse(value, out float parsed))
				onValueChanged?.Invoke(parsed);
		});
	}

	public void SetStringEntry(string entryName, string startValue, Action<string> onValueChanged)
	{
		ResetReferences();
		stringField.gameObject.SetActive(true);
		entryNameText.text = entryName;
		stringField.SetTextWithoutNotify(startValue);
		stringField.onValueChanged.AddListener(onValueChanged.Invoke);
	}

	public void SetButtonEntry(string entryName, Action onValueChanged)
	{
		ResetReferences();
		buttonField.gameObject.SetActive(true);
		entryNameText.text = entryName;
		buttonField.onClick.AddListener(onValueChanged.Invoke);
	}

	/// <summary>
	/// Shared reset used by every Set method and by OnSpawn and OnDespawn; afterwards the row shows
	/// only its name text until a Set method activates one control.
	/// </summary>
	private void ResetReferences()
	{
		boleanField.onValueChanged.RemoveAllListeners();
		intField.onValueChanged.RemoveAllListeners();
		floatField.onValueChanged.RemoveAllListeners();
		stringField.onValueChanged.RemoveAllListeners();
		buttonField.onClick.RemoveAllListeners();

		boleanField.gameObject.SetActive(false);
		intField.gameObject.SetActive(false);
		floatField.gameObject.SetActive(false);
		stringField.gameObject.SetActive(false);
		buttonField.gameObject.SetActive(false);
	}

	public override void OnSpawn()
	{
		base.OnSpawn();
		ResetReferences();
	}

	public override void OnDespawn()
	{
		base.OnDespawn();
		ResetReferences();
	}

	private void OnDestroy()
	{
		// On destruction the event objects themselves are dropped, not just their listeners.
		boleanField.onValueChanged = null;
		intField.onValueChanged = null;
		floatField.onValueChanged = null;
		stringField.onValueChanged = null;
		buttonField.onClick = null;
	}
}
