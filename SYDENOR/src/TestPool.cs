/*
 * Test component that drives SPools in one of four modes chosen by _testMode. The modes obtain
 * pooled objects and return them in batches, do the same with a capped obtain count, obtain
 * objects and then only deactivate them, or obtain from a limited pool without returning. _timer
 * paces the obtains and _timerBack paces the batch returns, both checked in Update, which also
 * logs the pool state.
 */
using System.Collections.Generic;
using UnityEngine;
namespace SYDENOR
{
    public class TestPool : MonoBehaviour
    {
        public TestMode _testMode;
        private STimer _timer = new STimer(0.2f);
        private SRandTimer _timerBack = new SRandTimer(2f, 6f);

        /// <summary>
        /// Objects obtained since the last batch return.
        /// </summary>
        private List<Transform> temp = new List<Transform>();

        private int addCount;

        void Awake()
        {
            _timer.Restart(-1);
            _timerBack.Restart();
            addCount = 0;

            if (_testMode == TestMode.AutoRecycleTest)
            {
                // Narrows the return interval range for this mode only.
                _timerBack.SetIntervalRange(0.5f, 0.6f);
            }
        }

        void Update()
        {
            switch (_testMode)
            {
                case TestMode.ObtainBack:
                    _obtainBack();
                    break;
                case TestMode.CullTest:
                    _cullTest();
                    break;
                case TestMode.AutoRecycleTest:
                    _autoRecycleTest();
                    break;
                case TestMode.LimitFIFOTest:
                    _fifoTest();
                    break;
            }

            // Logged every frame, whatever the mode.
            SLog.Print(SPools.DumpState(SPools.DumpStateType.Delault));
        }

        private void _obtainBack()
        {
            if (_timer.OverTime())
            {
                var go = SPools.GetPool("Test1")["TestPrefab"].Obtain(null, Vector3.zero);
                temp.Add(go);
            }

            if (_timerBack.OverTime())
            {
                var pool = SPools.GetPool("Test1");
                for (int i = 0; i < temp.Count; ++i)
                {
                    // Everything obtained since the last return goes back to the same pool entry
                    // it came from.
                    pool["TestPrefab"].Back(temp[i]);
                }
                temp.Clear();
            }
        }

        private void _cullTest()
        {
            if (_timer.OverTime())
            {
                var go = SPools.GetPool("Test1")["Test2Prefab"].Obtain(null, Vector3.zero);
                temp.Add(go);
                ++addCount;
                // addCount is checked after incrementing, so the timer stops after the 101st
                // obtain; batch returns keep happening.
                if (addCount > 100)
                {
                    _timer.Stop();
                }
            }

            if (_timerBack.OverTime())
            {
                var pool = SPools.GetPool("Test1");
                for (int i = 0; i < temp.Count; ++i)
                {
                    pool["Test2Prefab"].Back(temp[i]);
                }
                temp.Clear();
            }
        }

        private void _autoRecycleTest()
        {
            if (_timer.OverTime())
            {
                // Obtained through the pool by name here, unlike the indexer used in the other
                // modes.
                var ret = SPools.GetPool("Test1").Obtain("TestAutoRecycle");
                temp.Add(ret);
            }

            if (_timerBack.OverTime())
            {
                for (int i = 0; i < temp.Count; ++i)
                {
                    // These objects are only deactivated, never passed to Back.
                    temp[i].gameObject.SetActive(false);
                }
                temp.Clear();
            }
        }

        private void _fifoTest()
        {
            if (_timer.OverTime())
            {
                var ret = SPools.GetPool("Test1").Obtain("TestFIFO");
                SLog.Print("ret = " + ret);
                // A null result is logged but not kept, and objects obtained in this mode are
                // never returned.
                if (ret != null)
                {
                    temp.Add(ret);
                }
            }
        }

        public enum TestMode
        {
            ObtainBack,
            CullTest,
            AutoRecycleTest,
            LimitFIFOTest
        }
    }
}
