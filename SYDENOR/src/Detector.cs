/*
 * Box-trigger and ray hit detection between player-side and enemy-side objects, reported to a
 * DetectorUser through callbacks. A detector's tag picks its side (player_detector, or the enemy
 * side otherwise), and its Type says whether it attacks or is a target. OnTriggerEnter,
 * RaycastDetect and SectorDetect pair an attacker with an active Target detector of the other
 * side: OnAttack or OnRaycastHit goes to the attacker's user, and OnUnderAttack or OnRaycast to
 * the target's. Other colliders are reported as OnAttackOther or OnTouchOther. An optional debug
 * cube mirrors the box's size and active state.
 */
using System.Collections.Generic;
using UnityEngine;
namespace SYDENOR
{
    [RequireComponent(typeof(BoxCollider))]
    public class Detector : MonoBehaviour
    {
        public enum DetectorType
        {
            Attack,
            Target
        }

        public const string PlayerDetector = "player_detector";

        public const string EnemyDetector = "enemy_detector";



        /// <summary>
        /// Optional prefab instantiated once in Start as a child at the detector's origin, unless
        /// HideDebugCube is set.
        /// </summary>
        public GameObject _debugPrefab;
        private GameObject _debugCube;
        public DetectorType Type;

        public bool HideDebugCube;

        /// <summary>
        /// An inactive detector ignores its own triggers and is skipped as a target by attackers
        /// and rays; the debug cube follows this flag.
        /// </summary>
        bool _detectorActive = true;

        /// <summary>
        /// Assigned in the inspector; RequireComponent guarantees a BoxCollider on the object but
        /// does not fill this field.
        /// </summary>
        public BoxCollider _boxCollider;

        private DetectorUser _user;

        /// <summary>
        /// Seconds that debug lines stay visible.
        /// </summary>
        public const float DebugTime = 0.5f;


        public void SetDetectorActive(bool active)
        {
            this._detectorActive = active;
            if (_debugCube != null) _debugCube.SetActive(_detectorActive);
        }

        public bool IsDetectorActive()
        {
            return this._detectorActive;
        }

        /// <summary>
        /// Start debug
        /// </summary>
        private void Start()
        {
            // The null check keeps the cube from being created twice, and the cube starts in the
            // current active state, so SetDetectorActive called before Start still applies.
            if (!HideDebugCube && _debugCube == null && _debugPrefab != null)
            {
                _debugCube = GameObject.Instantiate(_debugPrefab);
                _debugCube.transform.parent = this.transform;
                _debugCube.transform.localPosition = new Vector3(0, 0, 0);
                _debugCube.SetActive(_detectorActive);
            }
        }

        /// <summary>
        /// Attack boss,or boss attack user
        /// </summary>
        /// <param name="other"></param>
        void OnTriggerEnter(Collider other)
        {
            // Without a user nothing is reported, so setUser must come first.
            if (_user != null)
            {
                if (!_detectorActive) return;
                //self is user attacker
                if (this.CompareTag(PlayerDetector))
                {
                    //we attack target
                    if (Type == DetectorType.Attack)
                    {
                        // A player-side Attack detector reports anything not tagged enemy_detector
                        // as OnAttackOther; a player-side Target detector reports nothing.
                        if (other.CompareTag(EnemyDetector))
                        {
                            // Any collider tagged enemy_detector must carry a Detector, since its
                            // fields are read without a null check. Only an active Target counts,
                            // and another Attack detector is ignored.
                            Detector detector = other.GetComponent<Detector>();
                            if (detector._detectorActive && detector.Type == DetectorType.Target)
                            {
                                _user.OnAttack(this, detector);
                                DetectorUser user = detector.GetUser();
                                if (user != null) user.OnUnderAttack(detector, this);
                            }
                        }
                        else
                        {
                            _user.OnAttackOther(other.transform, other.tag);
                        }
                    }
                }
                //boss is attacker
                else if (other.CompareTag(PlayerDetector))
                {
                    //boss is attack 玩家身上带攻击
                    if (Type == DetectorType.Attack)
                    {
                        // An enemy-side Attack detector pairs with an active player Target the
                        // same way; a non-Attack enemy detector reports the contact as
                        // OnAttackOther instead.
                        Detector detector = other.GetComponent<Detector>();
                        if (detector._detectorActive && detector.Type == DetectorType.Target)
                        {
                            _user.OnAttack(this, detector);
                            DetectorUser user = detector.GetUser();
                            if (user != null) user.OnUnderAttack(detector, this);
                        }
                    }
                    else
                    {
                        //Boss触碰了某物体
                        _user.OnAttackOther(other.transform, other.tag); //Boss碰触了某物体
                    }
                }
                else
                {
                    // Reached only by enemy-side detectors touching something not tagged
                    // player_detector.
                    _user.OnTouchOther(other.transform, other.tag); //Boss碰触了某物体
                }
            }
        }

        public void setUser(DetectorUser user)
        {
            _user = user;
        }

        public DetectorUser GetUser()
        {
            return _user;
        }

        /// <summary>
        /// Casts the user to T; a user of another type throws InvalidCastException.
        /// </summary>
        public T GetUser<T>()
        {
            return (T)_user;
        }

        /// <summary>
        /// Static buffers shared by RaycastDetect and SectorDetect; the raycast buffer holds 16
        /// hits and drops any further ones.
        /// </summary>
        static RaycastHit[] _tempRaycaseRet = new RaycastHit[16];
        static List<RaycastHit> _tempRaycastRetsTrans = new List<RaycastHit>();
        static List<Collider> _tempSectorHandled = new List<Collider>();


        public void SetDetectorSize(float x, float y, float z)
        {
            SetDetectorSize(new Vector3(x, y, z));
        }

        /// <summary>
        /// Local rotation is reset too, so the box stays aligned with the parent.
        /// </summary>
        public void SetDetectorPosition(float x, float y, float z)
        {
            this.transform.localPosition = new Vector3(x, y, z);
            this.transform.localRotation = Quaternion.identity;
        }

        public void SetDetectorPosition(Vector3 pos)
        {
            this.transform.localPosition = pos;
            this.transform.localRotation = Quaternion.identity;
        }

        public void SetDetectorSize(Vector3 size)
        {
            // Keeps the debug cube's scale equal to the collider size.
            _boxCollider.size = size;
            if (_debugCube != null) _debugCube.transform.localScale = size;
        }

        /// <summary>
        /// 射线送检，只送检一次，测试数量以送检成功的数量为准
        /// </summary>
        /// <param name="user"></param>
        /// <param name="tag"></param>
        /// <param name="shotRange"></param>
        /// <param name="layerMask"></param>
        /// <param name="testCount"></param>
        /// <param name="debug"></param>
        /// <param name="handled">colliders handled before; they still count toward testCount but are not handled again</param>
        public static RaycastHit? RaycastDetect(DetectorUser user, string tag, Ray ray, float shotRange, int layerMask, int testCount = 1, bool debug = false, List<Collider> handled = null)
        {
            // Holds the last hit that consumed a test, so with testCount above 1 the result is the
            // farthest handled hit. It stays null when nothing was consumed.
            RaycastHit? hitRet = null;
            int count = Physics.RaycastNonAlloc(ray, _tempRaycaseRet, shotRange, layerMask);
            _tempRaycastRetsTrans.Clear();
            for (int i = 0; i < count; ++i)
            {
                _tempRaycastRetsTrans.Add(_tempRaycaseRet[i]);
            }
            // Sorted nearest first, because RaycastNonAlloc gives no order and penetration must
            // use up the nearest hits first.
            AIHelper.SortByDistance(ray.origin, _tempRaycastRetsTrans);

            //突破穿透限制
            for (int i = 0; i < _tempRaycastRetsTrans.Count; ++i)
            {
                var hitInfo = _tempRaycastRetsTrans[i];
                bool handledBefore = handled != null && handled.Contains(hitInfo.collider);
                // Example with the player tag, testCount 2 and hits A (active enemy Target), B
                // (wall), C: A is handled, and B goes to OnAttackOther and also counts. The loop
                // stops, C is never reached, and B is returned. An inactive target returns false
                // and is passed without counting. A testCount of 0 or less still allows one hit.
                if (handledBefore || HandleHit(user, tag, hitInfo))
                {
                    if (!handledBefore) handled?.Add(hitInfo.collider);
                    hitRet = hitInfo;
                    if (--testCount <= 0)
                        break;
                }
            }
            // The debug line spans the full shotRange, not just up to the hit.
            if (debug)
            {
                Vector3 start = ray.origin;
                Vector3 end = start + ray.direction * shotRange;
                GameObject obj = SUtils.InstantiateResourcePrefab("DebugDraw/DebugLine", null, true);
                obj.GetComponent<SDebugLine>().Show(start, end, DebugTime);
            }
            return hitRet;
        }


        /// <summary>
        /// 扇形检测
        /// </summary>
        /// <param name="user"></param>
        /// <param name="tag"></param>
        /// <param name="sectorInfo"></param>
        /// <param name="layerMask"></param>
        /// <param name="testCount"></param>
        /// <param name="debug"></param>
        public static void SectorDetect(DetectorUser user, string tag, SectorInfo sectorInfo, int layerMask, int testCount = 1, bool debug = false)
        {
            // One ray per collider the sector overlaps, aimed from the sector origin toward the
            // collider's transform position.
            List<Collider> cols = SSectorUtils.OverlapSector(sectorInfo, layerMask);
            // Cleared per call, so a collider is handled at most once within one SectorDetect.
            _tempSectorHandled.Clear();
            for (int i = 0; i < cols.Count; ++i)
            {
                Collider col = cols[i];
                Ray ray = new Ray();
                ray.origin = sectorInfo._pos;
                Vector3 dir = col.transform.position - sectorInfo._pos;
                // Dropping y keeps each ray horizontal at the origin's height, whatever the
                // collider's height.
                dir.y = 0;
                ray.direction = dir.normalized;
                // Each ray handles its hits nearest first, up to testCount, as a single raycast does;
                // a collider an earlier ray handled stops it again but is not handled twice.
                RaycastDetect(user, tag, ray, sectorInfo._range, layerMask, testCount, false, _tempSectorHandled);
            }
            if (debug)
            {
                Vector3 start = sectorInfo._pos;


                var eyeD = sectorInfo._dir.normalized;
                // Edge lines are the sector direction turned by ±_halfRad about Y, converted from
                // radians to degrees; a _halfRad of π/6 draws lines at ±30°.
                var endD = Quaternion.Euler(0, sectorInfo._halfRad * Mathf.Rad2Deg, 0) * eyeD;
                var endD2 = Quaternion.Euler(0, -sectorInfo._halfRad * Mathf.Rad2Deg, 0) * eyeD;

                var lineEnd = start + endD * sectorInfo._range;
                var lineEnd2 = start + endD2 * sectorInfo._range;

                GameObject obj = SUtils.InstantiateResourcePrefab("DebugDraw/DebugLine", null, true);
                obj.GetComponent<SDebugLine>().Show(start, lineEnd, DebugTime);
                obj = SUtils.InstantiateResourcePrefab("DebugDraw/DebugLine", null, true);
                obj.GetComponent<SDebugLine>().Show(start, lineEnd2, DebugTime);
            }
        }

        //公用击中后处理，未击中返回false，忽略处理
        //但不停止射线检测
        static bool HandleHit(DetectorUser user, string tag, RaycastHit hitInfo)
        {
            var col = hitInfo.collider;
            // tag names the caster's side: player_detector looks for enemy_detector targets, and
            // any other tag looks for player_detector targets.
            if (tag == PlayerDetector)
            {
                if (col.CompareTag(EnemyDetector))
                {
                    Detector det = col.GetComponent<Detector>();
                    if (det.IsDetectorActive() && det.Type == DetectorType.Target)
                    {
                        user.OnRaycastHit(det, hitInfo);
                        DetectorUser target = det.GetUser();
                        if (target != null)
                            target.OnRaycast(user, hitInfo);
                        return true;
                    }
                }
                else
                {
                    // A collider without the target tag counts as handled, so walls consume a
                    // test. Only a target-tagged detector that is inactive or of Attack type
                    // returns false.
                    user.OnAttackOther(col.transform, col.tag);
                    return true;
                }
            }
            else
            {
                if (col.CompareTag(PlayerDetector))
                {
                    Detector det = col.GetComponent<Detector>();
                    if (det.IsDetectorActive() && det.Type == DetectorType.Target)
                    {
                        user.OnRaycastHit(det, hitInfo);
                        DetectorUser target = det.GetUser();
                        if (target != null)
                            target.OnRaycast(user, hitInfo);
                        return true;
                    }
                }
                else
                {
                    user.OnAttackOther(col.transform, col.tag);
                    return true;
                }
            }

            return false;
        }
    }
}
