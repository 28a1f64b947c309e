/*
 * Decorator node that wraps exactly one child and flips its result: Success becomes Failure and
 * Failure becomes Success, while any other status such as Running passes through.
 */
using System;

namespace FluentBehaviourTree
{
    public class InverterNode : IBehaviourTreeNode, IParentBehaviourTreeNode
    {
        private string name;
        private IBehaviourTreeNode childNode;

        public InverterNode(string name)
        {
            this.name = name;
        }

        #region IBehaviourTreeNode implementation

        public BehaviourTreeStatus Tick(TimeData time)
        {
            if (childNode == null)
            {
                // Ticking before AddChild has been called throws instead of returning a status.
                throw new ApplicationException("InverterNode must have a child node!");
            }

            var currentResult = childNode.Tick(time);

            if (currentResult == BehaviourTreeStatus.Failure)
            {
                return BehaviourTreeStatus.Success;
            }
            else if (currentResult == BehaviourTreeStatus.Success)
            {
                return BehaviourTreeStatus.Failure;
            }
            else
            {
                return currentResult;
            }
        }

        #endregion

        #region IParentBehaviourTreeNode implementation

        public void AddChild(IBehaviourTreeNode child)
        {
            if (childNode != null)
            {
                // A second child is refused with an exception, so a tree builder must add exactly
                // one.
                throw new ApplicationException("Can't add more than a single child to InverterNode!");
            }

            childNode = child;
        }

        #endregion
    }
}
