/*
 * Keeps a random subset of preset ground traps and deletes the rest. _trapCount distinct indexes
 * are drawn, and each kept trap's RandomGroundTrapUpdater gets a spawn delay. The controller
 * destroys itself after _lifeTime.
 */
using UnityEngine;
using System.Collections.Generic;

public class RandomGroundTrapController : MonoBehaviour
{
	public Transform[]		_trapList;

	public float[]			_spawnDelayList;

	public int				_trapCount;

	public float			_lifeTime;
	
	private List<int>		_activeTrapIndexes = new List<int>();

	void Awake()
	{
		// The loop ends only once _trapCount distinct indexes are drawn, so it needs _trapCount to
		// be no greater than the number of traps.
		while( _activeTrapIndexes.Count < _trapCount)
		{
			int randIndex = Random.Range( 0, _trapList.Length);
			if( !_activeTrapIndexes.Contains( randIndex))
			{
				_activeTrapIndexes.Add( randIndex);
			}
		}

		// Delays follow trap order, not draw order: if traps 3 and 1 are kept, trap 1 gets
		// _spawnDelayList[0] and trap 3 gets [1].
		int		spawnDelayIndex = 0;
		for( int iTrap = 0; iTrap < _trapList.Length; ++iTrap)
		{
			if( !_activeTrapIndexes.Contains( iTrap))
			{
				Destroy( _trapList[iTrap].gameObject, 0.0f);
			}
			else
			{
				RandomGroundTrapUpdater updater = _trapList[iTrap].GetComponentInChildren<RandomGroundTrapUpdater>();
				if( null != updater)
				{
					updater._spawnDelay = _spawnDelayList[ spawnDelayIndex];
				}
				++spawnDelayIndex;
			}
		}

		Destroy( transform.gameObject, _lifeTime);
	}
}
