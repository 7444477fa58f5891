/*
 * Generic base holding a default and an extreme-mode value, plus the target that subclasses apply
 * one of them to.
 */
using System;

using UnityEngine;


namespace DoubleEagle
{
	[Serializable]
	public abstract class DE_ExtremeModeSwapperHandler<DATATYPE, TARGET> : DE_ExtremeModeSwapperHandlerBase
	{
		[SerializeField] protected DATATYPE defaultMode;
		[SerializeField] protected DATATYPE extremeMode;
		[SerializeField] protected TARGET   target;
	}
}
