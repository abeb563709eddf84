/*
 * Adapts delegates to a node: initialization invokes _initNode if one is set, and each update
 * returns _updateNode's result, or true when no update delegate is assigned.
 */
using System;
using UnityEngine;

namespace SYDENOR
{
    public class ActionNode : BaseNode
    {
        public Action _initNode;
        public Func<bool> _updateNode;

        public override void OnReset()
        {
        }

        public override void OnNodeInit()
        {
            _initNode?.Invoke();
        }

        public override bool OnNodeUpdate()
        {
            if (_updateNode == null)
            {
                return true;
            }

            return _updateNode.Invoke();
        }
    }
}
