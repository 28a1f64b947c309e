namespace FluentBehaviourTree
{
	/// <summary>
	/// A node of a behaviour tree.
	/// </summary>
	public interface IBehaviourTreeNode
	{
		BehaviourTreeStatus Tick(TimeData time);
	}
}
