/*
 * Subclass of CollectorTrail that adds no members or behaviour of its own.
 */
using QuavoVia.Easing;
using UnityEngine;

namespace Slot.ELNEVIA
{
	public class FG2Slot_CollectorTrail : CollectorTrail
	{
		
	}
}
