/*
 * Evaluates quadratic and cubic Bezier curves and wraps them in walkers that step a parameter t
 * along fixed control points. SBezierUtils holds the closed-form formulas and the factory methods.
 * SBezier2Info and SBezier3Info store their points and current t, and every point or delta query
 * calls back into those formulas. t is 0 after Init and moves only through the Next and Delta
 * calls, so a caller initializes once and then steps, for example once per frame.
 */
using UnityEngine;
namespace SYDENOR
{
    public class SBezier2Info
    {
        /// <summary>
        /// Control points fixed by Init; t is the position along them, 0 at P0 and 1 at P2.
        /// </summary>
        private Vector3 P0, P1, P2;
        private float t;

        public void Init(Vector3 p0, Vector3 p1, Vector3 p2)
        {
            P0 = p0;
            P1 = p1;
            P2 = p2;
            t = 0;
        }

        public void SetT(float t)
        {
            this.t = t;
        }

        public void Reset()
        {
            t = 0;
        }

        public float GetT()
        {
            return t;
        }

        public Vector3 GetNextPoint(float deltaT)
        {
            // t is advanced before evaluation, so the first call after Init returns the point at
            // deltaT, not P0; t is not clamped, so values past 1 extrapolate beyond P2.
            t += deltaT;
            return SBezierUtils.Bezier2(t, P0, P1, P2);
        }

        /// <summary>
        /// Evaluates at the given t without reading or changing the stored t.
        /// </summary>
        public Vector3 GetPoint(float t)
        {
            return SBezierUtils.Bezier2(t, P0, P1, P2);
        }

        public Vector3 GetPoint()
        {
            return SBezierUtils.Bezier2(t, P0, P1, P2);
        }

        public Vector3 GetDelta(float deltaT)
        {
            // Returns a displacement; summing successive results telescopes to B(t_end) -
            // B(t_start).
            var oPoint = SBezierUtils.Bezier2(t, P0, P1, P2);
            t += deltaT;
            return SBezierUtils.Bezier2(t, P0, P1, P2) - oPoint;
        }

        public Vector3 GetDeltaLimit_1(float deltaT)
        {
            var oPoint = SBezierUtils.Bezier2(t, P0, P1, P2);
            t += deltaT;
            // Only the upper end is clamped: from t=0.9 with deltaT=0.2, t becomes 1 and the
            // result is B(1) - B(0.9), and later calls return zero vectors.
            if (t >= 1)
            {
                t = 1;
            }
            return SBezierUtils.Bezier2(t, P0, P1, P2) - oPoint;
        }
    }

    public class SBezier3Info
    {
        private Vector3 P0, P1, P2, P3;
        private float t;

        public void Init(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            P0 = p0;
            P1 = p1;
            P2 = p2;
            P3 = p3;
            t = 0;
        }

        public void SetT(float t)
        {
            this.t = t;
        }

        public void Reset()
        {
            t = 0;
        }

        public float GetT()
        {
            return t;
        }

        public Vector3 GetNextPoint(float deltaT)
        {
            // Same advance-then-evaluate order as the quadratic walker, and also unclamped.
            t += deltaT;
            return SBezierUtils.Bezier3(t, P0, P1, P2, P3);
        }

        public Vector3 GetPoint(float t)
        {
            return SBezierUtils.Bezier3(t, P0, P1, P2, P3);
        }
    }

    public class SBezierUtils
    {
        public static Vector3 Bezier2(float t, Vector3 P0, Vector3 P1, Vector3 P2)
        {
            // Bernstein weights (1-t)^2, 2t(1-t) and t^2; at t=0.5 they are 0.25, 0.5 and 0.25, so
            // the point is P0/4 + P1/2 + P2/4.
            float dv = 1 - t;
            return dv * dv * P0
                    + 2 * t * dv * P1
                    + t * t * P2;
        }

        /// <summary>
        /// 贝塞尔曲线，复杂的三阶情况
        /// </summary>
        public static Vector3 Bezier3(float t, Vector3 P0, Vector3 P1, Vector3 P2, Vector3 P3)
        {
            // Weights (1-t)^3, 3t(1-t)^2, 3t^2(1-t) and t^3; at t=0.5 they are 0.125, 0.375, 0.375
            // and 0.125, and for every t they sum to 1.
            float dv = 1 - t;
            return dv * dv * dv * P0
                    + 3 * t * dv * dv * P1
                    + 3 * t * t * dv * P2
                    + t * t * t * P3;
        }

        public static SBezier2Info CreateBezier2(Vector3 P0, Vector3 P1, Vector3 P2)
        {
            var info = new SBezier2Info();
            info.Init(P0, P1, P2);
            return info;
        }

        public static SBezier3Info CreateBezier3(Vector3 P0, Vector3 P1, Vector3 P2, Vector3 P3)
        {
            var info = new SBezier3Info();
            info.Init(P0, P1, P2, P3);
            return info;
        }

        /// <summary>
        /// Reinitializes the given instance in place, resetting its t to 0, instead of allocating a
        /// new one.
        /// </summary>
        public static SBezier2Info CreateBezier2(Vector3 P0, Vector3 P1, Vector3 P2, SBezier2Info output)
        {
            output.Init(P0, P1, P2);
            return output;
        }

        public static SBezier3Info CreateBezier3(Vector3 P0, Vector3 P1, Vector3 P2, Vector3 P3, SBezier3Info output)
        {
            output.Init(P0, P1, P2, P3);
            return output;
        }
    }
}
