/*
 * Empty abstract MonoBehaviour base that declares no members of its own.
 */
using UnityEngine;
using UnityEngine.Events;
using com.telbeno.cabinet;

public abstract class GameEntityBase: MonoBehaviour
{
}
