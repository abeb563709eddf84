/*
 * Tests the frame-driven flow utilities: SActions chains, SProcessNode sequence and parallel
 * trees, STasks executors, pooled SMicroActions in passes, SEventManager listeners, and the
 * Scheduler and SceneScheduler hooks. Most tests register an update with Tick, advance frames or
 * seconds through EngineHost, then check a log list whose order shows what ran and when. Shared
 * singletons are reset at the start of the tests that use them, with ClearEvents and UnlockCreate,
 * so earlier tests leave nothing behind.
 */
using System.Collections.Generic;
using System.Linq;
using SFTest;
using SYDENOR;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class FlowTests : World
    {
        [Fact]
        public void ActionChainsAdvanceOneActionPerUpdate()
        {
            // SActionTestStartup advances its chain by one action per frame: after one step only
            // "test 1" is logged, two more steps finish with "test 3 over >>>> ", and "over 2"
            // never appears even five frames later.
            Make<SActionTestStartup>("Startup");
            EngineHost.Step();
            Assert.Contains("Log: [Print] test 1", Logs);
            Assert.DoesNotContain("Log: [Print] test 2", Logs);
            EngineHost.Run(2);
            var chain = Logs.Where(l => l.Contains("test ")).ToList();
            Assert.Equal(new[] { "Log: [Print] test 1", "Log: [Print] test 2", "Log: [Print] test 3 over >>>> " }, chain);
            EngineHost.Run(5);
            Assert.DoesNotContain("Log: [Print] over 2", Logs);
        }

        [Fact]
        public void ChainsWaitRepeatPauseCancelAndReset()
        {
            var log = new List<string>();
            // The chain waits 0.5 seconds, then 2 frames, then logs "done". After the seconds wait
            // nothing is logged yet because the frame wait still follows. With true as the first
            // argument, a second "done" appears after resume, so the chain starts over once
            // finished; the 2-second pause adds nothing.
            var chain = SActions.CreateActions(true,
                SActions.CreateActionWait(0.5f),
                SActions.CreateActionWaitFrame(2),
                SActions.CreateActionOnce(() => log.Add("done")));
            Tick(() => chain.Update());
            EngineHost.RunSeconds(0.5f);
            Assert.Empty(log);
            EngineHost.Run(5);
            Assert.Single(log);
            chain.Pause();
            EngineHost.RunSeconds(2f);
            Assert.Single(log);
            chain.Resume();
            EngineHost.RunSeconds(1f);
            Assert.Equal(2, log.Count);

            bool? cancelled = null;
            // The update never returns true, so the action stays pending. Cancel passes true to
            // its end callback and marks the chain completed, and Reset clears that flag.
            var waiting = SActions.CreateActions(SActions.CreateAction(null, () => false, c => cancelled = c));
            waiting.Update();
            waiting.Cancel();
            Assert.True(cancelled);
            Assert.True(waiting.isCompleted);
            waiting.Reset();
            Assert.False(waiting.isCompleted);

            // cancelled after its last action finished, before the next update
            var finished = SActions.CreateActions(SActions.CreateActionOnce(() => { }));
            finished.Update();
            finished.Cancel();
            Assert.True(finished.isCompleted);
        }

        [Fact]
        public void SequenceRunsInOrderAndParallelTogether()
        {
            var log = new List<string>();
            // The sequence runs first, then waits 0.5 seconds, then runs a parallel node with a
            // and b. Each child appends Time.frameCount to its letter, and Substring(1) strips the
            // letter, so equal suffixes show that a and b started in the same frame.
            var process = new SProcessNode();
            var seq = SProcessNode.CreateSequence();
            var first = SProcessNode.CreateAction();
            first._initNode = () => log.Add("first");
            seq.AddNode(first);
            seq.AddNode(SProcessNode.CreateWaitTime(0.5f));
            var par = SProcessNode.CreateParallel();
            seq.AddNode(par);
            foreach (var name in new[] { "a", "b" })
            {
                var n = SProcessNode.CreateAction();
                n._initNode = () => log.Add(name + Time.frameCount);
                par.AddNode(n);
            }
            process.GetRoot().AddNode(seq);
            Tick(process.updateProcessNode);
            EngineHost.RunSeconds(0.5f);
            Assert.Equal(new[] { "first" }, log);
            EngineHost.Run(5);
            Assert.Equal(3, log.Count);
            Assert.Equal(log[1].Substring(1), log[2].Substring(1));
            Assert.False(seq.IsNodeActive());
        }

        [Fact] // a finished composite added again runs again
        public void ReAddedSequenceRunsItsChildrenAgain()
        {
            int runs = 0;
            // Four direct updates finish the sequence. Removing it from the root and adding it
            // back, then updating the root, runs the action a second time, and the debug node logs
            // "OnReset >> step".
            var root = SProcessNode.CreateParallel();
            var seq = SProcessNode.CreateSequence();
            root.AddNode(seq);
            var action = SProcessNode.CreateAction();
            action._initNode = () => runs++;
            seq.AddNode(action);
            seq.AddNode(SProcessNode.CreateDebug("step"));
            for (int i = 0; i < 4; i++) seq.NodeUpdate();
            Assert.False(seq.IsNodeActive());
            root.RemoveNode(seq);
            root.AddNode(seq);
            for (int i = 0; i < 4; i++) root.NodeUpdate();
            Assert.Equal(2, runs);
            Assert.Contains(Logs, l => l.Contains("OnReset >> step"));
        }

        [Fact]
        public void TaskExecutorRunsSequenceOrParallel()
        {
            var log = new List<string>();
            // The default executor runs its tasks one after another, while false makes them run
            // together. In the first step the parallel one logs both "enter" and "p2".
            var seq = STasks.CreateTaskExecutor();
            seq.AddAction(STasks.CreateCallback(() => log.Add("s1")));
            seq.AddAction(STasks.CreateDelayCallbackTask(() => { log.Add("s2"); return true; }, 0.3f));
            var par = STasks.CreateTaskExecutor(false);
            int ticks = 0;
            // An interval of 0.1 and a count of 3 give exactly 3 update ticks within 0.5 seconds,
            // even though the update returns false. The exit callback then receives false, meaning
            // the task was not interrupted.
            par.AddAction(STasks.CreateTask(() => log.Add("enter"), () => { ticks++; return false; }, interrupted => log.Add("exit" + interrupted), 0.1f, 3));
            par.AddAction(STasks.CreateCallback(() => log.Add("p2")));
            Tick(() => { seq.UpdateTasks(); par.UpdateTasks(); });
            EngineHost.Step();
            Assert.Equal(new[] { "s1", "enter", "p2" }, log);
            EngineHost.RunSeconds(0.5f);
            Assert.Contains("s2", log);
            Assert.Equal(3, ticks);
            Assert.Contains("exitFalse", log);
            Assert.True(seq.IsEmpty() && par.IsEmpty());
        }

        [Fact]
        public void TasksAreInterruptedOnRemoveAndClear()
        {
            var exits = new List<bool>();
            var executor = STasks.CreateTaskExecutor(false);
            // Neither task ever finishes. Removing one and clearing the rest both call the exit
            // callback with true, meaning interrupted.
            var a = STasks.CreateTask(null, () => false, exits.Add);
            var b = STasks.CreateTask(null, () => false, exits.Add);
            executor.AddAction(a);
            executor.AddAction(b);
            executor.UpdateTasks();
            executor.RemoveAction(a);
            Assert.False(a.isExecuting);
            executor.ClearActions();
            Assert.Equal(new[] { true, true }, exits);
            Assert.Equal(0, executor.GetActioinCount());

            // a task that removes another while the parallel update runs
            var ran = new List<string>();
            STasks.TaskWarp removed = null;
            // The lambda captures the variable removed, so it sees the task assigned on the next
            // line. During the one parallel update the first task removes it before its turn, so
            // its update never runs; the third task finishes, leaving the executor empty.
            executor.AddAction(STasks.CreateTask(null, () => { executor.RemoveAction(removed); return true; }, null));
            removed = STasks.CreateTask(null, () => { ran.Add("removed"); return false; }, null);
            executor.AddAction(removed);
            executor.AddAction(STasks.CreateTask(null, () => true, null));
            executor.UpdateTasks();
            Assert.Empty(ran);
            Assert.True(executor.IsEmpty());
        }

        /// <summary>
        /// Calls Next after `frames` updates; Init logs its hash code so each instance can be told
        /// apart, and End logs "end".
        /// </summary>
        public class Step : SMicroAction
        {
            public static List<string> Log = new List<string>();
            public int frames = 2;
            int _left;
            public override void Init() { _left = frames; Log.Add("init " + GetHashCode()); }
            public override void Action() { if (--_left <= 0) Next(); }
            public override void End() => Log.Add("end");
        }

        public class Other : SMicroAction { }

        [Fact]
        public void MicroActionsRunInPushOrderAndGoBackToThePool()
        {
            Step.Log.Clear();
            // The pool becomes the Instance. CreatePass(2) makes passes 0 and 1, PushAction
            // without a pass number uses pass 0, and GetSActions lists the queued actions per
            // pass.
            var pool = Make<SMicroActionPool>("Micro", p => p._option = new SPoolOption());
            Assert.Same(pool, SMicroActionPool.Instance);
            var actions = new SMicroActions(pool);
            actions.CreatePass(2);
            var a = pool.ObtainAction<Step>();
            var b = pool.ObtainAction<Step>();
            actions.PushAction(a);
            actions.PushAction(b);
            actions.PushAction(pool.ObtainAction<Other>(), 1);
            Assert.Equal("[0] Step, Step, \n[1] Other, \n", actions.GetSActions());
            Tick(actions.UpdateActions);
            // In two frames a runs its two updates, ends and returns to the pool, and b starts, so
            // only the head of a pass runs at a time. That leaves one free Step in the pool and b
            // as the found Step.
            EngineHost.Run(2);
            Assert.Equal(new[] { "init " + a.GetHashCode(), "end", "init " + b.GetHashCode() }, Step.Log);
            Assert.Same(b, actions.FindAction<Step>());
            Assert.Equal(1, pool[typeof(Step)].FreeCount);
            Assert.NotNull(actions.FindAction<Other>(1));
        }

        [Fact] // removed actions go back to the pool
        public void MicroActionsRemoveAndClear()
        {
            Step.Log.Clear();
            var pool = Make<SMicroActionPool>("Micro", p => p._option = new SPoolOption());
            var actions = new SMicroActions(pool);
            actions.CreatePass(1);
            // With 9 frames the first Step is still running after one update. RemoveAction<Step>
            // removes both Steps and returns them, leaving no Step obtained; ClearActions then
            // empties pass 0.
            var step = pool.ObtainAction<Step>();
            step.frames = 9;
            actions.PushAction(step);
            actions.PushAction(pool.ObtainAction<Other>());
            actions.PushAction(pool.ObtainAction<Step>());
            actions.UpdateActions();
            actions.RemoveAction<Step>();
            Assert.Null(actions.FindAction<Step>());
            Assert.Equal(0, pool[typeof(Step)].ObtainCount);
            actions.ClearActions();
            Assert.Null(actions.FindAction<Other>());
            Assert.Equal("[0] \n", actions.GetSActions());
            // the queued step that never started does not end
            Assert.Equal(new[] { "init " + step.GetHashCode(), "end" }, Step.Log);
        }

        [Fact]
        public void EventManagerCallsPlainAndKeyedListeners()
        {
            // A plain listener and a keyed listener fire in the order they were added, and
            // DumpStatus counts both. They are removed by key and by delegate respectively.
            var events = SEventManager.Instance;
            events.ClearEvents();
            var got = new List<string>();
            System.Action<object[]> plain = args => got.Add("plain" + args[0]);
            events.AddEventListener("hit", plain);
            events.AddEventListener("hit", args => got.Add("keyed" + args[0]), "k");
            events.TriggerEvent("hit", 1);
            Assert.Equal(new[] { "plain1", "keyed1" }, got);
            Assert.Equal("[hit] listeners = 2\n", events.DumpStatus());
            events.RemoveEventListener("hit", "k");
            events.RemoveEventListener("hit", plain);
            events.TriggerEvent("hit", 2);
            Assert.Equal(2, got.Count);
            events.AddEventListener("a", plain);
            // RemoveAllEventListener drops every listener on "a", whatever it was registered with.
            events.RemoveAllEventListener("a");
            Assert.False(events.HasEventListener("a", plain));
            events.ClearEvents();
            Assert.Equal("", events.DumpStatus());
        }

        [Fact]
        public void ListenersChangedDuringATriggerTakeEffectAfterIt()
        {
            // Adds and removes made inside a trigger take effect only after it ends. The victim
            // still runs once, and lateOne does not run. On the next trigger lateOne runs twice,
            // once as a plain listener and once under the key "late", and the victim is gone.
            var events = SEventManager.Instance;
            events.ClearEvents();
            int late = 0, removed = 0;
            System.Action<object[]> lateOne = _ => late++;
            System.Action<object[]> victim = _ => removed++;
            events.AddEventListener("e", victim);
            events.AddEventListener("e", _ =>
            {
                events.AddEventListener("e", lateOne);
                events.AddEventListener("e", lateOne, "late");
                events.RemoveEventListener("e", victim);
            });
            events.TriggerEvent("e");
            Assert.Equal(0, late);
            Assert.Equal(1, removed);
            Assert.True(events.HasEventListener("e", "late"));
            events.TriggerEvent("e");
            Assert.Equal(1, removed);
            Assert.Equal(2, late);

            // a listener that throws does not leave the event locked
            events.AddEventListener("boom", _ => throw new System.InvalidOperationException());
            // The exception reaches the caller, and a later add on the same event still succeeds.
            Assert.Throws<System.InvalidOperationException>(() => events.TriggerEvent("boom"));
            events.AddEventListener("boom", lateOne);
            Assert.True(events.HasEventListener("boom", lateOne));
        }

        [Fact]
        public void ChangesQueuedDuringATriggerStayWithTheirOwnEvent()
        {
            var events = SEventManager.Instance;
            events.ClearEvents();
            System.Action<object[]> added = _ => { };
            events.AddEventListener("inner", _ => { });
            // The outer listener queues an add for "outer" and then triggers "inner". The queued
            // change lands on "outer" and not on the event that was running most recently.
            events.AddEventListener("outer", _ =>
            {
                events.AddEventListener("outer", added);
                events.TriggerEvent("inner");
            });
            events.TriggerEvent("outer");
            Assert.True(events.HasEventListener("outer", added));
            Assert.False(events.HasEventListener("inner", added));
        }

        [Fact]
        public void SchedulersStepTasksAndRunHooks()
        {
            // UnlockCreate lets the Scheduler instance be created. One step per frame fits the
            // log: frame 1 logs "one", frame 2's check sees 1, frame 3's sees 2 and passes, and
            // frame 4 logs "three".
            Scheduler.UnlockCreate(typeof(Scheduler));
            var log = new List<string>();
            int calls = 0;
            Scheduler.Instance.AddSequenceTask("t", () => { log.Add("one"); return true; }, () => ++calls >= 2, () => { log.Add("three"); return true; });
            EngineHost.Run(2);
            Assert.Equal(new[] { "one" }, log);
            EngineHost.Run(2);
            Assert.Equal(new[] { "one", "three" }, log);

            // Built inactive so every hook is registered before activation runs the awake action.
            // Skipping the Scheduler's first two entries leaves awake, then fixed, update and late
            // for each of the two frames, then destroy; the destroyed object still gets the second
            // frame's updates.
            var go = new GameObject("Scenes");
            go.SetActive(false);
            var scheduler = go.AddComponent<SceneScheduler>();
            scheduler.AddAwakeAction(() => log.Add("awake"));
            scheduler.AddUpdateAction(() => log.Add("update"));
            scheduler.AddFixUpdateAction(() => log.Add("fixed"));
            scheduler.AddLateUpdateAction(() => log.Add("late"));
            scheduler.AddDestroyAction(() => log.Add("destroy"));
            go.SetActive(true);
            Assert.Same(scheduler, SceneScheduler.Instance);
            EngineHost.Step();
            Object.Destroy(go);
            EngineHost.Step();
            Assert.Equal(new[] { "awake", "fixed", "update", "late", "fixed", "update", "late", "destroy" }, log.Skip(2));
        }

        [Fact]
        public void RemoveTaskEndsEveryScheduleWithItsKey()
        {
            Scheduler.UnlockCreate(typeof(Scheduler));
            var log = new List<string>();
            var scheduler = Scheduler.Instance;
            // Two schedules share the key "a", and schedule c removes itself during its first
            // step.
            scheduler.AddSequenceTask("a", () => { log.Add("a1"); return true; }, () => { log.Add("a2"); return true; });
            scheduler.AddSequenceTask("a", () => { log.Add("b1"); return true; }, () => { log.Add("b2"); return true; });
            scheduler.AddSequenceTask("c", () => { log.Add("c1"); scheduler.RemoveTask("c"); return true; }, () => { log.Add("c2"); return true; });
            EngineHost.Step();
            scheduler.RemoveTask("a");
            EngineHost.Run(3);
            // The first step runs the most recently added schedule first: c1, b1, a1. Removing "a"
            // ends both schedules with that key, so a2 and b2 never run, and c2 never runs because
            // c removed itself.
            Assert.Equal(new[] { "c1", "b1", "a1" }, log);
        }
    }
}
