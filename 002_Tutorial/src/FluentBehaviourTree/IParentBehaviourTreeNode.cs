namespace FluentBehaviourTree
{
	/// <summary>
	/// A node that holds child nodes.
	/// </summary>
	public interface IParentBehaviourTreeNode : IBehaviourTreeNode
	{
		void AddChild(IBehaviourTreeNode child);
	}
}
