/*
 * A volume is a set of child SVolumeCell triggers that acts as one area. Cells report the tagged
 * object entering and leaving, and the volume counts how many cells hold it. It forwards each
 * entry and the final exit to the SVolumeManager singleton, which picks the active volume per
 * group. The manager then calls OnVolumeActive or OnVolumeInactive, and these are passed on to an
 * SVolumeReceiver on the same object if there is one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
    /// <summary>
    /// 体积功能
    /// 当检测到cell进出时 会进入volumes的队列
    /// volumes 按照优先级来决定是否激活
    /// </summary>
    public class SVolume : MonoBehaviour
    {
        private const string TAG = "SVolume";

        public List<SVolumeCell> _cells = new List<SVolumeCell>();

        [Header("所属的group，不填写为默认group")]
        public string _volumeGroupId;

        public string _volumeTriggerTag = "player";

        [Header("体积优先级 越高越优先")] public int _priority;

        private SVolumeReceiver _receiver;

        // Cells the trigger object is inside right now.
        private int _enteredCells;

        private void func_register_cells()
        {
            // Includes inactive children and this object itself, and appends to whatever the list
            // already holds.
            SVolumeCell[] arr = GetComponentsInChildren<SVolumeCell>(true);
            _cells.AddRange(arr);
            for (int i = 0; i < arr.Length; i++)
            {
                SVolumeCell cell = arr[i];
                cell.volume = this;
            }
        }

        public void trigger_cell_enter()
        {
            _enteredCells++;
            // Reported on every cell entry; the group ignores a volume that is already in its
            // queue.
            SSingleton<SVolumeManager>.Instance.TriggerEnterVolume(this);
        }

        /// <summary>
        /// The volume leaves the queue only when the last cell the player was inside is exited.
        /// </summary>
        public void trigger_cell_exit()
        {
            // For example, with overlapping cells A and B: enter A (count 1), enter B (2), exit A
            // (1, still queued), exit B (0, removed).
            if (--_enteredCells > 0)
            {
                return;
            }
            SSingleton<SVolumeManager>.Instance.TriggerExitVolume(this);
        }
        
        private void Awake()
        {
            func_register_cells();
            _receiver = GetComponent<SVolumeReceiver>();
        }

        public void OnVolumeActive()
        {
            _receiver?.OnVolumeEvent(SVolumeEvents.Active, this);
        }

        public void OnVolumeInactive()
        {
            _receiver?.OnVolumeEvent(SVolumeEvents.Inactive, this);
        }

        public T GetData<T>() where T : Component
        {
            return GetComponent<T>();
        }

        public void SetVisible(bool visible)
        {
            for (int i = 0; i < _cells.Count; i++)
            {
                foreach (var r in _cells[i].GetComponentsInChildren<Renderer>(true))
                {
                    r.enabled = visible;
                }
            }
        }
    }
}
