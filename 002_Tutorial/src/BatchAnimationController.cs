/*
 * Runs a list of animation items as timed steps and can itself be nested as an item. Consecutive
 * items marked StartWithNext share a step with the next unmarked item, and a step lasts as long as
 * its longest WaitFor plus target duration. The batch coroutine fires each item, waits out the
 * step, then moves on. Meanwhile currItems remembers the current step so BatchStop can halt its
 * targets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BatchAnimationController : BatchAnimationControllable
{
	#region Enum
	public enum BatchAnimationType {
		WAIT_FOR,
		PLAY,
		STOP,
		ACTIVATE,
		DEACTIVATE,
	}
	#endregion

	#region Serializable
	[Serializable] public class BatchAnimationItem {
		public BatchAnimationType type;
		public BatchAnimationControllable target;
		public float WaitFor = 0.0f;
		public bool StartWithNext = false;
	}
	#endregion

	#region Public
	public BatchAnimationItem[] BatchItems;
	public bool AutoPlay = false;
	#endregion

	#region Private
	private List<BatchAnimationItem> currItems = new List<BatchAnimationItem>();
	#endregion

	#region Event
	void OnEnable() {
		if( AutoPlay ) {
			BatchPlay();
		}
	}
	#endregion

	#region Method
	public void Play(float offset = 0.0f) {
		BatchPlay(offset);
	}

	public void Stop() {
		BatchStop();
	}
	#endregion

	#region Implementation of BatchAnimationControllable
	public override float GetBatchDuration() {
		float result = 0.0f;
		float localResult = 0.0f;

		// Example: A (wait 1, plays 2 s, StartWithNext) and B (wait 0.5) form a 3 s step, and C
		// (wait 3) adds 3, for a total of 6. A played target reporting 0 makes the whole batch
		// report 0.
		for( int i = 0; i < BatchItems.Length; ++i ) {
			BatchAnimationItem item = BatchItems[i];

			float targetBD = 0.0f;
			if( item.target != null && item.type == BatchAnimationType.PLAY ) {
				targetBD = item.target.GetBatchDuration();
				if( targetBD == 0.0f ) {
					// this makes batch return 0.0f;
					return 0.0f;
				}
			}

			localResult = Mathf.Max( localResult, item.WaitFor + targetBD );
			
			if( !item.StartWithNext ) {
				result += localResult;
				localResult = 0.0f;
			}
		}

		return result + localResult;
	}

	public override void BatchPlay( float offset = 0.0f ) {
		BatchStop();
		gameObject.SetActive( true );
		// The coroutine is started by name so StopCoroutine("batch") in BatchStop can end it;
		// stopping first keeps only one run going at a time.
		StartCoroutine( "batch", offset );
	}

	public IEnumerator ProcessBatchPlay(float offset = 0.0f) {
        BatchStop();
		gameObject.SetActive( true );
		yield return StartCoroutine( "batch", offset );
	}

	IEnumerator batch( float offsetLeft ) {
		// setup
		float waitFor = 0.0f;
		bool foundLooping = true;
		bool foundPlay = false;
		foreach( BatchAnimationItem item in BatchItems ) {
			float targetBD = 0.0f;

			// add
			currItems.Add( item );

			if( item.target != null ) {
				switch( item.type ) {
				case BatchAnimationType.PLAY:
				{
					float playOffset = 0.0f;
					targetBD = item.target.GetBatchDuration();
					// Each target starts at the remaining offset, capped at its own duration.
					if( offsetLeft > 0.0f ) {
						if( targetBD < offsetLeft ) {
							playOffset = targetBD;
						}
						else {
							playOffset = offsetLeft;
						}
					}

					item.target.BatchPlay( playOffset );
					foundPlay = true;
					foundLooping = foundLooping && ( targetBD == 0.0f && item.WaitFor == 0.0f );
				}
					break;
					
					
				case BatchAnimationType.STOP:
					item.target.BatchStop();
					break;
					
					
				case BatchAnimationType.ACTIVATE:
					item.target.gameObject.SetActive( true );
					break;
					
					
				case BatchAnimationType.DEACTIVATE:
					item.target.gameObject.SetActive( false );
					break;
				}
			}
			waitFor = Mathf.Max( waitFor, item.WaitFor + targetBD );

			if( !item.StartWithNext ) {
				// The step still waits its full time; the offset only shifts where targets start,
				// and it shrinks by each step's length, e.g. 2.5 becomes 1.5 after a 1 s step. The
				// wait becomes unbounded while foundLooping holds and the step played something.
				yield return new WaitForSeconds( ( foundLooping && foundPlay ) ? float.MaxValue : waitFor );
				offsetLeft = Mathf.Max( offsetLeft - waitFor, 0.0f );
				waitFor = 0.0f;
				foundPlay = false;
				currItems.Clear();
			}
		}

		// reset list
		currItems.Clear();
	}


	public override void BatchStop()
	{
		StopCoroutine( "batch" );

		foreach( BatchAnimationItem item in currItems ) {
			if( item.target != null ) {
				item.target.BatchStop();
			}
		}
		currItems.Clear();
	}
#endregion
}
