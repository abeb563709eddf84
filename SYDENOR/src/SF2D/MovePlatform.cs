using UnityEngine;

namespace SF2D
{
    /// <summary>
    /// Gets the action queue and per-step ticking from Locomotion2DBase.
    /// </summary>
    public class MovePlatform : Locomotion2DBase
    {
        Vector2 _prevPosition;

        Vector2 _delta;

        public Vector2 delta{
            get{
                return _delta;
            }
        }

        /// <summary>
        /// delta is the platform's movement over this physics step's actions.
        /// </summary>
        protected override void FixedUpdate()
        {
            _prevPosition = transform.position;
            base.FixedUpdate();
            _delta = (Vector2)transform.position - _prevPosition;
        }
    }
}
