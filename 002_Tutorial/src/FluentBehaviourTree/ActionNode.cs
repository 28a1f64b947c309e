/*
 * Leaf behaviour-tree node wrapping a delegate. Tick passes the time data to it and returns its
 * status unchanged; the name is stored but never read.
 */
using System;

namespace FluentBehaviourTree
{
    public class ActionNode : IBehaviourTreeNode
    {
        private string name;
        private Func<TimeData, BehaviourTreeStatus> fn;

        public ActionNode(string name, Func<TimeData, BehaviourTreeStatus> fn)
        {
            this.name = name;
            this.fn = fn;
        }

        #region IBehaviourTreeNode implementation
        public BehaviourTreeStatus Tick(TimeData time)
        {
            return fn(time);
        }
        #endregion
    }
}
