using System.Collections.Generic;

namespace FluentBehaviourTree
{
	/// <summary>
	/// Composite node that ticks every child on each call, with no early exit, and counts successes
	/// and failures; Running results count toward neither.
	/// </summary>
	public class ParallelNode : IBehaviourTreeNode, IParentBehaviourTreeNode
	{
		private string name;
		private List<IBehaviourTreeNode> children = new List<IBehaviourTreeNode>();
		private int numRequiredToFail;
		private int numRequiredToSucceed;

		public ParallelNode(string name, int numRequiredToFail, int numRequiredToSucceed)
		{
			this.name = name;
			this.numRequiredToFail = numRequiredToFail;
			this.numRequiredToSucceed = numRequiredToSucceed;
		}

		#region IBehaviourTreeNode implementation
		public BehaviourTreeStatus Tick(TimeData time)
		{
			int succeededCount = 0;
			int failedCount = 0;

			foreach (var child in this.children)
			{
				var currentChildStatus = child.Tick(time);

				switch (currentChildStatus)
				{
				case BehaviourTreeStatus.Success:
					succeededCount++;
					break;
				case BehaviourTreeStatus.Failure:
					failedCount++;
					break;
				}
			}

			// Success is checked first, so it wins when both thresholds are met. With a required
			// success count of 1 and a required failure count of 2, one success returns Success
			// even if two children fail. A threshold of 0 disables that outcome, leaving Running.
			if (numRequiredToSucceed > 0 && succeededCount >= numRequiredToSucceed)
			{
				return BehaviourTreeStatus.Success;
			}
			if (numRequiredToFail > 0 && failedCount >= numRequiredToFail)
			{
				return BehaviourTreeStatus.Failure;
			}
			return BehaviourTreeStatus.Running;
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
