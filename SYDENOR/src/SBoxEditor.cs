#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
namespace SYDENOR
{
    public class SBoxEditor : MonoBehaviour
    {
        [SerializeField]
        private bool _visibleFlag = true;
        [SerializeField]
        SColorEnum _color;

        public Vector3 _center;
        public Vector3 _halfSize;

        private SBox _box = new SBox();
        public SBox GetBox()
        {
            _box._center = _center + transform.position;
            _box._halfSize = _halfSize;
            return _box;
        }

        public SBox GetLocalBox()
        {
            _box._center = _center;
            _box._halfSize = _halfSize;
            return _box;
        }

        public float GetMaxX()
        {
            return transform.position.x + _center.x + _halfSize.x;
        }

        public float GetMinX()
        {
            return transform.position.x + _center.x - _halfSize.x;
        }

        public float GetMaxZ()
        {
            return transform.position.z + _center.z + _halfSize.z;
        }

        public float GetMinZ()
        {
            return transform.position.z + _center.z - _halfSize.z;
        }

        void OnDrawGizmos()
        {
            if (!_visibleFlag)
            {
                return;
            }
            Gizmos.color = SColor.GetColor(_color);
            Gizmos.DrawWireCube(transform.position + _center, _halfSize * 2f);
        }


    }
}
