/*
 * Base of a small tree of update nodes. Each node is ticked once per call until it reports that it
 * has finished. NodeUpdate runs OnNodeInit once after each Reset, then OnNodeUpdate, and switches
 * the node off when that returns true. Later calls return true without doing any work until Reset
 * or AddNode turns the node back on. Subclasses override the three virtual hooks, and composite
 * nodes walk _childrenNodes through GetTempChildren.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace SYDENOR
{
    [Serializable]
    public class BaseNode
    {
        protected bool _activeFlag = true;

        List<BaseNode> _tempChildren;

        public BaseNode _parentNodes;

        //nodes
        protected List<BaseNode> _childrenNodes; // 節點內容

        protected bool _initFlag = false;

        /// <summary>
        /// Copies target's children into this node's reused buffer, so a caller can iterate while a
        /// child adds or removes nodes. The list is cleared on the next call, so callers must not
        /// keep it. An empty list comes back when target has no children yet.
        /// </summary>
        public List<BaseNode> GetTempChildren(BaseNode target)
        {
            if (_tempChildren == null)
            {
                _tempChildren = new List<BaseNode>();
            }

            _tempChildren.Clear();

            List<BaseNode> childs = target._childrenNodes;
            if (childs == null)
            {
                return _tempChildren;
            }

            foreach (var child in childs)
            {
                _tempChildren.Add(child);
            }

            return _tempChildren;
        }

        public void SetActiveFlag(bool activeflag)
        {
            _activeFlag = activeflag;
        }

        /// <summary>
        /// The added node is reset at once, so a node that already ran or finished starts again as
        /// active and uninitialised.
        /// </summary>
        public void AddNode(BaseNode node)
        {
            if (_childrenNodes == null)
            {
                _childrenNodes = new List<BaseNode>();
            }

            _childrenNodes.Add(node);
            node.Reset();
        }

        public void ClearNodes()
        {
            if (_childrenNodes != null)
                _childrenNodes.Clear();
        }


        public void RemoveNode(BaseNode node)
        {
            if (_childrenNodes != null)
                _childrenNodes.Remove(node);
        }

        public bool IsNodeActive()
        {
            return _activeFlag;
        }

        // 遞迴更新用
        public bool update_node()
        {
            if (_activeFlag == false)
            {
                return true;
            }

            return NodeUpdate();
        }

        public void Reset()
        {
            // OnReset lets a composite node reset its children and a timed node its timer.
            _initFlag = false;
            _activeFlag = true;
            OnReset();
        }

        /// <summary>
        /// An inactive node counts as finished, so composites can keep polling finished children
        /// without running them again.
        /// </summary>
        public bool NodeUpdate()
        {
            if (_activeFlag == false)
                return true;

            if (!_initFlag)
            {
                OnNodeInit();
                _initFlag = true;
            }

            bool isEnd = OnNodeUpdate();



            if (isEnd)
            {
                _activeFlag = false;
            }

            return isEnd;
        }

        public virtual void OnReset()
        {

        }

        public virtual void OnNodeInit()
        {

        }

        /// <summary>
        /// The default hook finishes on the first update.
        /// </summary>
        public virtual bool OnNodeUpdate()
        {
            return true;
        }
    }
}
