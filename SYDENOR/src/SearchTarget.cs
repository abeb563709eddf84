/*
 * Marks an object a SearchDetect can notice and ties it to an owner that holds its targets and the
 * detectors watching them. InitTarget must run before the owner-based members are used.
 * checkDetect is where a detector registers with the owner, within the owner's capacity.
 */
using UnityEngine;

namespace SYDENOR
{
    public class SearchTarget : MonoBehaviour
    {
        public SearchSourceType _sourceType;
        public float _value;


        [SerializeField] private float _radius;
        private SphereCollider _collider;
        SearchTargetUser _user;
        public float radius
        {
            get { return _radius; }
            // Also resizes the SphereCollider fetched in Awake, keeping it equal to the radius
            // that Detector range checks add.
            set { _radius = value; _collider.radius = _radius; }
        }
        private void Awake()
        {
            _collider = GetComponent<SphereCollider>();
            _collider.radius = _radius;
        }

        public SearchTargetUser user => _user;
        public float _prioprity => _user.GetPriority();
        public float _capcity => _user.GetCapacity();

        public void InitTarget(SearchTargetUser user)
        {
            this._user = user;
            user.AddTarget(this);
        }

        /// <summary>
        /// Scans the owner's detect list from the end, dropping and logging each detector that no
        /// longer has this owner in focus. Returns true once target is found already listed.
        /// </summary>
        public bool flush_and_check_contains(SearchDetect target)
        {
            var arr = user.GetDetectList();
            // 检查 user 列表是否过期，检查 user 是否已经包含 target 
            for (int i = arr.Count - 1; i >= 0; i--)
            {
                var detect = arr[i];

                if (!detect.checkTargetInFocus(this))
                {
                    arr.RemoveAt(i);
                    SLog.Error(gameObject, "检测到未删除的 humanDetect对象 " + detect.gameObject);
                    continue;
                }

                if (detect == target)
                {
                    return true;
                }
            }



            return false;
        }

        public bool checkDetect(SearchDetect detect)
        {
            var arr = user.GetDetectList();
            // Capacity is tested before stale entries are pruned; with capacity 2 and two listed
            // detectors, the request is refused.
            if (arr.Count >= _user.GetCapacity())
            {
                return false;
            }

            if (flush_and_check_contains(detect))
            {
                return false;
            }

            arr.Add(detect);

            return true;
        }
    }

}
