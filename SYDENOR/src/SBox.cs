/*
 * Axis-aligned box test in world space. A box sits at _pos, its center is offset by _center
 * mirrored per axis by the flip flags, and it extends _halfSize each way. Contains and Overlap
 * both derive their bounds from those three values, so SetPos and the flip setters take effect on
 * the next query.
 */
using UnityEngine;
namespace SYDENOR
{
    public class SBox
    {
        /// <summary>
        /// Per-axis sign, 1 or -1, multiplied into _center; only the center offset is mirrored, the
        /// half sizes are not.
        /// </summary>
        Vector3Int _centerFlips = new Vector3Int(1, 1, 1);
        public Vector3 _center;
        public Vector3 _halfSize;

        private Vector3 _pos;

        public void SetPos(Vector3 pos)
        {
            _pos = pos;
        }

        public void ClearPos()
        {
            // Resets to the origin, after which the bounds depend on _center and _halfSize alone.
            _pos = Vector3.zero;
        }

        public Vector3 position
        {
            get
            {
                return _pos;
            }
        }

        public bool flipX
        {
            get
            {
                return _centerFlips.x < 0;
            }
            set
            {
                if (value)
                {
                    _centerFlips.x = -1;
                }
                else
                {
                    _centerFlips.x = 1;
                }
            }
        }

        public bool flipY
        {
            get
            {
                return _centerFlips.y < 0;
            }
            set
            {
                if (value)
                {
                    _centerFlips.y = -1;
                }
                else
                {
                    _centerFlips.y = 1;
                }
            }
        }

        public bool flipZ
        {
            get
            {
                return _centerFlips.z < 0;
            }
            set
            {
                if (value)
                {
                    _centerFlips.z = -1;
                }
                else
                {
                    _centerFlips.z = 1;
                }
            }
        }

        public bool Contains(Vector3 pos)
        {
            // Boundary points count as inside. Example: _pos.x 10 and _center.x 2 with flipX set
            // give a center of 8; with _halfSize.x 1, any x from 7 to 9 passes.
            if (Mathf.Abs(pos.x - _pos.x - _center.x * _centerFlips.x) > _halfSize.x)
            {
                return false;
            }
            if (Mathf.Abs(pos.y - _pos.y - _center.y * _centerFlips.y) > _halfSize.y)
            {
                return false;
            }
            if (Mathf.Abs(pos.z - _pos.z - _center.z * _centerFlips.z) > _halfSize.z)
            {
                return false;
            }
            return true;
        }

        public bool Overlap(SBox other)
        {
            // Separating-axis check on each axis in turn; the strict comparisons mean boxes that
            // only touch at a face still overlap.
            var otherMinX = other.GetMinX();
            var otherMaxX = other.GetMaxX();
            var otherMinY = other.GetMinY();
            var otherMaxY = other.GetMaxY();
            var otherMinZ = other.GetMinZ();
            var otherMaxZ = other.GetMaxZ();
            if (GetMaxX() < otherMinX || GetMinX() > otherMaxX)
            {
                return false;
            }
            if (GetMaxY() < otherMinY || GetMinY() > otherMaxY)
            {
                return false;
            }
            if (GetMaxZ() < otherMinZ || GetMinZ() > otherMaxZ)
            {
                return false;
            }
            return true;
        }

        public float GetMaxX()
        {
            // Example: _pos.x 0, _center.x 3, flipX set and _halfSize.x 1 give a max of -2 and a
            // min of -4.
            return _pos.x + _center.x * _centerFlips.x + _halfSize.x;
        }

        public float GetMinX()
        {
            return _pos.x + _center.x * _centerFlips.x - _halfSize.x;
        }

        public float GetMaxZ()
        {
            return _pos.z + _center.z * _centerFlips.z + _halfSize.z;
        }

        public float GetMinZ()
        {
            return _pos.z + _center.z * _centerFlips.z - _halfSize.z;
        }

        public float GetMaxY()
        {
            return _pos.y + _center.y * _centerFlips.y + _halfSize.y;
        }

        public float GetMinY()
        {
            return _pos.y + _center.y * _centerFlips.y - _halfSize.y;
        }

        public override string ToString()
        {
            // Prints the unflipped _center, so the text can differ from the bounds the queries
            // use.
            return _pos.ToString() + ", " + _center.ToString() + ", " + _halfSize.ToString();
        }
    }
}
