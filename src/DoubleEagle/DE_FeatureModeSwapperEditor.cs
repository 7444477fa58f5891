/*
 * Editor button that cycles through feature definitions, each a set of cameras, enabling the next
 * feature's cameras and disabling all the others.
 */
using System;

using NaughtyAttributes;

using UnityEngine;


namespace DoubleEagle
{
	sealed class DE_FeatureModeSwapperEditor : MonoBehaviour
	{
		[Serializable]
		class FeatureRenderingDefinition
		{
			[SerializeField] private Camera[] cameras;

			public void SetVisisble( bool visible )
			{
				for ( int i = 0; i < cameras.Length; i++ )
				{
					cameras[ i ].enabled = visible;
				}
			}
		}

		[SerializeField] private FeatureRenderingDefinition[] features;

		[ReadOnly][SerializeField] private int currentFeature;
		
		[Button("Swap Feature", EButtonEnableMode.Editor)]
		private void Swap(  )
		{
			// Mathf.Repeat wraps the index: with three features, 2 + 1 becomes 0.
			currentFeature = (int)Mathf.Repeat( currentFeature + 1,  features.Length );
			
			for (int i = features.Length - 1; i >= 0; i--)
			{
				if ( i != currentFeature )
				{
					features[ i ].SetVisisble( false );
				}
			}
			
			// Enabling after the loop keeps a camera that is shared with another feature switched
			// on.
			features[ currentFeature ].SetVisisble( true );
		}

	}
	
	
}
