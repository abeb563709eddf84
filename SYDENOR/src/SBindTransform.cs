/*
 * Makes this object follow a target transform with a fixed offset; the target is resolved by name
 * in Awake when none is assigned, and the position is applied every physics step.
 */
using UnityEngine;
namespace SYDENOR
{
    public class SBindTransform : MonoBehaviour
    {
        public Transform _target;
        public Vector3 _offset;
        public string _findByName;
        public bool _onlyX = false;
        void Awake()
        {
            if (_target == null)
            {
                // GameObject.Find searches only active objects and returns null when none has this
                // name, and reading transform then throws.
                _target = GameObject.Find(_findByName).transform;
            }
        }

        void FixedUpdate()
        {
            if (_onlyX)
            {
                // Only x follows the target; y and z keep this object's own values.
                var tp = transform.position;
                tp.x = _target.position.x + _offset.x;
                transform.position = tp;
            }
            else
            {
                transform.position = _target.position + _offset;
            }

        }
    }
}
