/*
 * Shows the hardware control's context owner and its other active contexts as text rows. The rows
 * are rebuilt only when the set of active contexts changes. Each rebuild destroys every sibling of
 * the template textGO, then clones the template once per row under the same parent.
 */
using System.Collections.Generic;
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using com.telbeno.common.model;
using UnityEngine;
using UnityEngine.UI;



public class HardwareControlDebugPanel : MonoBehaviour {
	public GameObject textGO;
	HashSet<ControlContext> currentContexts = new HashSet<ControlContext>();

	public void Update() {
		HashSet<ControlContext> activeContexts = Cabinet.hardwareControl.activeContexts;
		if (!currentContexts.SetEquals(activeContexts)) {
			// A copy is kept so that later changes to the live set still fail SetEquals and
			// trigger a rebuild.
			currentContexts = new HashSet<ControlContext>(activeContexts);
			updateTexts();
		}
	}

	private void updateTexts() {
		foreach (Transform child in textGO.gameObject.transform.parent) {
			if (child != textGO.transform) {
				Destroy(child.gameObject);
			}
		}

		var owner = Cabinet.hardwareControl.ContextOwner;
		GameObject ownerRow = Instantiate(textGO, textGO.transform);
		ownerRow.GetComponent<Text>().text = "Context Owner: " + owner.ToString();
		ownerRow.SetActive(true);
		ownerRow.transform.parent = textGO.transform.parent;

		foreach (var context in currentContexts) {
			if (context != owner) {
				GameObject contextRow = Instantiate(textGO, textGO.transform);
				contextRow.GetComponent<Text>().text = "Active Contexts: " + context.ToString();
				contextRow.SetActive(true);
				contextRow.transform.SetParent(textGO.transform.parent);
			}
		}
	}
}
