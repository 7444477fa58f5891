/*
 * Contract for a listener that receives game event items of type T through Invoke.
 */
using _Core._Scripts.Entities;
using UnityEngine;
using UnityEngine.Scripting;
using Lannovan.GameTerminal.Slots;

namespace Scriptable.Events
{
	public interface IGameEventListener<T>
	{
		void Invoke(T item);
	}
}
