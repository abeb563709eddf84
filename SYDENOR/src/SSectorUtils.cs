/*
 * Tests points against a horizontal sector, given as a position, a range, a facing direction and a
 * half-angle in radians, and collects the colliders inside such a sector. A sphere overlap first
 * finds candidates within range. Each candidate is then kept only if its angle on the XZ plane
 * lies within the half-angle of the facing. Results go into one shared static list, which the next
 * call clears, so callers must copy anything they keep.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
    public struct SectorInfo
    {
        public Vector3 _pos;
        public float _range;
        public Vector3 _dir;
        public float _halfRad;

        public float GetCurrRad()
        {
            // Angle of the negated direction on the XZ plane; target offsets are negated the same
            // way, so the two angles compare consistently.
            return Mathf.Atan2(-_dir.z, -_dir.x);
        }
    }

    public static class SSectorUtils
    {
        private static Collider[] _tempColliderRet = new Collider[16];
        public static List<Collider> _result = new List<Collider>();

        public static bool CheckTargetInSector(SectorInfo sectorInfo, Vector3 target)
        {
            return CheckTargetInSector(sectorInfo, target, sectorInfo.GetCurrRad());
        }

        public static bool CheckTargetInSector(SectorInfo sectorInfo, Vector3 target, float currRad)
        {
            Vector3 spToTarget = target - sectorInfo._pos;
            float myRad = Mathf.Atan2(-spToTarget.z, -spToTarget.x);
            // Wraps the difference into [-π, π]; e.g. currRad 3.0 and myRad -3.0 give -6.0, which
            // becomes 0.283 after adding 2π.
            myRad -= currRad;
            if (myRad > Mathf.PI)
            {
                myRad -= 2f * Mathf.PI;
            }
            if (myRad < -Mathf.PI)
            {
                myRad += 2f * Mathf.PI;
            }

            // A strict comparison, so a target exactly on the sector's edge falls outside.
            if (Mathf.Abs(myRad) < sectorInfo._halfRad)
            {
                return true;
            }
            return false;
        }

        public static List<Collider> OverlapSector(SectorInfo sectorInfo, int layerMask)
        {
            // The buffer holds 16 colliders, so at most 16 candidates are examined per call.
            int num = Physics.OverlapSphereNonAlloc(sectorInfo._pos, sectorInfo._range, _tempColliderRet, layerMask);
            _result.Clear();
            float currRad = sectorInfo.GetCurrRad();
            for (var i = 0; i < num; i++)
            {
                var match = _tempColliderRet[i];
                if (CheckTargetInSector(sectorInfo, match.transform.position, currRad))
                {
                    _result.Add(match);
                }
            }
            return _result;
        }

    }
}
