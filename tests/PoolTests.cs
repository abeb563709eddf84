using System.Collections.Generic;
using SYDENOR;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PoolTests : World
    {
        static SPool MakePool(string name, params (string entry, SPoolOption option)[] entries)
        {
            var prefab = new GameObject("Item");
            prefab.SetActive(false);
            return Make<SPool>(name, p =>
            {
                foreach (var (entry, option) in entries)
                {
                    var e = new Prefabs();
                    EngineHost.Set(e, "_prefab", prefab);
                    EngineHost.Set(e, "_name", entry);
                    e._option = option;
                    p._prefabOptions.Add(e);
                }
            });
        }

        [Fact] // J01
        public void PrefabPoolMovesInstancesBetweenFreeAndObtained()
        {
            MakePool("P", ("A", new SPoolOption { _initLoadCount = 1, _perloadCount = 2 }));
            var pool = SPools.GetPool("P");
            var a = pool.Obtain("A");
            Assert.True(a.gameObject.activeSelf);
            var b = pool.Obtain("A");
            Assert.Equal(3, pool.Count("A"));
            pool.Back(a, "A");
            Assert.False(a.gameObject.activeSelf);
            Assert.Contains("free = 2, obtain = 1, total = 3", SPools.DumpState());
        }
    }
}
