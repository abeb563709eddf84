/*
 * An STimer whose elapsed time grows by Unity's unscaled frame delta, so neither timeScale nor the
 * base gap check applies.
 */
using UnityEngine;

namespace SYDENOR
{
    public class SRealTimer : STimer
    {
        public SRealTimer()
        {
        }

        public SRealTimer(float time) : base(time)
        {
        }

        public override float DeltaTime()
        {
            return Time.unscaledDeltaTime;
        }
    }
}
