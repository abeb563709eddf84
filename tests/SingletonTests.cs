/*
 * Exercises the SYDENOR singleton base classes through small nested subclasses. Each test starts
 * from the reset state set up by the World base and reads back its captured log lines. The first
 * test checks three things: a second scene component of a singleton type is removed with an error,
 * an auto singleton builds its own named object on first access, and a game-data manager resolves
 * entries by asset name. The second test checks locking: a global singleton stays null after its
 * object is destroyed, and an auto singleton yields null while its type is locked.
 */
using System.Collections.Generic;
using SYDENOR;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SingletonTests : World
    {
        public class Boss : SSingleton<Boss> { }
        public class AutoThing : SSingletonAuto<AutoThing> { }
        public class GlobalThing : SGlobalSingleton<GlobalThing> { }
        public class Items : SGameDataManager<Items>
        {
            /// <summary>
            /// Wraps createGeneralData so the test can build a lookup from an SDataList outside the
            /// manager.
            /// </summary>
            public _GeneralData<SGameData> Load(SDataList list) => createGeneralData<SGameData>(list);
        }

        [Fact]
        public void OneInstancePerTypeAndGameDataByAssetName()
        {
            var first = Make<Boss>("Boss");
            var second = new GameObject("Boss2").AddComponent<Boss>();
            EngineHost.Step();
            Assert.Same(first, Boss.Instance);
            // Unity's overloaded == reports a destroyed component as null, so this catches the
            // duplicate being removed, which Assert.Null on the reference would not.
            Assert.True(second == null);
            Assert.Contains(Logs, l => l.StartsWith("Error: duplicate singleton"));

            var auto = AutoThing.Instance;
            Assert.NotNull(auto);
            Assert.Same(auto, AutoThing.Instance);
            Assert.Equal("(singleton) " + typeof(AutoThing), auto.name);
            // destroying a second component leaves the first the instance
            Object.Destroy(new GameObject("Extra").AddComponent<AutoThing>());
            EngineHost.Step();
            Assert.Same(auto, AutoThing.Instance);

            var list = ScriptableObject.CreateInstance<SDataList>();
            foreach (var name in new[] { "sword", "shield" })
            {
                var data = ScriptableObject.CreateInstance<SGameData>();
                data.name = name;
                list._dataList.Add(data);
            }
            var items = Items.Instance.Load(list);
            Assert.Same(Items.Instance, Items.Instance);
            Assert.Equal("shield", items["shield"].GetId());
            Assert.Same(list, items.data_src);
            Assert.Null(items["axe"]);
            Assert.Contains("Error: gamedata not found > axe", Logs);

            // collecting an extra instance leaves the singleton in place
            var kept = Items.Instance;
            MakeExtraItems();
            // Collecting and then waiting for finalizers gives any finalizer of the discarded
            // Items a chance to run before Instance is compared with the kept one.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            Assert.Same(kept, Items.Instance);
        }

        /// <summary>
        /// NoInlining keeps the extra Items out of the test method's own frame, so no local there
        /// can keep it alive while the collector runs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void MakeExtraItems() => new Items();

        [Fact]
        public void GlobalSingletonLocksAfterDestroyAndAutoSingletonMayBeLocked()
        {
            GlobalThing.UnlockCreate(typeof(GlobalThing));
            var global = GlobalThing.Instance;
            Assert.Empty(SceneManagerRoots());
            Object.Destroy(global.gameObject);
            EngineHost.Step();
            Assert.True(GlobalThing.IsDestroy());
            Assert.True(GlobalThing.Instance == null);

            AutoThing.LockCreate(typeof(AutoThing));
            Assert.Null(AutoThing.Instance);
            AutoThing.UnlockCreate(typeof(AutoThing));
            Assert.NotNull(AutoThing.Instance);
        }

        static GameObject[] SceneManagerRoots() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
    }
}
