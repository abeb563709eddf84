/*
 * Static helpers shared by the library: squared and XZ-plane distances that skip the square root
 * when only comparing, Resources prefab loading with optional removal of Unity's "(Clone)" name
 * suffix, a weighted random index draw, list formatting and angle folding. The methods share no
 * state, and each Transform overload only forwards its positions to the Vector3 version.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SYDENOR
{
    public static class SUtils
    {
        private const string CloneString = "(Clone)";

        public static float GetDistance2(Vector3 a, Vector3 b)
        {
            return (a - b).sqrMagnitude;
        }

        public static float GetDistance2(Transform a, Transform b)
        {
            return GetDistance2(a.position, b.position);
        }

        /// <summary>
        /// Squared distance on the XZ plane; Y is ignored.
        /// </summary>
        public static float GetDistance2_XZ(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x;
            float dz = a.z - b.z;
            return dx * dx + dz * dz;
        }

        public static float GetDistance2_XZ(Transform a, Transform b)
        {
            return GetDistance2_XZ(a.position, b.position);
        }

        public static float GetDistance_XZ(Transform a, Transform b)
        {
            return Mathf.Sqrt(GetDistance2_XZ(a.position, b.position));
        }

        /// <summary>
        /// Instantiates the Resources prefab at path; removeClone strips the "(Clone)" suffix so the
        /// object keeps the prefab's name.
        /// </summary>
        public static GameObject InstantiateResourcePrefab(string path, Transform parent = null, bool removeClone = false)
        {
            GameObject prefab = Resources.Load<GameObject>(path);
            if (prefab == null)
            {
                SLog.Error("SUtils", SLog.Resource_Not_Found + path);
                return null;
            }
            GameObject obj = parent == null ? GameObject.Instantiate(prefab) : GameObject.Instantiate(prefab, parent);
            if (removeClone)
            {
                RemoveCloneString(obj);
            }
            return obj;
        }

        public static void RemoveCloneString(GameObject obj)
        {
            if (obj.name.EndsWith(CloneString))
            {
                // Only one trailing suffix is cut, so "Enemy(Clone)" becomes "Enemy" and
                // "Enemy(Clone)(Clone)" becomes "Enemy(Clone)"; a name without the suffix is left
                // as it is.
                obj.name = obj.name.Substring(0, obj.name.Length - CloneString.Length);
            }
        }

        /// <summary>
        /// Draws an index with probability proportional to its weight.
        /// </summary>
        public static int RandomSelectByWeight(List<float> weights)
        {
            float total = 0;
            for (int i = 0; i < weights.Count; i++)
            {
                total += weights[i];
            }
            // Unity's float Random.Range includes its upper bound. With weights {1, 3}, total is
            // 4; r below 1 picks 0, and otherwise r drops by 1 and is tested against 3. If r is
            // exactly 4, neither test passes and the loop falls through to the last index. An
            // empty list gives -1.
            float r = UnityEngine.Random.Range(0, total);
            for (int i = 0; i < weights.Count; i++)
            {
                if (r < weights[i])
                {
                    return i;
                }
                r -= weights[i];
            }
            return weights.Count - 1;
        }

        /// <summary>
        /// Formats as "[a, b, c]"; an empty list gives "[]".
        /// </summary>
        public static string GetListString<T>(this List<T> list, Func<T, string> toString)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('[');
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(toString(list[i]));
            }
            sb.Append(']');
            return sb.ToString();
        }

        /// <summary>
        /// Folds an angle into [0, 360).
        /// </summary>
        public static float ToDeg360(this float deg)
        {
            // C#'s remainder keeps the dividend's sign, so -90 stays -90 and then becomes 270, and
            // 720 becomes 0.
            deg %= 360f;
            if (deg < 0)
            {
                deg += 360f;
            }
            return deg;
        }
    }
}
