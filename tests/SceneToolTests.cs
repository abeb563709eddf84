/*
 * Tests check the scene helpers in turn. SVolume and SVolumeManager switch volumes by priority as
 * a box tagged "player" moves through trigger cells. STrigger relays tag-filtered contacts to a
 * receiver's OnTrigger. SCatcher gathers transforms by type and condition and runs batch processes
 * on them. SAutoReference finds nearby objects, SBindTransform follows a target, and
 * SChildInvControl goes through its lifecycle. Objects are moved and then frames are stepped, so
 * that physics trigger events fire before the asserts.
 */
using System.Collections.Generic;
using System.Linq;
using SYDENOR;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class SceneToolTests : World
    {
        /// <summary>
        /// Records the name of each volume event it receives, in order.
        /// </summary>
        public class VolumeListener : MonoBehaviour, SVolumeReceiver
        {
            public List<string> heard = new List<string>();
            public void OnVolumeEvent(SVolumeEvents ev, SVolume volume) => heard.Add(ev.ToString());
        }

        /// <summary>
        /// Each cell is a 2 × 2 × 2 trigger box with an SVolumeCell and a MeshRenderer. The cells
        /// are parented under the volume while it is inactive, and the volume is activated
        /// afterwards.
        /// </summary>
        static SVolume Volume(string name, int priority, params Vector3[] cellsAt)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var volume = go.AddComponent<SVolume>();
            volume._priority = priority;
            go.AddComponent<VolumeListener>();
            foreach (var cellAt in cellsAt)
            {
                var cell = Box(name + "Cell", cellAt, new Vector3(2, 2, 2), trigger: true);
                cell.AddComponent<SVolumeCell>();
                cell.AddComponent<MeshRenderer>();
                cell.transform.SetParent(go.transform);
            }
            go.SetActive(true);
            return volume;
        }

        [Fact]
        public void HighestPriorityVolumeIsActiveAndEachHearsInactiveOnce()
        {
            var manager = Make<SVolumeManager>("Volumes");
            var low = Volume("Low", 1, new Vector3(0, 0, 0));
            var high = Volume("High", 5, new Vector3(1.5f, 0, 0));
            var player = Box("Player", new Vector3(-5, 0, 0), new Vector3(0.2f, 0.2f, 0.2f));
            player.tag = "player";
            // The player first settles far away, so the later moves register as entries.
            EngineHost.Step();
            // At x -0.5 the player is inside Low's cell (-1 to 1) but not High's (0.5 to 2.5).
            player.transform.position = new Vector3(-0.5f, 0, 0);
            EngineHost.Run(2);
            Assert.Same(low, manager.GetCurrVolume());
            // At 0.8 the player is in both cells, and priority 5 beats 1. Low hears Active, then
            // Inactive.
            player.transform.position = new Vector3(0.8f, 0, 0);
            EngineHost.Run(2);
            Assert.Same(high, manager.GetCurrVolume());
            Assert.Equal(new[] { "Active", "Inactive" }, low.GetComponent<VolumeListener>().heard);
            // At x 9 the player is outside both. There is no current volume, High becomes the
            // previous one, and each volume has heard Inactive only once.
            player.transform.position = new Vector3(9, 0, 0);
            EngineHost.Run(3);
            Assert.Null(manager.GetCurrVolume());
            Assert.Same(high, manager.GetPrevVolume());
            Assert.Equal(new[] { "Active", "Inactive" }, high.GetComponent<VolumeListener>().heard);
            Assert.Equal(new[] { "Active", "Inactive" }, low.GetComponent<VolumeListener>().heard);
        }

        [Fact]
        public void VolumeStaysWhileThePlayerIsInAnyOfItsCells()
        {
            var manager = Make<SVolumeManager>("Volumes");
            // The two cells span -1 to 1 and 0.5 to 2.5. Moving from 0.8, inside both, to 2,
            // inside only the second, keeps the volume current.
            var two = Volume("Two", 1, Vector3.zero, new Vector3(1.5f, 0, 0));
            var player = Box("Player", new Vector3(-5, 0, 0), new Vector3(0.2f, 0.2f, 0.2f));
            player.tag = "player";
            EngineHost.Step();
            player.transform.position = new Vector3(0.8f, 0, 0);
            EngineHost.Run(2);
            player.transform.position = new Vector3(2, 0, 0);
            EngineHost.Run(2);
            Assert.Same(two, manager.GetCurrVolume());
            player.transform.position = new Vector3(9, 0, 0);
            EngineHost.Run(2);
            Assert.Null(manager.GetCurrVolume());
        }

        [Fact]
        public void SetVisibleShowsAndHidesTheCellRenderers()
        {
            var volume = Volume("V", 1, Vector3.zero);
            volume.SetVisible(false);
            Assert.False(volume.GetComponentInChildren<MeshRenderer>().enabled);
            volume.SetVisible(true);
            Assert.True(volume.GetComponentInChildren<MeshRenderer>().enabled);
        }

        /// <summary>
        /// OnTrigger is private, so it is reached by name rather than by a direct call.
        /// </summary>
        public class Sink : MonoBehaviour
        {
            public List<string> got = new List<string>();
            void OnTrigger(Transform t) => got.Add(t.name);
        }

        /// <summary>
        /// Builds a trigger box that passes only contacts tagged "player" to the sink.
        /// </summary>
        static STrigger Trigger(STrigger.TriggerType type, int count, Sink sink) => Make<STrigger>("Trigger", t =>
        {
            t.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            t._triggerType = type;
            t._triggerCount = count;
            t._reciver = sink.transform;
            t._filterConds = new[] { new SCatcher.CatchCond { _type = SCatcher.CatchCondType.ByTag, _argString = "player" } };
        });

        [Fact]
        public void TriggerRelaysMatchingContactsUpToItsCount()
        {
            var sink = Make<Sink>("Sink");
            var trigger = Trigger(STrigger.TriggerType.Enter, 1, sink);
            var player = Box("Player", new Vector3(5, 0, 0), Vector3.one);
            player.tag = "player";
            // The crate overlaps the trigger but is untagged, so it is never relayed.
            var crate = Box("Crate", new Vector3(0.5f, 0, 0), Vector3.one);
            EngineHost.Step();
            // The player enters twice, but a count of 1 relays only the first entry. ResetTrigger
            // allows one more.
            for (int i = 0; i < 2; i++)
            {
                player.transform.position = Vector3.zero;
                EngineHost.Step();
                player.transform.position = new Vector3(5, 0, 0);
                EngineHost.Step();
            }
            Assert.Equal(new[] { "Player" }, sink.got);
            trigger.ResetTrigger();
            player.transform.position = Vector3.zero;
            EngineHost.Step();
            Assert.Equal(2, sink.got.Count);
        }

        [Fact]
        public void TriggerStayAndExitModes()
        {
            var sink = Make<Sink>("Sink");
            Trigger(STrigger.TriggerType.Stay, 0, sink);
            var exitSink = Make<Sink>("ExitSink");
            Trigger(STrigger.TriggerType.Exit, 0, exitSink);
            var player = Box("Player", Vector3.zero, Vector3.one);
            player.tag = "player";
            // Over four frames of overlap the Stay trigger relays three times, while the Exit
            // trigger relays nothing until the player leaves.
            EngineHost.Run(4);
            Assert.Equal(3, sink.got.Count);
            Assert.Empty(exitSink.got);
            player.transform.position = new Vector3(5, 0, 0);
            EngineHost.Step();
            Assert.Equal(new[] { "Player" }, exitSink.got);
        }

        /// <summary>
        /// The hierarchy is: enemy_a, a child with a BoxCollider; enemy_b, its child, also with
        /// one; and prop, a child with no collider.
        /// </summary>
        static SCatcher Catcher(SCatcher.CatchType type, bool recursion, params SCatcher.CatchCond[] conds) => Make<SCatcher>("Catcher", c =>
        {
            c._catchType = type;
            c._recursion = recursion;
            c._conds = conds;
            var child = new GameObject("enemy_a");
            child.transform.SetParent(c.transform);
            child.AddComponent<BoxCollider>();
            var grand = new GameObject("enemy_b");
            grand.transform.SetParent(child.transform);
            grand.AddComponent<BoxCollider>();
            new GameObject("prop").transform.SetParent(c.transform);
        });

        static SCatcher.CatchCond Cond(SCatcher.CatchCondType type, string arg) => new SCatcher.CatchCond { _type = type, _argString = arg };

        [Fact]
        public void CatcherCatchesChildrenAndBatchProcessesTheResults()
        {
            // Without recursion or conditions, the results are the catcher itself and its direct
            // children. The grandchild enemy_b is not included.
            var direct = Catcher(SCatcher.CatchType.Children, false);
            direct.Catch();
            Assert.Equal(new[] { "Catcher", "enemy_a", "prop" }, direct._results.Select(t => t.name));

            // Recursion reaches enemy_b, and the name condition drops the catcher and prop.
            var deep = Catcher(SCatcher.CatchType.Children, true, Cond(SCatcher.CatchCondType.NameStartWith, "enemy"));
            var place = ScriptableObject.CreateInstance<SCatcherBatchProcess_PlaceGO>();
            place._offset_1 = 2;
            place._centerPos = 0.5f;
            var turn = ScriptableObject.CreateInstance<SCatcherBatchProcess_Rotation>();
            turn._eulerStart = turn._eulerEnd = new Vector3(0, 90, 0);
            var disable = ScriptableObject.CreateInstance<SCatcherBatchProcess_SetEnable>();
            deep._batchProcess = new[]
            {
                new SCatcher.BatchProcessingCell { _batchProcess = place },
                new SCatcher.BatchProcessingCell { _batchProcess = turn },
                new SCatcher.BatchProcessingCell { _batchProcess = disable, _argStrings = "UnityEngine.BoxCollider", _argBool = false },
            };
            deep.Catch();
            Assert.Equal(new[] { "enemy_a", "enemy_b" }, deep._results.Select(t => t.name));
            // Each BatchProcess call runs one cell by index over all results.
            deep.BatchProcess(0);
            Assert.Equal(new Vector3(0, 0, 2), deep._results[1].position);
            deep.BatchProcess(1);
            Assert.Equal(90f, deep._results[0].eulerAngles.y, 1);
            deep.BatchProcess(2);
            Assert.All(deep._results, t => Assert.False(t.GetComponent<BoxCollider>().enabled));
        }

        [Fact]
        public void CatchConditionsAndRoots()
        {
            var ui = new GameObject("Label");
            ui.AddComponent<Text>();
            ui.tag = "player";
            ui.AddComponent<SPath>();
            // From the scene roots without recursion, only enemy_a carries a BoxCollider.
            var byType = Catcher(SCatcher.CatchType.SceneRoot, false, Cond(SCatcher.CatchCondType.ByUnityComponent, "UnityEngine.BoxCollider"));
            byType.Catch();
            Assert.Equal(new[] { "enemy_a" }, byType._results.Select(t => t.name));
            // Each condition alone isolates Label: by its Text, its SPath, its tag, its exact
            // name, and the substring "abe".
            foreach (var (type, arg) in new[] { (SCatcher.CatchCondType.ByUIComponent, "UnityEngine.UI.Text"), (SCatcher.CatchCondType.ByCustomComponent, "SYDENOR.SPath"),
                (SCatcher.CatchCondType.ByTag, "player"), (SCatcher.CatchCondType.ByName, "Label"), (SCatcher.CatchCondType.NameContains, "abe") })
            {
                byType._conds = new[] { Cond(type, arg) };
                byType.Catch();
                Assert.Equal(new[] { "Label" }, byType._results.Select(t => t.name));
            }
            var roots = Catcher(SCatcher.CatchType.SpecifiedTransform, true, Cond(SCatcher.CatchCondType.NameContains, "_b"));
            roots._targetRoots = new[] { byType.transform };
            // enemy_b lies two levels below the given root. A recursion count of 1 misses it, and
            // 2 finds it.
            roots._recursion_count = 1;
            roots.Catch();
            Assert.Empty(roots._results);
            roots._recursion_count = 2;
            roots.Catch();
            Assert.Equal(new[] { "enemy_b" }, roots._results.Select(t => t.name));
        }

        [Fact]
        public void AutoReferenceFindsANearbyObjectByNameStartOrTag()
        {
            var byName = Make<SAutoReference>("Ref", r => { r._argString = "Chest"; r._catchRadius = 2; }, Vector3.zero);
            // Nothing named Chest exists yet, so the lookup returns null.
            Assert.Null(byName.GetGameObject());
            var chest = Box("Chest", new Vector3(1, 0, 0), Vector3.one);
            EngineHost.Step();
            // The chest is moved away without a step and is still returned, so the earlier find is
            // kept.
            chest.transform.position = new Vector3(50, 0, 0);
            Assert.Same(chest, byName.GetGameObject());
            chest.transform.position = new Vector3(1, 0, 0);
            var byStart = Make<SAutoReference>("Ref2", r => { r._argString = "Che"; r._searchType = SAutoReference.SearchType.NameStart; r._catchRadius = 2; });
            Assert.Same(chest, byStart.GetGameObject());
            chest.tag = "player";
            // The chest's surface lies 0.5 from the origin, beyond the 0.2 radius, so the tag
            // search finds nothing.
            var byTag = Make<SAutoReference>("Ref3", r => { r._argString = "player"; r._searchType = SAutoReference.SearchType.ByTag; r._catchRadius = 0.2f; });
            Assert.Null(byTag.GetGameObject());
        }

        [Fact]
        public void BindTransformFollowsItsTarget()
        {
            var target = new GameObject("Hero");
            var follow = Make<SBindTransform>("Cam", b => { b._findByName = "Hero"; b._offset = new Vector3(0, 2, -5); });
            var xOnly = Make<SBindTransform>("Bar", b => { b._target = target.transform; b._onlyX = true; }, new Vector3(0, 7, 7));
            target.transform.position = new Vector3(3, 1, 0);
            EngineHost.Step();
            // The follower is at (3, 1, 0) + (0, 2, -5) = (3, 3, -5). The x-only binder copies x
            // and keeps its y and z of 7.
            Assert.Equal(new Vector3(3, 3, -5), follow.transform.position);
            Assert.Equal(new Vector3(3, 7, 7), xOnly.transform.position);
        }

        public class Child : SChildInvControl
        {
            /// <summary>
            /// Counts each lifecycle hook call.
            /// </summary>
            public int starts, updates, stops;
            public override void OnControlStart() => starts++;
            public override void OnControlUpdate() => updates++;
            public override void OnControlStop() => stops++;
        }

        [Fact]
        public void ChildControlUpdatesUnderItsParentAndDestroysItselfWhenRemoved()
        {
            var parent = new GameObject("Parent").transform;
            var child = new GameObject("c").AddComponent<Child>();
            // AddToParent renames the child to "Wing" and reparents it. Three frames give three
            // updates.
            child.AddToParent(parent, "Wing");
            EngineHost.Run(3);
            Assert.Equal("Wing", child.name);
            Assert.Same(parent, child.transform.parent);
            Assert.Equal(3, child.updates);
            // A second RemoveFromParent still yields a single stop, and after a frame the
            // component reads as destroyed.
            child.RemoveFromParent();
            child.RemoveFromParent();
            EngineHost.Step();
            Assert.Equal(1, child.stops);
            Assert.True(child == null);
        }
    }
}
