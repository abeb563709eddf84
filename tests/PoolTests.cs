/*
 * Tests exercise the pools in several forms: SPool prefab pools with named entries, SObjectPool
 * for PoolInterface classes, and standalone pools built by SPoolUtils. They check free, obtain and
 * total counts, instance limits with and without FIFO, recycling of deactivated instances, and
 * interval-driven culling. They also check the SPools registry and its DumpState text. MakePool
 * builds the prefab entries by setting private fields through EngineHost.Set. Item records the
 * activate and destroy calls a pool makes on it.
 */
using System.Collections.Generic;
using SYDENOR;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PoolTests : World
    {
        /// <summary>
        /// Keeps the state the pool sets in plain fields, so tests can read and change it directly.
        /// </summary>
        class Item : PoolInterface
        {
            public bool Active, Destroyed;
            public void SetActiveInPool(bool active) => Active = active;
            public bool IsActiveInPool() => Active;
            public void DestroyInPool() => Destroyed = true;
        }

        static SPool MakePool(string name, params (string entry, SPoolOption option)[] entries) => MakePool(name, null, entries);

        /// <summary>An entry given no option is a disabled one.</summary>
        static SPool MakePool(string name, SPoolOptionTemplate template, params (string entry, SPoolOption option)[] entries)
        {
            // All entries share one inactive prefab.
            var prefab = new GameObject("Item");
            prefab.SetActive(false);
            return Make<SPool>(name, p =>
            {
                p._optionTemplate = template;
                foreach (var (entry, option) in entries)
                {
                    var e = new Prefabs();
                    // Prefabs keeps these fields private, so they are written through
                    // EngineHost.Set.
                    EngineHost.Set(e, "_prefab", prefab);
                    EngineHost.Set(e, "_name", entry);
                    EngineHost.Set(e, "_enable", option != null);
                    // Entries without an option still get a default SPoolOption, so _option is
                    // never null.
                    e._option = option ?? new SPoolOption();
                    p._prefabOptions.Add(e);
                }
            });
        }

        [Fact]
        public void PrefabPoolMovesInstancesBetweenFreeAndObtained()
        {
            // A is preloaded with 1 instance and refills 2 at a time. The first obtain takes the
            // preloaded instance. The second finds nothing free, loads 2 and takes one, giving a
            // total of 3. Backing one leaves 2 free and 1 obtained.
            MakePool("P", ("A", new SPoolOption { _initLoadCount = 1, _perloadCount = 2 }), ("B", new SPoolOption()));
            var pool = SPools.GetPool("P");
            var a = pool.Obtain("A");
            Assert.True(a.gameObject.activeSelf);
            pool.Obtain("A");
            Assert.Equal(3, pool.Count("A"));
            // Back deactivates the instance and reparents it under the pool.
            pool.Back(a, "A");
            Assert.False(a.gameObject.activeSelf);
            Assert.Equal(pool.transform, a.parent);
            Assert.Contains("[A] enable = True, free = 2, obtain = 1, total = 3", SPools.DumpState());

            // Index 1 is entry B.
            pool.ObtainByIndex(1);
            Assert.Equal(1, pool["B"].ObtainCount);
            Random.InitState(3);
            pool.ObtainRandom();
            // A has 1 obtained and B has 1, so the seeded random obtain raises the sum to 3
            // whichever entry it picks.
            Assert.Equal(3, pool["A"].ObtainCount + pool["B"].ObtainCount);
        }

        [Fact]
        public void ObtainPlacesInstancesSkipsDisabledEntriesAndKeepsTheFirstPoolOfAName()
        {
            var pool = MakePool("P", ("Off", null), ("A", new SPoolOption()));
            // Index 0 is the disabled entry, so it yields null.
            Assert.Null(pool.ObtainByIndex(0));
            Random.InitState(1);
            // Random obtains skip the disabled entry, so all six come from A.
            for (int i = 0; i < 6; i++) Assert.NotNull(pool.ObtainRandom());
            Assert.Equal(6, pool["A"].ObtainCount);

            var holder = new GameObject("Holder").transform;
            holder.position = new Vector3(5, 0, 0);
            // The position is taken as local to the holder: (5, 0, 0) + (1, 2, 3) = (6, 2, 3).
            var placed = pool["A"].Obtain(holder, new Vector3(1, 2, 3));
            Assert.Same(holder, placed.parent);
            Assert.Equal(new Vector3(6, 2, 3), placed.position);

            // A second pool named P is made and destroyed. The registry must still return the
            // first.
            var twin = MakePool("P", ("A", new SPoolOption()));
            Object.Destroy(twin.gameObject);
            EngineHost.Step();
            Assert.Same(pool, SPools.GetPool("P"));
        }

        [Fact]
        public void PrefabPoolLimitReturnsNullOrTheOldestUnderFifo()
        {
            var limited = new SPoolOption { _perloadCount = 1, _limitInstances = true, _limitCount = 2 };
            var fifo = new SPoolOption { _perloadCount = 1, _limitInstances = true, _limitCount = 2, _limitFIFO = true };
            var pool = MakePool("P", ("L", limited), ("F", fifo));
            // With a limit of 2, the third obtain returns null.
            pool.Obtain("L"); pool.Obtain("L");
            Assert.Null(pool.Obtain("L"));
            var first = pool.Obtain("F");
            pool.Obtain("F");
            // Under FIFO, the third obtain hands back the oldest instance instead, and the total
            // stays at 2.
            Assert.Same(first, pool.Obtain("F"));
            Assert.Equal(2, pool.Count("F"));
        }

        [Fact]
        public void PrefabPoolRecyclesDeactivatedAndCullsOnItsIntervals()
        {
            var recycle = new SPoolOption { _autoRecycleFlag = true, _recycleInterval = 0.5f };
            var cull = new SPoolOption { _initLoadCount = 3, _cullFlag = true, _cullInterval = 1f, _cullKeepCount = 1, _perCullCount = 1 };
            var pool = MakePool("P", ("R", recycle), ("C", cull));
            var held = pool.Obtain("R");
            pool.Obtain("R");
            // The deactivated instance still counts as obtained at 0.4 s. It is reclaimed at the
            // 0.5 s recycle check, so by 0.6 s only one remains obtained.
            held.gameObject.SetActive(false);
            EngineHost.RunSeconds(0.4f);
            Assert.Equal(2, pool["R"].ObtainCount);
            EngineHost.RunSeconds(0.2f);
            Assert.Equal(1, pool["R"].ObtainCount);

            // C's cull timer has run past 1 s, so it drops 1 instance (3 → 2). The next second
            // drops another (→ 1). After that, _cullKeepCount holds C at 1.
            EngineHost.RunSeconds(0.5f);
            Assert.Equal(2, pool.Count("C"));
            EngineHost.RunSeconds(1f);
            Assert.Equal(1, pool.Count("C"));
            EngineHost.RunSeconds(1f);
            Assert.Equal(1, pool.Count("C"));
            // Counting the transforms under the pool shows that culled instances are destroyed,
            // not just dropped from the count.
            Assert.Equal(1, pool.GetComponentsInChildren<Transform>(true).Length - 3);
        }

        [Fact] // _recycleWhenObtain
        public void RecycleWhenObtainReturnsDeactivatedItemsFirst()
        {
            var pool = MakePool("P", ("A", new SPoolOption { _perloadCount = 1, _recycleWhenObtain = true }));
            var a = pool.Obtain("A");
            a.gameObject.SetActive(false);
            // With _recycleWhenObtain, a deactivated instance that is still obtained is handed out
            // again instead of loading a new one.
            Assert.Same(a, pool.Obtain("A"));
            Assert.Equal(1, pool.Count("A"));

            var objects = Make<SObjectPool>("Objects");
            objects.Register<Item>(new SPoolOption { _perloadCount = 1, _recycleWhenObtain = true });
            var item = objects.Obtain<Item>();
            item.Active = false;
            // The object pool does the same with an Item whose Active flag is false.
            Assert.Same(item, objects.Obtain<Item>());
        }

        [Fact]
        public void OptionTemplateGivesEntriesTheirOptions()
        {
            var template = ScriptableObject.CreateInstance<SPoolOptionTemplate>();
            template._initLoadCount = 3;
            template._limitInstances = true;
            template._limitCount = 3;
            // The entry's own option is default, yet it preloads 3 and stops at 3, so the
            // template's values are what apply.
            var pool = MakePool("P", template, ("A", new SPoolOption()));
            Assert.Equal(3, pool["A"].FreeCount);
            pool.Obtain("A"); pool.Obtain("A"); pool.Obtain("A");
            Assert.Null(pool.Obtain("A"));
        }

        [Fact]
        public void ObjectPoolRegistersObtainsAndBacks()
        {
            var pool = Make<SObjectPool>("Objects");
            // Making an SObjectPool registers it in SPools.ObjectPools under its object's name.
            Assert.Same(pool, SPools.ObjectPools["Objects"]);
            pool.Register<Item>(new SPoolOption { _initLoadCount = 1 });
            var item = pool.Obtain<Item>();
            Assert.True(item.Active);
            pool.Back(item);
            Assert.False(item.Active);
            Assert.Equal(1, pool.Count<Item>());
            Assert.Contains("[Item] enable = True, free = 1, obtain = 0, total = 1", SPools.DumpState(SPools.DumpStateType.Object));

            var standalone = SPoolUtils.CreatePool<Item>(2);
            // A standalone pool created with 2 reports 2 free after initPrefab.
            standalone.initPrefab(pool);
            Assert.Equal(2, standalone.FreeCount);
        }

        [Fact]
        public void ObjectPoolRecyclesInactiveAndCullsOnItsIntervals()
        {
            var pool = Make<SObjectPool>("Objects");
            pool.Register<Item>(new SPoolOption { _initLoadCount = 4, _autoRecycleFlag = true, _recycleInterval = 0.5f,
                _cullFlag = true, _cullInterval = 1f, _cullKeepCount = 2, _perCullCount = 1 });
            var held = pool.Obtain<Item>();
            // Marking the obtained item inactive lets the recycle at 0.5 s reclaim it.
            held.Active = false;
            EngineHost.RunSeconds(0.6f);
            Assert.Equal(0, pool[typeof(Item)].ObtainCount);
            EngineHost.RunSeconds(0.5f);
            // The first cull at 1 s takes the 4 items to 3. Later culls stop at _cullKeepCount 2.
            Assert.Equal(3, pool.Count<Item>());
            EngineHost.RunSeconds(2f);
            Assert.Equal(2, pool.Count<Item>());
        }

        [Fact]
        public void SimplePoolPreloadsAndCallsBack()
        {
            int made = 0;
            var events = new List<string>();
            // The factory numbers each list it makes. Preloading 2 calls it twice.
            var pool = SPoolUtils.CreateSimplePool(() => new List<int> { ++made }, 2, 1, l => events.Add("obtain" + l[0]), l => events.Add("back" + l[0]));
            Assert.Equal(2, made);
            var l2 = pool.Obtain();
            pool.Back(l2);
            // The list handed out is the second one made. The obtain and back callbacks each run
            // once, in that order.
            Assert.Equal(new[] { "obtain2", "back2" }, events);

            // Limits set on _option after creation still take effect. Two obtains reach the limit,
            // so the third returns null.
            pool._option._limitInstances = true;
            pool._option._limitCount = 2;
            pool.Obtain(); pool.Obtain();
            Assert.Null(pool.Obtain());
            pool._option._limitFIFO = true;
            // With FIFO on, the oldest obtained list, number 2, is handed back.
            Assert.Equal(2, pool.Obtain()[0]);
        }
    }
}
