/*
 * Gives the point dis away from target toward user on the XZ plane, keeping target's height. When
 * x and z are equal, it returns target.position.
 */
using UnityEngine;

namespace SYDENOR
{
    public static class SPositionUtils
    {
        public static Vector3 ModifyPosDistanceFrom_XZ(Transform user, Transform target, float dis)
        {
            Vector3 v3 = user.position - target.position;
            v3.y = 0;
            v3 = v3.normalized;
            return target.position + v3 * dis;
        }
    }
}
