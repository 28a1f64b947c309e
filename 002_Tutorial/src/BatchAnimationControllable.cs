/*
 * Something a batch can time, start from an offset, and stop.
 */
using UnityEngine;

public abstract class BatchAnimationControllable : MonoBehaviour
{
	public abstract float GetBatchDuration();
	public abstract void BatchPlay( float offset = 0.0f );
	public abstract void BatchStop();
}
