using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
    public static class SCatchUtils
    {
        /// <summary>
        /// Adds the root itself if it passes. With recursion off it adds the direct children that
        /// pass; with it on it walks down, count limiting the depth, and 0 stops before any child.
        /// </summary>
        public static void CatchAllChildren(Transform targetRoot, List<Transform> ret, Func<Transform, bool> filterFunc,
             bool recursion, int count)
        {
            if (targetRoot == null)
            {
                return;
            }
            if (filterFunc(targetRoot))
            {
                ret.Add(targetRoot);
            }
            for (int i = 0; i < targetRoot.childCount; i++)
            {
                var child = targetRoot.GetChild(i);
                if (recursion)
                {
                    if (count <= 0)
                    {
                        return;
                    }
                    CatchAllChildren(child, ret, filterFunc, true, count - 1);
                }
                else if (filterFunc(child))
                {
                    ret.Add(child);
                }
            }
        }
    }
}
