/*
 * Placeholder DetectorUser whose callbacks all do nothing but log an error, so any callback that
 * reaches it shows up in the log.
 */
using UnityEngine;

namespace SYDENOR
{
    public class DetectorUserAdapter : DetectorUser
    {
        public void OnAttack(Detector self, Detector other)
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

        public void OnUnderAttack(Detector self, Detector other)
        {
            SLog.Error("DetectorUser", "no user !");
        }

        public void OnRaycast(DetectorUser other, RaycastHit info)
        {
            SLog.Error("DetectorUser", "no user !");
        }

        public void OnRaycastHit(Detector other, RaycastHit info)
        {
            SLog.Error("DetectorUser", "no user !");
        }
    }
}
