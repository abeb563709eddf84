using UnityEngine;

namespace SYDENOR
{
    /// <summary>
    /// Debug line object: draws its line through SGeometry every frame for the given time, then
    /// destroys itself.
    /// </summary>
    public class SDebugLine : MonoBehaviour
    {
        private Vector3 _start;
        private Vector3 _end;
        private STimer _timer = new STimer();

        public void Show(Vector3 start, Vector3 end, float seconds)
        {
            _start = start;
            _end = end;
            _timer.Restart(seconds);
        }

        void Update()
        {
            if (_timer.OverTime())
            {
                Destroy(gameObject);
                return;
            }
            SGeometry.instance.DrawLine(_start, _end);
        }
    }
}
