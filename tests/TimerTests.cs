/*
 * Checks STimer and its variants against run time advanced through EngineHost, with per-frame
 * polling done by Ticker scripts from the World base. The tests cover firing after the interval,
 * re-arming, scaling by Time.timeScale and one-shot timers that pause themselves. They also check
 * that paused spans are excluded, that a real-time timer fires while timeScale is zero and that a
 * random interval stays within its limits. Cool-down state, a single log line for an oversized
 * time gap, and a random timer with equal limits firing on the same frame as a plain timer
 * complete the set.
 */
using System.Linq;
using SYDENOR;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class TimerTests : World
    {
        [Fact]
        public void TimerFiresAfterItsIntervalAndScalesWithTimeScale()
        {
            var timer = new STimer(1f);
            timer.Restart();
            EngineHost.RunSeconds(0.5f);
            Assert.False(timer.OverTime());
            Assert.Equal(0.5f, timer.GetTimeRate(), 2);
            EngineHost.RunSeconds(0.6f);
            Assert.True(timer.OverTime());
            // Right after firing the timer has re-armed, so a second poll at the same moment
            // reports false.
            Assert.False(timer.OverTime());

            Time.timeScale = 0.5f;
            timer.Restart();
            // At scale 0.5, 1.5 s of run time is 0.75 s of timer time, short of the 1 s interval;
            // 0.6 s more brings it to 1.05 s, so the next poll fires.
            EngineHost.RunSeconds(1.5f);
            Assert.False(timer.OverTime());
            EngineHost.RunSeconds(0.6f);
            Assert.True(timer.OverTime());

            var cool = new CoolTimer(1f);
            cool.StartCoolDown();
            Assert.True(cool.isCooling);
            EngineHost.RunSeconds(2.2f);
            Assert.True(cool.isReady);
        }

        [Fact]
        public void OncePauseRealAndRandomTimers()
        {
            var once = new STimer(0.2f, true);
            once.Restart();
            EngineHost.RunSeconds(0.3f);
            Assert.True(once.OverTime());
            EngineHost.RunSeconds(0.3f);
            // A timer built with the once flag fires a single time and then sets pause, so later
            // polls stay false.
            Assert.False(once.OverTime());
            Assert.True(once.pause);

            var paused = new STimer(0.1f);
            paused.Restart();
            paused.pause = true;
            var randPaused = new SRandTimer(0.1f, 0.1f);
            randPaused.Restart();
            randPaused.pause = true;
            EngineHost.RunSeconds(0.3f);
            Assert.False(paused.OverTime());
            // the paused span does not count once resumed
            paused.pause = false;
            randPaused.pause = false;
            Assert.False(paused.OverTime());
            Assert.False(randPaused.OverTime());

            Time.timeScale = 0f;
            var real = new SRealTimer(0.5f);
            real.Restart();
            bool realFired = false;
            Tick(() => realFired |= real.OverTime());
            EngineHost.RunSeconds(0.6f);
            Assert.True(realFired);
            Time.timeScale = 1f;

            var rand = new SRandTimer(1f, 2f);
            rand.Restart();
            float fired = -1;
            Tick(() => { if (fired < 0 && rand.OverTime()) fired = Time.time; });
            float start = Time.time;
            EngineHost.RunSeconds(2.2f);
            // The 2.05 upper bound leaves a little room above the 2 s maximum for the step in
            // which the ticker's poll first sees the timer fire.
            Assert.InRange(fired - start, 1f, 2.05f);

            var cool = new CoolTimer(5f);
            cool.StartCoolDown();
            cool.SetReady();
            Assert.True(cool.isReady);

            // a gap too big is logged once, then timing goes on from there
            var late = new STimer(1f);
            var lateRand = new SRandTimer(1f, 1f);
            // One step of 10001 s is meant to exceed the allowed delta; the error count taken
            // after the first polls is the baseline, and the next ordinary step must add no
            // further lines.
            EngineHost.Step(10001f);
            late.OverTime();
            lateRand.OverTime();
            int errors = Logs.Count(l => l.Contains("delta is too big"));
            EngineHost.Step();
            late.OverTime();
            lateRand.OverTime();
            Assert.Equal(errors, Logs.Count(l => l.Contains("delta is too big")));
        }

        [Fact]
        public void RandomTimerFiresWithTheTimerUnderTimeScale()
        {
            Time.timeScale = 0.5f;
            var timer = new STimer(1f);
            var rand = new SRandTimer(1f, 1f);
            timer.Restart();
            rand.Restart();
            int timerFrame = 0, randFrame = 0;
            Tick(() =>
            {
                if (timerFrame == 0 && timer.OverTime()) timerFrame = Time.frameCount;
                if (randFrame == 0 && rand.OverTime()) randFrame = Time.frameCount;
            });
            // 40 steps of 0.125 s make 5 s of run time, 2.5 s at scale 0.5, enough for both 1 s
            // timers to fire.
            EngineHost.Run(40, 0.125f);
            Assert.NotEqual(0, timerFrame);
            Assert.Equal(timerFrame, randFrame);
        }
    }
}
