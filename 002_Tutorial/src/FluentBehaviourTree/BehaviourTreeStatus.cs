namespace FluentBehaviourTree
{
	/// <summary>
	/// The outcome of ticking a node.
	/// </summary>
	public enum BehaviourTreeStatus
	{
		Success,
		Failure,
		Running
	}
}
