/*
 * Draws temporary debug lines by instantiating a DebugLine resource prefab for each segment and
 * passing it the start, end and display time. A sector becomes three lines, its two edges and its
 * center, and every call instantiates a new prefab.
 */
using UnityEngine;

namespace SYDENOR
{
    public  static class SDebugDrawUtils
    {
        public static void DrawSector(SectorInfo sectorInfo, float showTime =0.5f)
        {
            Vector3 pos = sectorInfo._pos;
            Vector3 dir = sectorInfo._dir.normalized;

            // _halfRad is in radians and Quaternion.Euler takes degrees, so it is converted; a
            // _halfRad of 0.5 rotates the edges about 28.6 degrees each side of dir around the Y
            // axis.
            var dirL = Quaternion.Euler(0, sectorInfo._halfRad*Mathf.Rad2Deg, 0)*dir;
            var dirR = Quaternion.Euler(0, -sectorInfo._halfRad * Mathf.Rad2Deg, 0)*dir;
            
            SUtils.InstantiateResourcePrefab("DebugDraw/DebugLine").GetComponent<SDebugLine>()
                .Show(pos, pos + dirL* sectorInfo._range, showTime);
            SUtils.InstantiateResourcePrefab("DebugDraw/DebugLine").GetComponent<SDebugLine>()
                .Show(pos, pos + dirR* sectorInfo._range, showTime);
            SUtils.InstantiateResourcePrefab("DebugDraw/DebugLine").GetComponent<SDebugLine>()
                .Show(pos, pos + sectorInfo._dir* sectorInfo._range, showTime);
        }
        
        /// <summary>
        /// dir is not normalized here, so the drawn length is distance times the magnitude of dir.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 dir, float distance, float showTime =0.5f)
        {
            SUtils.InstantiateResourcePrefab("DebugDraw/DebugLine").GetComponent<SDebugLine>()
                .Show(start, start + dir* distance, showTime);
        }
        
        public static void DrawLine(Vector3 start, Vector3 end, float showTime =0.5f)
        {
            SUtils.InstantiateResourcePrefab("DebugDraw/DebugLine").GetComponent<SDebugLine>()
                .Show(start,end, showTime);
        }
    }
}
