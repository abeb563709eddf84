/*
 * Editor gizmo drawer that outlines this object's collider in a chosen color, with an optional
 * line along the object's forward. It looks for a box, then a capsule, then a sphere collider and
 * draws only the first one found, falling back to a small cube when there is none. Each collider
 * reference is fetched lazily and fetched again on every draw while still null, so a collider
 * added later is picked up.
 */
using UnityEngine;

namespace SYDENOR
{
    public class SPhysicsVisible : MonoBehaviour
    {
        [SerializeField]
        private bool _visibleFlag = true;  //顯示功能

        private BoxCollider _collider;
        private CapsuleCollider _capsule_collider;
        private SphereCollider _sphere_collider;

        public bool _show_direct = true;
        public SColorEnum _color;

        public float _default_radius = 0.2f;

        private void OnDrawGizmos()
        {
            if (_visibleFlag == false) return;

            Gizmos.color = SColor.GetColor(_color);
            if (_collider == null)
            {
                //init
                _collider = GetComponent<BoxCollider>();
            }

            if (_capsule_collider == null)
            {
                //init
                _capsule_collider = GetComponent<CapsuleCollider>();
            }

            if (_sphere_collider == null)
            {
                _sphere_collider = GetComponent<SphereCollider>();
            }

            // Box
            if (_collider != null)
            {
                // The gizmo matrix below carries position and rotation but unit scale, so the size
                // is scaled here by localScale.
                Vector3 size = Vector3.Scale(_collider.size, transform.localScale);

                Matrix4x4 oldMatrix = Gizmos.matrix;
                Gizmos.matrix =
                    Matrix4x4.TRS(transform.position,
                    transform.rotation,
                    Vector3.one);

                Gizmos.DrawWireCube(_collider.center, size);

                if (_show_direct)
                {
                    // The matrix already rotates, so the line is drawn along the local forward.
                    Gizmos.DrawLine(Vector3.zero, Vector3.forward * 0.5f);
                }
                // Restoring the matrix keeps later gizmos in world space.
                Gizmos.matrix = oldMatrix;
            }
            else if (_capsule_collider != null)
            {
                // Height includes both hemispheres, so subtracting two radii leaves the distance
                // between the sphere centers, clamped at 0 for a short capsule. For example,
                // height 2 and radius 0.5 give 1, so the ends sit 0.5 either side of the center.
                var height = _capsule_collider.height - _capsule_collider.radius * 2;
                height = Mathf.Max(height, 0);

                var localEnd = _capsule_collider.center;
                var localEnd2 = _capsule_collider.center;

                // direction values 0, 1 and 2 are the local X, Y and Z axes.
                switch (_capsule_collider.direction)
                {
                    case 0:
                        {
                            localEnd.x = localEnd.x + (height / 2);
                            localEnd2.x = localEnd2.x - (height / 2);
                        }
                        break;

                    case 1:
                        {
                            localEnd.y = localEnd.y + (height / 2);
                            localEnd2.y = localEnd2.y - (height / 2);
                        }
                        break;

                    case 2:
                        {
                            localEnd.z = localEnd.z + (height / 2);
                            localEnd2.z = localEnd2.z - (height / 2);
                        }
                        break;
                }

                // TransformPoint applies the object's rotation, scale and position to the ends,
                // while the drawn radius stays unscaled.
                var point = transform.TransformPoint(localEnd);
                var point2 = transform.TransformPoint(localEnd2);

                Gizmos.DrawWireSphere(point, _capsule_collider.radius);
                Gizmos.DrawWireSphere(point2, _capsule_collider.radius);
                Gizmos.DrawLine(point, point2);

                if (_show_direct)
                {
                    Gizmos.DrawLine(transform.position, transform.position + transform.forward * 0.5f);
                }
            }
            else if (_sphere_collider != null)
            {
                // The center is local, so it is turned and scaled with the object; the radius is
                // not scaled.
                Gizmos.DrawWireSphere(transform.TransformPoint(_sphere_collider.center), _sphere_collider.radius);

                if (_show_direct)
                {
                    Gizmos.DrawLine(transform.position, transform.position + transform.forward * _sphere_collider.radius * 2);
                }
            }
            else
            {
                // The fallback is a solid cube of side _default_radius and a forward line twice
                // that long, drawn regardless of _show_direct.
                Gizmos.DrawCube(transform.position, new Vector3(_default_radius, _default_radius, _default_radius));

                Gizmos.DrawLine(transform.position, transform.position + transform.forward * _default_radius*2);
            }
        }
    }
}
