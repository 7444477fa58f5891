/*
 * Starts the capture threads on Awake, requests one 1920x1080 capture of monitor 0 on Start, and
 * stops the threads on destroy.
 */
using UnityEngine;

public class DxCaptureTest : MonoBehaviour
{
    DxCapture capture;

    private void Awake()
    {
        capture = new DxCapture();
        capture.initialize();

    }

    void Start()
    {
        capture.capture("c:\\temp\\capture.bmp", 0, 1920, 1080);
    }

    private void OnDestroy()
    {
        capture.close();
    }
}
