/*
 * MonoBehaviour holding an ordered list of point transforms that form a path. On Awake each point
 * is turned to face the next one. The last point faces the first when _loop is set, and otherwise
 * copies its neighbour, so later queries can read directions from each point's forward. add_point
 * and remove_point grow and shrink the list by creating or destroying child objects. Moving points
 * after Awake does not update their directions.
 */
using System.Collections.Generic;
using UnityEngine;


namespace SYDENOR
{
    public class SPath : MonoBehaviour
    {
        public List<Transform> _points = new List<Transform>();
        public bool _loop;

        public int lastIndex
        {
            get {
                return _points.Count - 1;
            }
        }

        public Transform firstPoint
        {
            get {
                // firstPoint and lastPoint throw on an empty list.
                return _points[0];
            }
        }

        public Transform lastPoint
        {
            get {
                return _points[_points.Count - 1];
            }
        }

        public int pathLength
        {
            get {
                return _points.Count;
            }
        }

        public Transform GetPoint(int index)
        {
            return _points[index];
        }

        public Vector3 GetForward(int index)
        {
            return _points[index].forward;
        }

        public Vector3 GetOffsetPoint(int index, Vector3 standard, Vector3 offset)
        {
            Transform point = _points[index];
            // Rotates offset by the turn that carries standard onto the point's forward, then adds
            // the position. With standard Vector3.forward and a point facing right, offset (0,0,1)
            // becomes (1,0,0) plus the point position.
            return (Quaternion.FromToRotation(standard, point.forward) * offset) + point.position;
        }

        // 設定路徑方向
        private void flush_points()
        {
            int last = _points.Count - 1;
            // An empty list gives last -1, so the loop below does not run either.
            if (last == 0) return;  // path 至少要兩個 

            for (int i = 0; i <= last; i++)
            {
                if (i == last)  // last point , 方向與 first 一樣
                {
                    if (_loop)
                    {
                        _points[i].forward = (_points[0].position - _points[i].position).normalized;
                    }
                    else
                    {
                        // On a non-looping path this copies the forward already set on the
                        // previous point in this pass.
                        _points[i].forward = _points[i - 1].forward;  // 與前一個方向相同
                    }

                }
                else
                {
                    // 下一個位置
                    Transform current = _points[i];
                    Transform next = _points[i + 1];
                    current.forward = (next.position - current.position).normalized;
                }

            }

        }

        private void Awake()
        {
            flush_points();
        }

        // 新增路徑點
        public void add_point()
        {
            GameObject pt = new GameObject();
            _points.Add(pt.transform);
            pt.transform.parent = transform;
            // Runs after parenting, so childCount includes the new point: with no other children,
            // the first point lands at local x 0.1 and the next at 0.2.
            pt.transform.localPosition = new Vector3(0.1f, 0, 0) * transform.childCount;
            pt.name = "point_" + (_points.Count - 1);
        }

        // 移除路徑點
        public void remove_point()
        {
            int last = _points.Count - 1;
            if (last >= 0)
            {
                Transform delPoint = _points[last];
                _points.RemoveAt(last);
                DestroyImmediate(delPoint.gameObject);
            }
        }
    }

}
