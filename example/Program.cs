// The scene's part: builds the objects the project's own demo scripts expect, with their
// serialized fields set as scene loading would, then runs a few simulated seconds of frames.
using System.Collections.Generic;
using SFTest;
using SYDENOR;
using UnityEngine;

EngineHost.Reset();

var prefab = new GameObject("PoolItem");
prefab.SetActive(false);

var poolObject = new GameObject("Test1");
poolObject.SetActive(false);
var pool = poolObject.AddComponent<SPool>();
var entries = new List<Prefabs>();
foreach (var name in new[] { "TestPrefab", "Test2Prefab", "TestAutoRecycle", "TestFIFO" })
{
    var entry = new Prefabs();
    EngineHost.Set(entry, "_prefab", prefab);
    EngineHost.Set(entry, "_name", name);
    entries.Add(entry);
}
entries[2]._option._autoRecycleFlag = true;
entries[2]._option._recycleInterval = 0.5f;
entries[3]._option._limitInstances = true;
entries[3]._option._limitCount = 4;
entries[3]._option._limitFIFO = true;
pool._prefabOptions = entries;
poolObject.SetActive(true);

new GameObject("Objects").AddComponent<SObjectPool>();
new GameObject("ActionTest").AddComponent<SActionTestStartup>();
new GameObject("TestPool").AddComponent<TestPool>();
new GameObject("TestObjectPool").AddComponent<TestObjectPool>();

EngineHost.RunSeconds(6f, 0.1f);
