/*
 * Composite node that ticks every child on each update and finishes once all children report done
 * in the same tick, or never when _alwaysRun is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
    // 平行計算
    [Serializable]
    public class ParallelNode : BaseNode
    {
        public bool _alwaysRun = false; //設定是否持續執行

        //constructor
        public ParallelNode(bool alwaysRun = false)
        {
            _alwaysRun = alwaysRun;
        }

        public override void OnReset()
        {
            // The list is created lazily, so a node added before its children has none yet.
            for (int i = 0; _childrenNodes != null && i < _childrenNodes.Count; i++)
            {
                _childrenNodes[i].Reset();
            }
        }

        public override bool OnNodeUpdate()
        {
            bool ret = true;

            // Finished children return true without work, so ret stays true once all are done;
            // with no children the node finishes on the first tick.
            List<BaseNode> nodes = GetTempChildren(this);
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].NodeUpdate() == false)
                {
                    ret = false;
                }
            }

            // 是否強迫空

            if (_alwaysRun == true)
            {
                return false;
            }

            return ret;
        }

    }
}
