/*
 * Left Ctrl+H swaps between two sets of tool objects: each press flips a flag, activates the hydra
 * set to match it and sets the simple set to the opposite. Nothing is applied at start, so the
 * scene's initial active states remain until the first press.
 */
using UnityEngine;

public class HydraToolsController : MonoBehaviour
{
    [SerializeField] private GameObject[] simpleTools;
    [SerializeField] private GameObject[] hydraTools;
    bool hydraToolsActive = false;

    private void Update()
    {
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.H))
        {
            hydraToolsActive = !hydraToolsActive;
            for (int i = 0; i < hydraTools.Length; i++)
            {
                hydraTools[i].SetActive(hydraToolsActive);
            }
            for (int i = 0; i < simpleTools.Length; i++)
            {
                simpleTools[i].SetActive(!hydraToolsActive);
            }
        }
    }
}
