/*
 * Subclasses the character controller but empties Awake and Start, so the base versions never run.
 */
using UnityEngine;

public class ItemSpawnerBehaviour : TorchCharacterController {
	
	public int _dropBoxId;

	public float _initialDelay = 1.0f;
	public float _respwanInterval = 5.0f;

	protected override void Awake()
	{
	}

	protected override void Start()
	{
	}
}
