/*
 * Composite node that runs its children one at a time in list order, moving to the next only when
 * the current child reports done.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
    [Serializable]
    public class SequenceNode : BaseNode
    {
        public int _nodeIndex;
        int _currentNode = 0;

        public override void OnReset()
        {
            // The list is created lazily, so a node added before its children has none yet.
            for (int i = 0; _childrenNodes != null && i < _childrenNodes.Count; i++)
            {
                _childrenNodes[i].Reset();
            }

            _currentNode = 0;
        }

        public override void OnNodeInit()
        {
            _currentNode = 0;
        }

        public override bool OnNodeUpdate()
        {
            List<BaseNode> nodes = GetTempChildren(this);
            if (nodes != null)
            {
                if (_currentNode >= nodes.Count)
                {
                    return true;
                }

                // Advancing takes one tick per child, and completion is reported one tick later.
                // With two children that each finish at once, ticks 1 and 2 advance and tick 3
                // returns true; with no children the node ends on the first tick.
                if (nodes[_currentNode].NodeUpdate())
                    ++_currentNode;
            }

            return false;
        }


    }
}
