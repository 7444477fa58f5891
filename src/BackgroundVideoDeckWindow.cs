/*
 * Canvas-group window that only exposes an inspector-assigned video clip, image, material and
 * background camera for other code.
 */
using UnityEngine;
using UnityEngine.Video;


public class BackgroundVideoDeckWindow : CanvasGroupVideoDeckWindow
{
    [field: SerializeField] public VideoClip videoClip { get; private set; }
    [field: SerializeField] public Sprite image { get; private set; }
    [field: SerializeField] public Material material { get; private set; }
    [field: SerializeField] public Camera backgroundCamera { get; private set; }
}
