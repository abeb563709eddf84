/*
 * Routes 2D trigger contacts and raycast hits between paired detectors and the DetectorUser2D
 * objects behind them. Each Detector2D is tagged as the player side or the enemy side and typed as
 * Attack or Target. When an active Attack detector meets an active Target detector of the opposite
 * side, the attacker's user gets OnAttack or OnRaycastHit and the target's user gets OnUnderAttack
 * or OnRaycast. Contacts with anything else go to OnAttackOther or OnTouchOther. Trigger contacts
 * are reported only after setUser has attached a user, and SetDetectorActive turns a detector off
 * both as attacker and as target.
 */
using System;
using UnityEngine;

namespace SYDENOR
{
    /// <summary>
    /// Fallback DetectorUser2D whose every callback only logs an error, so any call that reaches it
    /// shows up in the log.
    /// </summary>
    public class DetectorUser2DAdapter : DetectorUser2D
    {
        public void OnAttack(Detector2D self, Detector2D other)
        {
            SLog.Error("DetectorUser", "no user !");
        }

        public void OnAttackOther(Transform other, string tag)
        {
            SLog.Error("DetectorUser", "no user !");
        }

        public void OnTouchOther(Transform other, string tag)
        {
            SLog.Error("DetectorUser", "no user !");
        }

        public void OnUnderAttack(Detector2D self, Detector2D other)
        {
            SLog.Error("DetectorUser", "no user !");
        }

        public void OnRaycast(DetectorUser2D other, RaycastHit2D info)
        {
            SLog.Error("DetectorUser", "no user !");
        }

        public void OnRaycastHit(Detector2D other, RaycastHit2D info)
        {
            SLog.Error("DetectorUser", "no user !");
        }
    }

    /// <summary>
    /// The box collider sets the detection area. SetDetectorSize writes to _boxCollider, which must
    /// be assigned in the inspector because nothing here fetches it.
    /// </summary>
    [RequireComponent(typeof(BoxCollider2D))]
    public class Detector2D : MonoBehaviour
    {
        public enum DetectorType
        {
            Attack = 0,
            Target = 1
        }

        public const string PlayerDetector = "player_detector";
        public const string EnemyDetector = "enemy_detector";

        public DetectorType Type;

        /// <summary>
        /// When set, child 0 is hidden at Start and SetDetectorActive leaves it alone. Otherwise
        /// child 0 is shown or hidden along with the active flag. Either way the detector needs at
        /// least one child.
        /// </summary>
        public bool HideDebugCube;

        public const float DebugTime = 0.5f;

        public BoxCollider2D _boxCollider;

        private DetectorUser2D _user;

        /// <summary>
        /// Checked on both sides of a contact: an inactive detector reports nothing itself, and
        /// other detectors skip it as a target.
        /// </summary>
        private bool _detectorActive = true;

        public void SetDetectorActive(bool active)
        {
            _detectorActive = active;
            if (!HideDebugCube)
            {
                transform.GetChild(0).gameObject.SetActive(_detectorActive);
            }
        }

        public bool IsDetectorActive()
        {
            return _detectorActive;
        }

        private Vector3? _locolScaleSource;

        // Use this for initialization
        void Start()
        {
            if (HideDebugCube)
                transform.GetChild(0).gameObject.SetActive(false);
        }

        //=========================
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (null != _user && _detectorActive)
            {
                // Player-tagged detectors act only when typed Attack. A player-tagged Target
                // reports nothing from its own trigger and can only be found by the other side.
                if (PlayerDetector == gameObject.tag)
                {
                    // 好像是enemy射击的，检测到军机
                    if (Type == DetectorType.Attack)
                    {
                        // Only an enemy detector that is active and typed Target counts as a hit.
                        // An inactive or Attack-typed enemy detector is ignored, while any
                        // non-enemy collider goes to OnAttackOther.
                        if (other.tag == EnemyDetector)
                        {
                            Detector2D otherDetectorInfo = other.GetComponent<Detector2D>();
                            if (otherDetectorInfo._detectorActive && otherDetectorInfo.Type == DetectorType.Target)
                            {
                                _user.OnAttack(this, otherDetectorInfo);
                                var user2 = otherDetectorInfo.GetUser();
                                if (user2 != null)
                                {
                                    user2.OnUnderAttack(otherDetectorInfo, this);
                                }
                            }
                        }
                        else
                        {
                            _user.OnAttackOther(other.transform, other.tag);
                        }
                    }
                }
                else if (other.tag == PlayerDetector)
                {
                    // player射击的，检测到enemy
                    if (Type == DetectorType.Attack)
                    {
                        // A non-player detector is touching a player detector here. An Attack
                        // detector reports a hit on an active player Target, and a Target detector
                        // reports the contact through OnAttackOther in the else branch.
                        var otherDetectorInfo = other.GetComponent<Detector2D>();
                        if (otherDetectorInfo._detectorActive && otherDetectorInfo.Type == DetectorType.Target)
                        {
                            _user.OnAttack(this, otherDetectorInfo);
                            var user2 = otherDetectorInfo.GetUser();
                            if (user2 != null)
                            {
                                user2.OnUnderAttack(otherDetectorInfo, this);
                            }
                        }
                    }
                    else
                    {
                        _user.OnAttackOther(other.transform, other.tag);
                    }
                }
                else
                {
                    // Neither side is a player detector, so the contact is passed on as a plain
                    // touch with the other collider's tag.
                    _user.OnTouchOther(other.transform, other.tag);
                }
            }
        }

        public void setUser(DetectorUser2D user)
        {
            _user = user;
        }

        public DetectorUser2D GetUser()
        {
            return _user;
        }

        public T GetUser<T>()
        {
            // Casts the stored user, so a user that is not a T throws InvalidCastException.
            return (T)_user;
        }

        public void SetDetectorSize(float x, float y)
        {
            SetDetectorSize(new Vector2(x, y));
        }

        /// <summary>
        /// Write-only. It moves the detector in its parent's space, with z set to 0 by the Vector2
        /// conversion, and clears any local rotation, the same as SetDetectorPosition.
        /// </summary>
        public Vector2 offset
        {
            set
            {
                transform.localPosition = value;
                transform.localRotation = Quaternion.identity;
            }
        }

        public void SetDetectorPosition(float x, float y)
        {
            transform.localPosition = new Vector3(x, y, 0);
            transform.localRotation = Quaternion.identity;
        }

        public void SetDetectorSize(Vector2 size)
        {
            _boxCollider.size = size;
        }

        /// <summary>
        /// Shared result buffer for every RaycastDetect2D call. At most 16 hits are seen per cast,
        /// and the contents hold only until the next cast.
        /// </summary>
        private static RaycastHit2D[] _tempRaycaseRet = new RaycastHit2D[16];

        /// <summary>
        /// 射线探测目标区域
        /// </summary>
        /// <param name="user">射击的发起者</param>
        /// <param name="tag">碰撞器的Tag标签</param>
        /// <param name="start">射线的起始位置</param>
        /// <param name="direct">射线的朝向</param>
        /// <param name="shotRange">射线的探测范围</param>
        /// <param name="layerMask">射线碰撞检测的Layermask</param>
        /// <param name="testCount">最大探测的数量</param>
        /// <param name="debug">是否进行debug测试</param>
        public static void RaycastDetect2D(DetectorUser2D user, string tag, Vector2 start, Vector2 direct,
            float shotRange, int layerMask, int testCount = 1, bool debug = false)
        {
            // testCount counts only the hits HandleHit reports as handled. With testCount 2, the
            // loop stops right after the second hit that returns true. A testCount of 0 or less
            // still allows one handled hit, because the decrement happens before the test.
            int rayCastCount = Physics2D.RaycastNonAlloc(start, direct, _tempRaycaseRet, shotRange, layerMask);
            for (int i = 0; i < rayCastCount; i++)
            {
                RaycastHit2D hit = _tempRaycaseRet[i];
                if (HandleHit(user, tag, hit))
                {
                    if (--testCount <= 0)
                    {
                        break;
                    }
                }
            }

            // The debug line runs from start to start + direct * shotRange and is shown for
            // DebugTime.
            if (debug)
            {
                Vector3 from = start;
                Vector3 to = start + direct * shotRange;
                GameObject go = SUtils.InstantiateResourcePrefab("DebugDraw/DebugLine", null, true);
                SDebugLine line = go.GetComponent<SDebugLine>();
                line.Show(from, to, DebugTime);
            }
        }

        /// <summary>
        /// tag is the shooter's side. Returns true when the hit counts toward testCount, which is a
        /// hit on an active opposite-side Target or on a collider outside the player/enemy pairing.
        /// A hit on an opposite-side detector that is inactive or Attack-typed returns false and
        /// notifies no one.
        /// </summary>
        private static bool HandleHit(DetectorUser2D user, string tag, RaycastHit2D hitInfo)
        {
            Collider2D hit = hitInfo.collider;
            if (tag == PlayerDetector)
            {
                // 好像是enemy射击的，检测到军机
                if (EnemyDetector == hit.tag)
                {
                    Detector2D otherDetectorInfo = hit.GetComponent<Detector2D>();
                    if (otherDetectorInfo.IsDetectorActive() &&
                        otherDetectorInfo.Type == DetectorType.Target)
                    {
                        user.OnRaycastHit(otherDetectorInfo, hitInfo);

                        var user2 = otherDetectorInfo.GetUser();
                        if (user2 != null)
                        {
                            user2.OnRaycast(user, hitInfo);
                        }

                        return true;
                    }
                }
                else
                {
                    user.OnAttackOther(hit.transform, hit.tag);
                    return true;
                }
            }
            else if (PlayerDetector == hit.tag)
            {
                // player射击的，检测到enemy
                var otherDetectorInfo = hit.GetComponent<Detector2D>();
                if (otherDetectorInfo.IsDetectorActive() && otherDetectorInfo.Type == DetectorType.Target)
                {
                    user.OnRaycastHit(otherDetectorInfo, hitInfo);

                    var user2 = otherDetectorInfo.GetUser();
                    if (user2 != null)
                    {
                        user2.OnRaycast(user, hitInfo);
                    }

                    return true;
                }
            }
            else
            {
                // Reached when a non-player shooter hits any collider not tagged as a player
                // detector, enemy detectors included. The hit is reported and counted.
                user.OnAttackOther(hit.transform, hit.tag);
                return true;
            }

            return false;
        }
    }
}
