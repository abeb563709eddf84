/*
 * Moves a Rigidbody2D character by kinematic steps and probes its surroundings with raycasts.
 * Callers queue displacement with Move. Each FixedUpdate applies the summed displacement with
 * MovePosition and derives movement and Velocity from it. It then casts three rays down and three
 * up from the capsule's ends to set IsGrounded, IsCeilinged and the per-ray ground colliders. The
 * edge queries either reuse the colliders from the last bottom check or cast a fresh ray at a
 * sideways offset. All rays are filtered by the grounded layer mask.
 */
using System;
using UnityEngine;


namespace SF2D{
    /// <summary>
    /// Unit移动管理
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public class CharacterController2D : MonoBehaviour {

        /// <summary>
        /// This flag is only stored: nothing in this class reads it, so facing changes neither the
        /// movement nor the rays.
        /// </summary>
        protected bool _faceLeft;
        public bool faceLeft {
            get{
                return _faceLeft;
            }
            set{
                _faceLeft = value;
            }
        }

        [Tooltip("The Layers which represent gameobjects that the Character Controller can be grounded on.")]
        public LayerMask _groundedLayerMask;

        /// <summary>
        /// These hold the position at the start of the last physics step and the target it was
        /// moved to; their difference is movement.
        /// </summary>
        private Vector2 _prevPosition;
        private Vector2 _currPosition;

        private Rigidbody2D _rigidBody;
        private ContactFilter2D _contactFilter;
        private CapsuleCollider2D _capsuleCollider;

        /// <summary>
        /// Holds the displacement summed from Move calls since the last FixedUpdate, which consumes
        /// it and sets it back to zero.
        /// </summary>
        private Vector2 _nextMovement;

        /// <summary>
        /// 当前位置，相比prev移动了多少距离
        /// </summary>
        public Vector2 movement
        {
            // Teleport shifts both ends by the same amount, so a teleport never shows up here.
            get { return _currPosition - _prevPosition; }
        }

        /// <summary>
        /// Checks if the Player is touching the ground or not.
        /// </summary>
        public bool IsGrounded { get; protected set; }

        /// <summary>
        /// 是否顶到了头上的碰撞体
        /// </summary>
        public bool IsCeilinged { get; protected set; }

        /// <summary>
        /// Determines the current velocity of this CharacterController2D.
        /// </summary>
        public Vector2 Velocity { get; protected set; }
        public Rigidbody2D Rigidbody2D
        {
            get { return _rigidBody; }
        }
        public Collider2D[] GroundColliders
        {
            get { return m_GroundColliders; }
        }
        public ContactFilter2D ContactFilter
        {
            get { return _contactFilter; }
        }

        /// <summary>
        /// V3.8
        /// 判断左侧是否有悬崖
        /// - 在左侧偏移处向下射线，没有命中则视为悬崖
        /// - 射线长度依赖于CapsuleCollider2D的大小
        /// </summary>
        public bool IsLeftEdge(float offset)
        {
            // With size.x = 1 and a grounded distance of 0.1, rayDis = 0.5 + 0.2 = 0.7.
            var rayDis = _capsuleCollider.size.x * 0.5f + _groundedRaycastDistance * 2;
            // The ray starts at the centre of the capsule's bottom circle, as the bottom check's
            // rays do, shifted sideways by offset, so it reaches 2 * distance below the capsule.
            // If it hits nothing within rayDis, that side counts as an edge.
            var hitCount = Physics2D.Raycast(CapsuleBottomCentre() + new Vector2(-offset, 0), Vector2.down, _contactFilter, m_HitBuffer, rayDis);
            if (hitCount <= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// V3.8
        /// 判断右侧是否有悬崖
        /// - 在右侧偏移处向下射线，没有命中则视为悬崖
        /// - 射线长度依赖于CapsuleCollider2D的大小
        /// </summary>
        public bool IsRightEdge(float offset)
        {
            var rayDis = _capsuleCollider.size.x * 0.5f + _groundedRaycastDistance * 2;
            var hitCount = Physics2D.Raycast(CapsuleBottomCentre() + new Vector2(offset, 0), Vector2.down, _contactFilter, m_HitBuffer, rayDis);
            if (hitCount <= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Centre of the capsule's bottom circle, where the bottom check and the edge rays start.
        /// </summary>
        private Vector2 CapsuleBottomCentre()
        {
            // Goes down from the collider centre by half the height minus the radius (half the
            // width). With size (1, 2) that is 0.5 below the centre, where the bottom circle's
            // centre lies.
            return _rigidBody.position + _capsuleCollider.offset + Vector2.down * (_capsuleCollider.size.y * 0.5f - _capsuleCollider.size.x * 0.5f);
        }

        /// <summary>
        /// Uses the left ray's result from the most recent bottom check in FixedUpdate, so it
        /// reflects the position at that check. It also returns true before the first check, while
        /// the slot is still null.
        /// </summary>
        public bool IsLeftEdge()
        {
            if(m_GroundColliders[0] == null)
            {
                return true;
            }
            return false;
        }

        public bool IsRightEdge()
        {
            if(m_GroundColliders[2] == null)
            {
                return true;
            }
            return false;
        }

        protected virtual void Awake()
        {
            _rigidBody = GetComponent<Rigidbody2D>();
            // This can be null when no CapsuleCollider2D is attached; CheckCapsuleEndCollisions
            // then falls back to fixed offsets, while the offset-based edge queries and
            // CapsuleBottomCentre expect a capsule.
            _capsuleCollider = GetComponent<CapsuleCollider2D>();
            _currPosition = _rigidBody.position;
            _prevPosition = _currPosition;

            // Ground rays only hit non-trigger colliders on the grounded layers.
            _contactFilter.layerMask = this._groundedLayerMask;
            _contactFilter.useLayerMask = true;
            _contactFilter.useTriggers = false;

            // This is a global Physics2D setting that affects every query. Rays that start inside
            // a collider, as these rays do inside the capsule, then do not report that collider.
            Physics2D.queriesStartInColliders = false;
        }

        protected void FixedUpdate()
        {
            // Starting from the body's actual position takes into account anything else that moved
            // the body before the queued movement is added.
            _prevPosition = _rigidBody.position;
            _currPosition = _prevPosition + _nextMovement;
            // For example, 0.1 units moved with fixedDeltaTime 0.02 gives a speed of 5 units per
            // second; the bottom check below reads this value.
            Velocity = (_currPosition - _prevPosition) / Time.fixedDeltaTime;
            _rigidBody.MovePosition(_currPosition);
            _nextMovement = Vector2.zero;
            
            CheckCapsuleEndCollisions(true);
            CheckCapsuleEndCollisions(false);
        }

        /// <summary>
        /// 移动
        /// </summary>
        public void Move(Vector2 movement)
        {
            // Calls add up: two calls of (0.1, 0) in one step move the body 0.2 on the next
            // FixedUpdate.
            _nextMovement += movement;
        }
        public void Teleport(Vector2 position)
        {
            // Shifts prev by the same amount as curr, so movement keeps its last value. With prev
            // (0,0) and curr (1,0), a teleport to (10,0) gives prev (9,0), and movement stays
            // (1,0). Queued movement is not cleared.
            var deltaPos = position - _currPosition;
            _prevPosition += deltaPos;
            _currPosition = position;
            _rigidBody.MovePosition(position);
        }

        [Tooltip("The distance down to check for ground.")]
        public float _groundedRaycastDistance = 0.1f;

        /// <summary>
        /// Shared scratch buffer for every raycast in this class; each ray can store up to five
        /// hits, and only the first is used.
        /// </summary>
        private RaycastHit2D[] m_HitBuffer = new RaycastHit2D[5];
        /// <summary>
        /// In these three arrays index 0 is the left ray, 1 the centre ray and 2 the right ray;
        /// m_GroundColliders holds null where a ray hit nothing.
        /// </summary>
        private RaycastHit2D[] m_FoundHits = new RaycastHit2D[3];
        private Collider2D[] m_GroundColliders = new Collider2D[3];
        private Vector2[] m_RaycastPositions = new Vector2[3];
        public void CheckCapsuleEndCollisions(bool bottom = true)
        {
            Vector2 raycastDirection;
            Vector2 checkPos;
            float raycastDistance;
            if(_capsuleCollider == null)
            {
                // Without a capsule, rays start one unit above the body position, 0.4 apart
                // sideways, and reach 1 + distance, so downward rays end the grounded distance
                // below the body.
                checkPos = (_rigidBody.position) + Vector2.up;
                raycastDistance = 1f + _groundedRaycastDistance;
                if (bottom)
                {
                    raycastDirection = Vector2.down;
                    m_RaycastPositions[0] = checkPos + Vector2.left * 0.4f;
                    m_RaycastPositions[1] = checkPos;
                    m_RaycastPositions[2] = checkPos + Vector2.right * 0.4f;
                }
                else
                {
                    raycastDirection = Vector2.up;
                    m_RaycastPositions[0] = checkPos + Vector2.left * 0.4f;
                    m_RaycastPositions[1] = checkPos;
                    m_RaycastPositions[2] = checkPos + Vector2.right * 0.4f;
                }

            }
            else
            {
                checkPos = (_rigidBody.position) + _capsuleCollider.offset;
                // Reach is the radius plus twice the grounded distance, so from an end circle's
                // centre the rays pass 2 × distance beyond the capsule's end.
                raycastDistance = _capsuleCollider.size.x * 0.5f + _groundedRaycastDistance * 2f;
                if (bottom)
                {
                    raycastDirection = Vector2.down;
                    var bottomPoint = CapsuleBottomCentre();
                    // The outer rays start one radius to each side, level with the circle centre,
                    // which puts them at the capsule's side edges.
                    m_RaycastPositions[0] = bottomPoint + Vector2.left * _capsuleCollider.size.x * 0.5f;
                    m_RaycastPositions[1] = bottomPoint;
                    m_RaycastPositions[2] = bottomPoint + Vector2.right * _capsuleCollider.size.x * 0.5f;
                }
                else
                {
                    raycastDirection = Vector2.up;
                    var topPoint = checkPos + Vector2.up * (_capsuleCollider.size.y * 0.5f - _capsuleCollider.size.x * 0.5f);
                    m_RaycastPositions[0] = topPoint + Vector2.left * _capsuleCollider.size.x * 0.5f;
                    m_RaycastPositions[1] = topPoint;
                    m_RaycastPositions[2] = topPoint + Vector2.right * _capsuleCollider.size.x * 0.5f;
                }
            }

            for (var i = 0; i < m_RaycastPositions.Length; ++i)
            {
                var hitCount = Physics2D.Raycast(m_RaycastPositions[i], raycastDirection, _contactFilter, m_HitBuffer, raycastDistance);

                if (bottom)
                {
                    // A miss stores an empty hit whose collider is null, which both the normal sum
                    // and the edge queries treat as no ground.
                    m_FoundHits[i] = hitCount <= 0 ? new RaycastHit2D() : m_HitBuffer[0];
                    m_GroundColliders[i] = m_FoundHits[i].collider;
                }
                else
                {
                    // Any of the three upward rays hitting something counts as a ceiling.
                    IsCeilinged = (i > 0 && IsCeilinged) || hitCount > 0;
                }
            }

            if (bottom)
            {

                //计算法线
                Vector2 combinedNormal = Vector2.zero;
                // Averages the normals of the rays that hit: flat ground under all three rays sums
                // to (0, 3), which normalises to (0, 1).
                var hitcount = 0;
                for (var i = 0; i < m_FoundHits.Length; ++i)
                {
                    if(m_FoundHits[i].collider != null)
                    {
                        combinedNormal += m_FoundHits[i].normal;
                        hitcount++;
                    }
                }

                if(hitcount > 0)
                {
                    combinedNormal.Normalize();
                }

                var groundedVelocity = Velocity;

                // A zero normal means no ray hit, or the hit normals cancelled out; either way the
                // character is not grounded.
                if(Mathf.Approximately(combinedNormal.x, 0f) && Mathf.Approximately(combinedNormal.y, 0f))
                {
                    IsGrounded = false;
                }else
                {
                    // A character moving upward, as in a jump, is never grounded here, even while
                    // a ray still touches something.
                    IsGrounded = groundedVelocity.y <= 0;
                    //检查射线击中的敌人底部是否在射线原点之上
                    //防止斜坡在敌人腰脚部位底部时站立
                    if (_capsuleCollider != null && m_GroundColliders[1] != null)
                    {
                        // This is the capsule's bottom in world space. With the bottom at y = 0
                        // and a distance of 0.1, a centre hit at 0.05 grounds the character, but
                        // one at 0.3 does not.
                        var charBottom = (_rigidBody.position.y + _capsuleCollider.offset.y) - (_capsuleCollider.size.y * 0.5f);
                        var hitBottom = m_FoundHits[1].point.y;
                        IsGrounded &= hitBottom < charBottom + _groundedRaycastDistance;
                    }
                }

            }

            // 清空hit结果
            for (var i = 0; i < m_HitBuffer.Length; ++i)
            {
                // Resets all five entries so that no hit from this pass stays in the shared
                // buffer.
                m_HitBuffer[i] = new RaycastHit2D();
            }

        }
    }
}
