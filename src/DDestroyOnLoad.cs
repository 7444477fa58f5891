/*
 * Keeps this GameObject alive across scene loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DDestroyOnLoad : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
