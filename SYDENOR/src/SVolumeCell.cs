/*
 * Forwards 3D trigger entry and exit of an object carrying the volume's trigger tag to the owning
 * SVolume, which sets itself as owner in its Awake. An empty trigger tag turns the cell off. Cells
 * need 3D trigger colliders, because 2D contacts never reach these methods.
 */
using UnityEngine;

namespace SYDENOR
{
    public class SVolumeCell : MonoBehaviour
    {
        private SVolume _volume;

        public SVolume volume
        {
            set { this._volume = value; }
        }

        // 当触发器开始接触时
        private void OnTriggerEnter(Collider other)
        {
            Transform target = other.transform;
            string triggerTag = _volume._volumeTriggerTag;
            if (!string.IsNullOrEmpty(triggerTag) && target.gameObject.CompareTag(triggerTag))
            {
                _volume.trigger_cell_enter();
            }
        }

        // 当触发器离开接触时
        private void OnTriggerExit(Collider other)
        {
            Transform target = other.transform;
            string triggerTag = _volume._volumeTriggerTag;
            if (!string.IsNullOrEmpty(triggerTag) && target.gameObject.CompareTag(triggerTag))
            {
                _volume.trigger_cell_exit();
            }
        }
    }
}
