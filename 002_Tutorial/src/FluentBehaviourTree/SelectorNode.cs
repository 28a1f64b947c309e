/*
 * Composite node that returns the first child result that is not Failure, Success or Running, and
 * skips the rest. It returns Failure when every child fails or there are none. Each tick starts
 * again from the first child.
 */
using System.Collections.Generic;

namespace FluentBehaviourTree
{
	public class SelectorNode : IBehaviourTreeNode, IParentBehaviourTreeNode
	{
		private string name;
		private List<IBehaviourTreeNode> children = new List<IBehaviourTreeNode>();

		public SelectorNode(string name)
		{
			this.name = name;
		}
		#region IBehaviourTreeNode implementation
		public BehaviourTreeStatus Tick(TimeData time)
		{
			foreach (var node in this.children)
			{
				var res = node.Tick(time);
				if (res != BehaviourTreeStatus.Failure)
				{
					return res;
				}
			}
			return BehaviourTreeStatus.Failure;
		}
		#endregion

		#region IParentBehaviourTreeNode implementation
		public void AddChild(IBehaviourTreeNode child)
		{
			this.children.Add(child);
		}
		#endregion
	}
}
