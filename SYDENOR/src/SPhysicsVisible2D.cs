/*
 * Draws the outline of this object's BoxCollider2D as a gizmo in the chosen color, following the
 * object's position, rotation and scale. A unit quad mesh is also built on first request and
 * cached in a static field shared by all instances.
 */
using UnityEngine;

namespace SYDENOR
{
    public class SPhysicsVisible2D : MonoBehaviour
    {
        private BoxCollider2D _collider;

        [SerializeField] private SColorEnum _color;

        [SerializeField] private bool _visibleFlag = true;
        
        private static Mesh _mesh;

        /// <summary>
        /// The quad spans (0,0) to (1,1) with its corner at the origin, not its center, and is made
        /// of two triangles.
        /// </summary>
        private static Mesh GetMesh()
        {
            if (_mesh == null)
            {
                Vector3[] vertices = {
                    new Vector3(0, 0, 0),
                    new Vector3(0, 1, 0),
                    new Vector3(1, 1, 0),
                    new Vector3(1, 0, 0),
                };

                Vector2[] uvs = {
                    new Vector2(0, 0),
                    new Vector2(0, 1),
                    new Vector2(1, 1),
                    new Vector2(1, 0),
                };

                int[] triangles = {
                    0, 2, 1, //face front
                    0, 3, 2
                };

                _mesh = new Mesh {
                    vertices = vertices,
                    uv = uvs,
                    triangles = triangles
                };
            }

            return _mesh;
        }

        private void OnDrawGizmos()
        {
            if (!_visibleFlag)
            {
                return;
            }
            
            // Expects a BoxCollider2D on the same object. The component found on the first draw is
            // kept for later draws.
            if (_collider == null)
            {
                _collider = GetComponent<BoxCollider2D>();
            }

            Gizmos.color = SColor.GetColor(_color);

            // The offset is scaled and then rotated with the object, as the collider is.
            Vector3 pos = transform.position + transform.rotation * Vector3.Scale(_collider.offset, transform.lossyScale);
            
            // For example, collider size (2, 1) on an object with lossy scale (3, 1) gives (6, 1).
            // That is halved to (3, 0.5), so TR is the rotated (3, 0.5) from the center.
            Vector3 size = Vector3.Scale(_collider.size, transform.lossyScale);

            size /= 2;
            
            Quaternion rot = transform.rotation;
            // The corners are rotated with the object before being added to the center, so the
            // drawn box turns with it.
            Vector3 TR = rot * new Vector3(size.x, size.y);
            Vector3 TL = rot * new Vector3(-size.x, size.y);
            Vector3 BL = rot * new Vector3(-size.x, -size.y);
            Vector3 BR = rot * new Vector3(size.x, -size.y);

            Gizmos.DrawLine(pos + TR, pos + TL);
            Gizmos.DrawLine(pos + TL, pos + BL);
            Gizmos.DrawLine(pos + BL, pos + BR);
            Gizmos.DrawLine(pos + BR, pos + TR);
        }
    }
}
