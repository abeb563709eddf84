/*
 * Static AI query helpers that collect player, enemy, search-target or interaction objects with
 * physics overlaps, pick the nearest, farthest or most directly ahead of a list, and find ray hit
 * points. The layer names start from built-in defaults and the masks are computed from them when
 * the type initializes; InitByAIConf replaces the names and rebuilds the masks, and the masks only
 * change through FlushLayerMasks. Every search writes into static buffers shared by all callers.
 * FindTargetCondition clears and refills _temp, which GetResults returns, so a caller must read or
 * copy the results before the next search. The overlap and raycast buffers hold 16 entries, so any
 * further colliders or hits are dropped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
    public class AIHelper
    {
        /// <summary>
        /// Default layer names, declared before the mask fields because static initializers run in
        /// textual order and the masks read these names.
        /// </summary>
        public static string LayerEnemy = "Enemy";
        public static string LayerPlayer = "Player";
        public static string LayerSearchTarget = "SearchTarget";
        public static string LayerInteraction = "Interact";
        /// <summary>
        /// Copies all four layer names from conf, then rebuilds the masks; without the flush the
        /// masks would keep the previous names.
        /// </summary>
        public static void InitByAIConf(AIConf conf)
        {
            LayerEnemy = conf.LayerEnemy;
            LayerPlayer = conf.LayerPlayer;
            LayerSearchTarget = conf.LayerSearchTarget;
            LayerInteraction = conf.LayerInteraction;

            FlushLayerMasks();
        }
        /// <summary>
        /// Recomputes each mask from the current name fields; call it after changing any Layer*
        /// name directly.
        /// </summary>
        public static void FlushLayerMasks()
        {
            PLAYER_LAYER_MASK = LayerMask.GetMask(new string[] { LayerPlayer });
            ENEMY_LAYER_MASK = LayerMask.GetMask(new string[] { LayerEnemy });
            SEARCH_TARGET_LAYER_MASK = LayerMask.GetMask(new string[] { LayerSearchTarget });
            INTERACTION_LAYER_MASK = LayerMask.GetMask(new string[] { LayerInteraction });
        }
        /// <summary>
        /// Bitmasks with one bit per named layer, ready to pass as layerMask arguments; computed
        /// once from the default names until FlushLayerMasks runs.
        /// </summary>
        public static int PLAYER_LAYER_MASK = LayerMask.GetMask(new string[] { LayerPlayer });
        public static int ENEMY_LAYER_MASK = LayerMask.GetMask(new string[] { LayerEnemy });
        public static int SEARCH_TARGET_LAYER_MASK = LayerMask.GetMask(new string[] { LayerSearchTarget });
        public static int INTERACTION_LAYER_MASK = LayerMask.GetMask(new string[] { LayerInteraction });

        /// <summary>
        /// _temp holds the transforms found by the last search, handed out by GetResults; _tempV3
        /// gathers hit points for the CheckHitPoint methods.
        /// </summary>
        private static List<Transform> _temp = new List<Transform>();
        private static List<Vector3> _tempV3 = new List<Vector3>();

        /// <summary>
        /// Fixed 16-slot buffers for the NonAlloc queries; a returned count never exceeds 16, and
        /// slots past the count hold stale entries from earlier calls.
        /// </summary>
        public static Collider[] _tempCollider = new Collider[16];
        public static RaycastHit[] _tempRaycast = new RaycastHit[16];

        /// <summary>
        /// Reference point for sort_by_distance, set by SortByDistance just before sorting, since
        /// the static comparison method receives only the two hits.
        /// </summary>
        static Vector3 _tempPos;

        /// <summary>
        /// Returns the shared list itself, not a copy; the next search clears it.
        /// </summary>
        public static List<Transform> GetResults()
        {
            return _temp;
        }

        /// <summary>
        /// Linear scan keeping the smallest SUtils.GetDistance2_XZ value; ties keep the earlier
        /// element and an empty list returns null.
        /// </summary>
        public static Transform GetClosest(Transform user, List<Transform> list)
        {
            float dis = float.MaxValue;
            Transform _closest = null;
            for (int i = 0; i < list.Count; i++)
            {
                Transform e = list[i];
                float _temp_dis = SUtils.GetDistance2_XZ(user, e);
                if (_temp_dis < dis)
                {
                    dis = _temp_dis;
                    _closest = e;
                }
            }
            return _closest;
        }

        /// <summary>
        /// Same scan measured from a point, compared against each element's position.
        /// </summary>
        public static Transform GetClosest(Vector3 userPos, List<Transform> list)
        {
            float dis = float.MaxValue;
            Transform _closest = null;
            for (int i = 0; i < list.Count; i++)
            {
                Transform e = list[i];
                float _temp_dis = SUtils.GetDistance2_XZ(userPos, e.position);
                if (_temp_dis < dis)
                {
                    dis = _temp_dis;
                    _closest = e;
                }
            }
            return _closest;
        }

        /// <summary>
        /// Starts from float.MinValue so the first element always becomes the initial candidate;
        /// returns null only for an empty list.
        /// </summary>
        public static Transform GetFarthest(Transform user, List<Transform> list)
        {
            float dis = float.MinValue;
            Transform _farthest = null;
            for (int i = 0; i < list.Count; i++)
            {
                Transform e = list[i];
                float _temp_dis = SUtils.GetDistance2_XZ(user, e);
                if (_temp_dis > dis)
                {
                    dis = _temp_dis;
                    _farthest = e;
                }
            }
            return _farthest;
        }

        /// <summary>
        /// Uses GetDistance_XZ rather than the GetDistance2_XZ of the other overloads and reports
        /// the winning value through minDis; with an empty list minDis is float.MaxValue and the
        /// result is null.
        /// </summary>
        public static Transform GetClosest(Transform user, List<Transform> list, out float minDis)
        {
            float dis = float.MaxValue;
            Transform _closest = null;
            for (int i = 0; i < list.Count; i++)
            {
                Transform e = list[i];
                float _temp_dis = SUtils.GetDistance_XZ(user, e);
                if (_temp_dis < dis)
                {
                    dis = _temp_dis;
                    _closest = e;
                }
            }
            minDis = dis;
            return _closest;
        }

       

        /// <summary>
        /// Box search on the player layer with no extra filter; true when at least one transform
        /// other than user passed, with the matches left in GetResults().
        /// </summary>
        public static bool FindPlayer(Transform user, Vector3 center, Vector3 halfSize, bool localCenterFlag, bool rayCast = false, int rayCastLayer = 0)
        {
            return FindPlayerCondition(user, center, halfSize, localCenterFlag, null, rayCast, rayCastLayer);
        }

        public static bool FindPlayerCondition(Transform user, Vector3 center, Vector3 halfSize, bool localCenterFlag, Func<Collider, bool> cond, bool rayCast = false, int rayCastLayer = 0)
        {
            return FindTargetCondition(user, center, halfSize, localCenterFlag, cond, PLAYER_LAYER_MASK, rayCast, rayCastLayer);
        }

        public static bool FindEnemy(Transform user, Vector3 center, Vector3 halfSize, bool localCenterFlag, bool rayCast = false, int rayCastLayer = 0)
        {
            return FindEnemyCondition(user, center, halfSize, localCenterFlag, null, rayCast, rayCastLayer);
        }

        public static bool FindEnemyCondition(Transform user, Vector3 center, Vector3 halfSize, bool localCenterFlag, Func<Collider, bool> cond, bool rayCast = false, int rayCastLayer = 0)
        {
            return FindTargetCondition(user, center, halfSize, localCenterFlag, cond, ENEMY_LAYER_MASK, rayCast, rayCastLayer);
        }

        /// <summary>
        /// The box is axis-aligned (Quaternion.identity) and centered at user.position + center,
        /// with center turned by user.rotation when localCenterFlag is set; the user's own
        /// transform is skipped. With rayCast set, any hit on rayCastLayer between
        /// the user and the target drops that target.
        /// </summary>
        public static bool FindTargetCondition(Transform user, Vector3 center, Vector3 halfSize, bool localCenterFlag, Func<Collider, bool> cond, int targetLayer, bool rayCast = false, int rayCastLayer = 0)
        {
            // Cleared first so results never mix with a previous search, even when nothing is
            // found.
            _temp.Clear();
            // Example: center (0,0,2) with the user turned 90° about Y becomes (2,0,0), keeping
            // the box in front of the user while the box itself stays unrotated.
            if (localCenterFlag) center = user.rotation * center;
            int count = Physics.OverlapBoxNonAlloc(user.position + center, halfSize, _tempCollider, Quaternion.identity, targetLayer);
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    Collider col = _tempCollider[i];
                    Transform trans = col.transform;
                    // Skips only colliders on user's own transform; a collider on a child of user
                    // has a different transform and is kept.
                    if (trans != user)
                    {
                        if (rayCast)
                        {
                            // Line-of-sight test from the user's pivot to the target's pivot. Any
                            // hit on rayCastLayer within that length drops the target, including
                            // the target's own collider if its layer is in rayCastLayer. With the
                            // default rayCastLayer of 0 nothing can be hit, so nothing is dropped.
                            Ray ray = new Ray();
                            ray.origin = user.position;
                            Vector3 direction = trans.position - user.position;
                            float dis = direction.magnitude;
                            ray.direction = direction / dis;
                            int count2 = Physics.RaycastNonAlloc(ray, _tempRaycast, dis, rayCastLayer);
                            if (count2 > 0)
                            {
                                continue;
                            }
                        }
                        // cond runs only after the ray test passes and receives the collider
                        // rather than the transform.
                        if (cond == null || cond(col)) _temp.Add(trans);
                    }
                }
            }
            if (_temp.Count > 0) return true;
            return false;
        }

        /// <summary>
        /// The sphere searches mirror the box ones: a radius around user.position replaces the
        /// offset box, with the same self-skip, ray test and cond filter.
        /// </summary>
        public static bool FindPlayer(Transform user, float radius, bool rayCast = false, int rayCastLayer = 0)
        {
            return FindPlayerCondition(user, radius, null, rayCast, rayCastLayer);
        }

        public static bool FindPlayerCondition(Transform user, float radius, Func<Collider, bool> cond, bool rayCast = false, int rayCastLayer = 0)
        {
            return FindTargetCondition(user, radius, cond, PLAYER_LAYER_MASK, rayCast, rayCastLayer);
        }


        public static bool FindEnemy(Transform user, float radius, bool rayCast = false, int rayCastLayer = 0)
        {
            return FindEnemyCondition(user, radius, null, rayCast, rayCastLayer);
        }


        public static bool FindEnemyCondition(Transform user, float radius, Func<Collider, bool> cond, bool rayCast = false, int rayCastLayer = 0)
        {
            return FindTargetCondition(user, radius, cond, ENEMY_LAYER_MASK, rayCast, rayCastLayer);
        }

        public static bool FindTargetCondition(Transform user, float radius, Func<Collider, bool> cond, int targetLayer, bool rayCast = false, int rayCastLayer = 0)
        {
            _temp.Clear();
            // Centered on user.position, so unlike the box form there is no offset or rotation to
            // apply.
            int count = Physics.OverlapSphereNonAlloc(user.position, radius, _tempCollider, targetLayer);
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    Collider col = _tempCollider[i];
                    Transform trans = col.transform;
                    if (trans != user)
                    {
                        if (rayCast)
                        {
                            Ray ray = new Ray();
                            ray.origin = user.position;
                            Vector3 direction = trans.position - user.position;
                            float dis = direction.magnitude;
                            ray.direction = direction / dis;
                            int count2 = Physics.RaycastNonAlloc(ray, _tempRaycast, dis, rayCastLayer);
                            if (count2 > 0)
                            {
                                continue;
                            }
                        }
                        if (cond == null || cond(col)) _temp.Add(trans);
                    }
                }
            }

            if (_temp.Count > 0) return true;

            return false;
        }


        /// <summary>
        /// Uses SUtils.GetDistance2 on positions rather than the _XZ variants used by GetClosest.
        /// </summary>
        public static Transform GetClosestTarget(Transform user, List<Transform> targets)
        {
            return GetClosestTarget(user.position, targets);
        }

        public static Transform GetClosestTarget(Vector3 pos, List<Transform> targets)
        {
            float minDis = float.MaxValue;
            Transform target = null;
            for (int i = 0; i < targets.Count; i++)
            {
                var t = targets[i];
                float dis = SUtils.GetDistance2(pos, t.position);
                if (dis < minDis)
                {
                    minDis = dis;
                    target = t;
                }
            }
            return target;
        }

        /// <summary>
        /// Expects a non-empty list, because targets[0] seeds the result and an empty list throws.
        /// CheckHitPoint uses it to pick the hit point nearest the ray start.
        /// </summary>
        public static Vector3 GetClosestTarget(Vector3 pos, List<Vector3> targets)
        {
            float minDis = float.MaxValue;
            Vector3 target = targets[0];
            for (int i = 0; i < targets.Count; i++)
            {
                var t = targets[i];
                float dis = SUtils.GetDistance2(pos, t);
                if (dis < minDis)
                {
                    minDis = dis;
                    target = t;
                }
            }
            return target;
        }

        /// <summary>
        /// Returns the position in targets of the nearest element, or -1 when the list is empty.
        /// </summary>
        public static int GetClosestTargetIndex(Transform user, List<Transform> targets)
        {
            float minDis = float.MaxValue;
            int index = -1;
            for (int i = 0; i < targets.Count; i++)
            {
                var t = targets[i];
                float dis = SUtils.GetDistance2(user, t);
                if (dis < minDis)
                {
                    minDis = dis;
                    index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// Chooses the largest dot(forward, dir), so the winner is the target with the smallest
        /// angle to forward, the one most directly ahead.
        /// </summary>
        public static Transform GetDirectClosestTarget(Transform user, List<Transform> targets)
        {
            var userFowrad = user.forward;
            float minDis = float.MaxValue;
            Transform target = null;
            for (int i = 0; i < targets.Count; i++)
            {
                var t = targets[i];
                var vec3 = t.position - user.position;
                vec3 = vec3.normalized;
                // The dot is negated so the smaller-wins scan picks the largest dot: a target
                // straight ahead scores -1, one at 90° scores 0 and one behind scores 1. A target
                // exactly at user.position normalizes to zero and scores 0.
                float dis = -Vector3.Dot(userFowrad, vec3);
                if (dis < minDis)
                {
                    minDis = dis;
                    target = t;
                }
            }
            return target;
        }

        /// <summary>
        /// Orders hits nearest first around _tempPos; only valid when called through
        /// SortByDistance.
        /// </summary>
        private static int sort_by_distance(RaycastHit a, RaycastHit b)
        {
            float disa = SUtils.GetDistance2(_tempPos, a.point);
            float disb = SUtils.GetDistance2(_tempPos, b.point);
            if (disa > disb)
                return 1;
            else if (disa < disb)
                return -1;
            else
                return 0;
        }

        /// <summary>
        /// Sorts the list in place, nearest first; List.Sort is unstable, so equally distant hits
        /// may change order.
        /// </summary>
        public static void SortByDistance(Vector3 pos, List<RaycastHit> hits)
        {
            _tempPos = pos;
            hits.Sort(sort_by_distance);
        }

        /// <summary>
        /// Reports whether anything on rayCastLayer lies between start and a bit beyond end,
        /// because the cast length is 1.2 times the distance: points 10 units apart cast 12 units.
        /// Ray normalizes its direction, so dividing by the longer length still aims at end.
        /// </summary>
        public static bool CheckObstacle(Vector3 start, Vector3 end, int rayCastLayer)
        {
            Ray _ray = new Ray();
            _ray.origin = start;
            var vec = end - start;
            float dis = vec.magnitude * 1.2f;
            _ray.direction = vec / dis;
            return Physics.Raycast(_ray, dis, rayCastLayer);
        }

        /// <summary>
        /// RaycastNonAlloc returns hits in no set order, so the points are gathered and the one
        /// nearest start is picked. Returns null when nothing on rayCastLayer lies between start
        /// and end.
        /// </summary>
        public static Vector3? CheckHitPoint(Vector3 start, Vector3 end, int rayCastLayer)
        {
            Ray _ray = new Ray();
            _ray.origin = start;
            var vec = end - start;
            float dis = vec.magnitude;
            _ray.direction = vec / dis;

            _tempV3.Clear();
            int count = Physics.RaycastNonAlloc(_ray, _tempRaycast, dis, rayCastLayer);

            if (count > 0)
            {
                _temp.Clear();
                for (int i = 0; i < count; ++i)
                {
                    _tempV3.Add(_tempRaycast[i].point);
                }
                return GetClosestTarget(start, _tempV3);
            }
            return null;
        }

        /// <summary>
        /// Like CheckHitPoint but keeps only hits whose collider has tag, so untagged hits nearer
        /// to start do not block. Returns null when no hit carries the tag.
        /// </summary>
        public static Vector3? CheckHitPointByTag(Vector3 start, Vector3 end, int rayCastLayer, string tag, float overrideDistance = -1)
        {
            Ray _ray = new Ray();
            _ray.origin = start;
            var vec = end - start;
            float dis = vec.magnitude;
            _ray.direction = vec / dis;

            _tempV3.Clear();
            int count = Physics.RaycastNonAlloc(_ray, _tempRaycast, dis, rayCastLayer);

            if (count > 0)
            {
                _temp.Clear();
                for (int i = 0; i < count; ++i)
                {
                    Collider col = _tempRaycast[i].collider;
                    if (col.CompareTag(tag))
                    {
                        _tempV3.Add(_tempRaycast[i].point);
                    }
                }
                if (_tempV3.Count == 0) return null;
                return GetClosestTarget(start, _tempV3);
            }

            return null;
        }
    }
}
