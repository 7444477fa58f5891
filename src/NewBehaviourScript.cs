/*
 * Deserializes the assigned JSON text into math properties on Awake and logs the pick'em
 * multiplier at index 3 as an error.
 */
using Newtonsoft.Json;
using UnityEngine;

public class NewBehaviourScript : MonoBehaviour
{
    public TextAsset t;

    private void Awake()
    {
        var mathProperties = JsonConvert.DeserializeObject<Lannovan.GameTerminal.Slots.FG2MathProperties>(t.text);
        Debug.LogError(mathProperties.Pickem.Multipliers.Multiplier[3]);
    }
}
