/*
 * Pairs a condition list with an ActionChain that runs once they hold. TutorialManager polls
 * Meets, calls Start when it is true, then Update each frame; IsDisposed and the Update result
 * come straight from the chain, while IsStarted is tracked here.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tutorial
{
    public class Trigger
    {
        protected List<ConditionBase> _conditions;
        protected ActionChain _actionChain;

        private bool _isStarted = false;

        public Trigger(List<ConditionBase> conditions, ActionChain actionChain)
        {
            _conditions = conditions;
            _actionChain = actionChain;
        }

        public bool IsDisposed
        {
            get { return _actionChain.IsDisposed; }
        }

        public bool IsStarted
        {
            get { return _isStarted; }
        }

        public virtual bool Meets()
        {
            foreach (ConditionBase condition in _conditions)
            {
                // Every condition must hold; checking stops at the first that fails, and an empty
                // list always meets.
                if (!condition.Meet())
                    return false;
            }
            return true;
        }

        public void Start()
        {
            // IsStarted stays true after the chain finishes; TutorialManager checks it so the same
            // trigger is not started twice.
            _isStarted = true;
            _actionChain.Start();
        }

        public bool Update()
        {
            return _actionChain.Update();
        }

        public void End()
        {
            _actionChain.End();
        }

        public static Trigger Create( List<ConditionBase> conditions, ActionChain actionChain )
        {
            return new Trigger( conditions, actionChain );
        }
    }
}
