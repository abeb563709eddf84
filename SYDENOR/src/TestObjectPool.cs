/*
 * Test MonoBehaviour that drives the SObjectPool registered in SPools under "Objects" with three
 * PoolInterface types. Start registers each type with one option object: cull every second down to
 * four instances, at most two per pass. In ObtainBack mode, Update obtains a random type whenever
 * _timer reports OverTime, returns all collected items whenever _timerBack does, and prints the
 * object-pool dump after each step.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
    public class TestObjectPool : MonoBehaviour
    {
        public enum TestMode
        {
            ObtainBack,
            CullTest,
            AutoRecycleTest,
            LimitFIFOTest
        }

        public TestMode _testMode;
        private SObjectPool pool;
        STimer _timer = new STimer(0.1f);
        SRandTimer _timerBack = new SRandTimer(2, 2.5f);

        private void Start()
        {
            // The indexer throws KeyNotFoundException unless a pool named "Objects" registered
            // itself before this Start.
            pool = SPools.ObjectPools["Objects"];
            SPoolOption option = new SPoolOption();
            option._cullFlag = true;
            // With a keep count of 4 and two per pass, culling can be seen shrinking the pool in
            // small steps.
            option._cullKeepCount = 4;
            option._cullInterval = 1;
            option._perCullCount = 2;

            pool.Register<TestClass_1>(option);
            pool.Register<TestClass_2>(option);
            pool.Register<TestClass_3>(option);
        }

        private void Update()
        {
            void _fifoTest()
            {

            }

            void _autoRecycleTest()
            {

            }

            void _cullTest()
            {

            }

            void _obtainBack()
            {
                if (_timer.OverTime())
                {
                    // The integer overload excludes the upper bound 3, so each of the three cases
                    // can be chosen.
                    var ranVal = Random.Range(0, 3);
                    switch (ranVal)
                    {
                        case 0:
                            temp.Add(pool.Obtain<TestClass_1>());
                            break;
                        case 1:
                            temp.Add(pool.Obtain<TestClass_2>());
                            break;
                        case 2:
                            temp.Add(pool.Obtain<TestClass_3>());
                            break;
                    }
                    SLog.Print(SPools.DumpState(SPools.DumpStateType.Object));
                }

                if (_timerBack.OverTime())
                {
                    // Returns every collected item, then clears the list so no item is returned
                    // twice.
                    for (int i = 0; i < temp.Count; i++)
                    {
                        pool.Back(temp[i]);
                    }

                    temp.Clear();
                    SLog.Print(SPools.DumpState(SPools.DumpStateType.Object));
                }
            }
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


        }

        /// <summary>
        /// Items obtained since the last return pass.
        /// </summary>
        List<PoolInterface> temp = new List<PoolInterface>();
        /// <summary>
        /// Minimal PoolInterface: the activation flag the pool sets is stored and logged, and
        /// destruction only logs, so the console shows each state change.
        /// </summary>
        class TestClass_1 : PoolInterface
        {
            bool _active;
            public void SetActiveInPool(bool active)
            {
                this._active = active;
                SLog.Print($"Change Active [{GetType().Name}] active = {_active}");
            }

            /// <summary>
            /// Culling and RecycleAll read this flag. It is false after creation and after each
            /// return, and true while obtained.
            /// </summary>
            public bool IsActiveInPool()
            {
                return _active;
            }

            public void DestroyInPool()
            {
                SLog.Print($"destroy >>> pool > {GetType().Name}");
            }
        }

        /// <summary>
        /// Same behaviour as TestClass_1 under a separate type, so the pool sees distinct types.
        /// </summary>
        class TestClass_2 : PoolInterface
        {
            bool _active;
            public void SetActiveInPool(bool active)
            {
                this._active = active;
                SLog.Print($"Change Active [{GetType().Name}] active = {_active}");
            }

            public bool IsActiveInPool()
            {
                return _active;
            }

            public void DestroyInPool()
            {
                SLog.Print($"destroy >>> pool > {GetType().Name}");
            }
        }

        /// <summary>
        /// Same behaviour as TestClass_1 under a third type.
        /// </summary>
        class TestClass_3 : PoolInterface
        {
            bool _active;
            public void SetActiveInPool(bool active)
            {
                this._active = active;
                SLog.Print($"Change Active [{GetType().Name}] active = {_active}");
            }

            public bool IsActiveInPool()
            {
                return _active;
            }

            public void DestroyInPool()
            {
                SLog.Print($"destroy >>> pool > {GetType().Name}");
            }
        }
    }
}
