/*
 * Keeps one volume group per group id, plus a default group for an empty id, and picks one active
 * volume in each group. Enter and exit calls only edit a group's queue. The choice is made in
 * Update, so OnVolumeActive and OnVolumeInactive fire on the frame after the change. Within a
 * group the highest-priority queued volume wins, and the replaced volume is kept as the previous
 * one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
    /// <summary>
    /// 体积管理
    /// 管理所有group
    /// 功能入口
    /// </summary>
    public class SVolumeManager : SSingleton<SVolumeManager>
    {
        private Dictionary<String, SVolumeGroup> _groupDict = new Dictionary<string, SVolumeGroup>();

        [Header("（系统生成）存在的group")] public List<SVolumeGroup> _groupList = new List<SVolumeGroup>();

        public SVolumeGroup _defaultGroup = new SVolumeGroup();

        private SVolumeGroup get_or_create_group(String groupId)
        {
            // A null or empty id maps to _defaultGroup, which is kept out of the dictionary and
            // list and updated separately. Any other id creates its group on first use, even when
            // the call is a query such as GetCurrVolume.
            if (String.IsNullOrEmpty(groupId)) return _defaultGroup;

            SVolumeGroup g;
            if (!_groupDict.TryGetValue(groupId, out g))
            {
                g = new SVolumeGroup();
                g._volumeGroupId = groupId;

                _groupDict.Add(groupId, g);
                _groupList.Add(g);
            }
            return g;
        }

        public void TriggerEnterVolume(SVolume volume)
        {
            SVolumeGroup group = get_or_create_group(volume._volumeGroupId);
            group.TriggerEnterVolume(volume);
        }

        public void TriggerExitVolume(SVolume volume)
        {
            SVolumeGroup group = get_or_create_group(volume._volumeGroupId);
            group.TriggerExitVolume(volume);
        }
        
        public SVolume GetQueueLast(string groupId = null)
        {
            SVolumeGroup group = get_or_create_group(groupId);
            return group.GetQueueLast();
        }

        public SVolume GetQueueFirst(string groupId = null)
        {
            SVolumeGroup group = get_or_create_group(groupId);
            return group.GetQueueFirst();
        }

        public SVolume GetPrevVolume(string groupId = null)
        {
            SVolumeGroup group = get_or_create_group(groupId);
            return group.GetPrevVolume();
        }

        public SVolume GetCurrVolume(string groupId = null)
        {
            SVolumeGroup group = get_or_create_group(groupId);
            return group.GetCurrVolume();
        }

        void Update()
        {
            // Runs every group once per frame, the default group first.
            _defaultGroup.UpdateGroup();
            for (int i = 0; i < _groupList.Count; i++)
            {
                _groupList[i].UpdateGroup();
            }
        }
    }

    /// <summary>
    /// 体积组 同一个组内有多个触发的体积 按照优先级激活一个体积 
    /// </summary>
    [System.Serializable]
    public class SVolumeGroup
    {
        public string _volumeGroupId;

        [Header("（系统生成） 触发的体积队列 后面的是最新的")]
        public List<SVolume> _volumeQueue = new List<SVolume>();

        [Header("(系统生成) 最后接触的volume（不一定在队列中）")]
        public SVolume _prevVolume;
        
        [Header("(系统生成) 当前激活的volume")]
        public SVolume _currVolume;

        public void TriggerEnterVolume(SVolume volume)
        {
            // Duplicates are skipped, so each volume appears once and keeps the spot of its first
            // entry.
            if (_volumeQueue.Contains(volume))
            {
                return;
            }
            _volumeQueue.Add(volume);
        }

        public void TriggerExitVolume(SVolume volume)
        {
            // _prevVolume here records the last exited volume.
            if (_volumeQueue.Contains(volume))
            {
                _volumeQueue.Remove(volume);
                _prevVolume = volume;
            }
        }

        public SVolume GetQueueLast()
        {
            int c = _volumeQueue.Count - 1;
            if (c < 0)
            {
                return null;
            }
            return _volumeQueue[c];
        }
        
        public SVolume GetQueueFirst()
        {
            if (_volumeQueue.Count <= 0)
            {
                return null;
            }
            return _volumeQueue[0];
        }

        public SVolume GetPrevVolume()
        {
            return _prevVolume;
        }

        public SVolume GetCurrVolume()
        {
            return _currVolume;
        }

        public void UpdateGroup()
        {
            // With nothing queued, the current volume is deactivated once, recorded as the
            // previous one, and the group is left with no current volume.
            if (_volumeQueue.Count <= 0)
            {
                // For example, with queue [A] and A current, exiting A sets _prevVolume to A. The
                // next update then deactivates A and clears the current volume.
                if (_currVolume != null)
                {
                    _currVolume.OnVolumeInactive();
                    _prevVolume = _currVolume;
                    _currVolume = null;
                }
                return;
            }

            SVolume max = _volumeQueue[0];
            
            // Strict > keeps the earliest queued volume among equal priorities. For example, queue
            // [A(1), B(3), C(3)] picks B.
            for (int i = 1; i < _volumeQueue.Count; i++)
            {
                SVolume sv = _volumeQueue[i];
                if (sv._priority > max._priority)
                {
                    max = sv;
                }
            }

            // Switches only when the winner changes. The old current volume is deactivated and
            // becomes _prevVolume.
            if (max != _currVolume)
            {
                _currVolume?.OnVolumeInactive();
                // This overwrites the exited volume that TriggerExitVolume stored, so after a
                // switch _prevVolume holds the volume that was current rather than the last one
                // left.
                _prevVolume = _currVolume;
                _currVolume = max;
                _currVolume.OnVolumeActive();
            }
        }
    }
}
