/*
 * Composite node that returns the first child result that is not Success, Failure or Running, and
 * skips the rest. It returns Success when all children succeed or there are none. Each tick
 * restarts at the first child.
 */
using System.Collections.Generic;

namespace FluentBehaviourTree
{
	public class SequenceNode : IBehaviourTreeNode, IParentBehaviourTreeNode
	{
		private string name;
		private List<IBehaviourTreeNode> children = new List<IBehaviourTreeNode>();

		public SequenceNode(string name)
		{
			this.name = name;
		}
		#region IBehaviourTreeNode implementation
		public BehaviourTreeStatus Tick(TimeData time)
		{
			foreach (var node in this.children)
			{
				var res = node.Tick(time);
				if (res != BehaviourTreeStatus.Success)
				{
					return res;
				}
			}
			return BehaviourTreeStatus.Success;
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
