/*
 * Non-generic base that lets extreme-mode swappers of any type be found and toggled together.
 */
using UnityEngine;


namespace DoubleEagle
{
	public abstract class DE_ExtremeModeSwapperHandlerBase : MonoBehaviour
	{
		public abstract void SetExtremeMode(bool extremeMode);
		

		void Start()
		{
			Singleton<AbstractGameController>.InstanceAs<DE_GameController>( );
			
		}
	}
}
