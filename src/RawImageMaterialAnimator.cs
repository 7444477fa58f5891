/*
 * Each frame copies the mesh renderer's material colour onto the RawImage's material, so the UI
 * tint follows it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RawImageMaterialAnimator : MonoBehaviour
{
    [SerializeField] private RawImage rawImage;
    [SerializeField] private MeshRenderer meshRenderer;

    void Reset()
    {
        rawImage = GetComponent<RawImage>();
        meshRenderer = GetComponent<MeshRenderer>();
    }

    void Update()
    {
        rawImage.material.color = meshRenderer.material.color;
    }
}
