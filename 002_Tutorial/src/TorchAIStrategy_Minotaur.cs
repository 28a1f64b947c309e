/*
 * Skips the base start-up when no UI manager instance exists.
 */
using UnityEngine;

public class TorchAIStrategy_Minotaur : TorchAIStrategy {
	protected override void Start()
	{
		if (null == UIManager.instance) {
			return;
		}
					
		base.Start();
	}	
}
