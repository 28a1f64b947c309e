/*
 * Wraps one elapsed-time value, set only through its constructor.
 */
namespace FluentBehaviourTree
{
	public struct TimeData
	{
		public float deltaTime;

		public TimeData(float deltaTime)
		{
			this.deltaTime = deltaTime;
		}
	}
}
