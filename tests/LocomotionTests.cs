/*
 * Tests drive Locomotion and Locomotion2D components through simulated frames and check positions,
 * flags and callbacks after set stretches of time. Each test builds its walkers or bodies with the
 * Walker and Body helpers and starts actions with RunLocomotionAction. It then advances time with
 * EngineHost.RunSeconds, Run or Step before asserting. Expected positions are speed times elapsed
 * seconds. Because time-driven actions stop on a frame boundary, comparisons go through precision
 * arguments, Near or Round. Box, Make and Tick come from the World base class.
 */
using System.Collections.Generic;
using SF2D;
using SYDENOR;
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using Acts = SYDENOR.LocomotionActions;
using Ext = SYDENOR.LocomotionActions2DExt;

namespace Tests
{
    public class LocomotionTests : World
    {
        /// <summary>
        /// Builds a walker at the given position, with an optional CharacterController and
        /// NavMeshAgent. These are added before Locomotion and before its SetupLocomotion call on
        /// the object's own transform.
        /// </summary>
        static Locomotion Walker(Vector3 at, bool controller = true, bool agent = false)
        {
            var go = new GameObject("Walker");
            go.transform.position = at;
            if (controller) go.AddComponent<CharacterController>();
            if (agent) go.AddComponent<NavMeshAgent>();
            var loco = go.AddComponent<Locomotion>();
            loco.SetupLocomotion(go.transform);
            return loco;
        }

        [Fact] // arrival is reported once
        public void MoveToWalksItsDistanceAndReportsArrival()
        {
            var loco = Walker(new Vector3(0, 1, 0));
            var arrived = new List<bool>();
            // The target is 3 units away at 3 units per second, so the move takes 1 s. After 0.5
            // s, x is 1.5 (3 × 0.5). After a further 0.6 s the move is done, and the callback has
            // fired.
            loco.RunLocomotionAction<Acts.ActionMoveTo>().SetTargetAndVelo(new Vector3(3, 1, 0), 3f, true, arrived.Add);
            EngineHost.RunSeconds(0.5f);
            Assert.Equal(1.5f, loco.transform.position.x, 1);
            EngineHost.RunSeconds(0.6f);
            Near(new Vector3(3, 1, 0), loco.transform.position);
            // Exactly one true entry shows that the arrival callback is not repeated on the frames
            // after arrival.
            Assert.Equal(new[] { true }, arrived);
            Assert.False(loco.CheckLocomotionActionRunning<Acts.ActionMoveTo>());

            // a move to where it already stands arrives without moving
            var here = loco.transform.position;
            // A zero-distance move: after two frames the position is unchanged and the action has
            // already ended.
            loco.RunLocomotionAction<Acts.ActionMoveTo>().SetTargetAndVelo(here, 3f);
            EngineHost.Run(2);
            Assert.Equal(here, loco.transform.position);
            Assert.False(loco.CheckLocomotionActionRunning<Acts.ActionMoveTo>());
        }

        [Fact] // the flag routes like ActionMoveDirect
        public void MoveActionsUseTheAgentOnlyWhenTheFlagIsFalse()
        {
            var loco = Walker(Vector3.zero, controller: false, agent: true);
            // Agent but no controller, with the flag at its default. The walker covers 1 unit of z
            // in 0.5 s at 2 units per second, and the agent is left disabled.
            loco.RunLocomotionAction<Acts.ActionMoveTo>().SetTargetAndVelo(new Vector3(0, 0, 2), 2f);
            EngineHost.RunSeconds(0.5f);
            Assert.Equal(1f, loco.transform.position.z, 1);
            Assert.False(loco.navMeshAgent.enabled);

            var target = new GameObject("Target").transform;
            target.position = new Vector3(4, 0, 0);
            var chaser = Walker(Vector3.zero, controller: false, agent: true);
            // The target sits at x 4 and the speed is 2, so after 1 s the chaser is at x 2.
            chaser.RunLocomotionAction<Acts.ActionMoveToTarget>().SetTarget(target, 2f, 0.5f);
            EngineHost.RunSeconds(1f);
            Assert.Equal(2f, chaser.transform.position.x, 1);
            // The agent is disabled and the old action removed before the action is restarted with
            // the extra arguments.
            chaser.navMeshAgent.enabled = false;
            chaser.RemoveLocomotionAction<Acts.ActionMoveToTarget>();
            // Two more seconds at 2 units per second would carry the chaser past the target. It
            // stops at 3.5 instead, 0.5 short of x 4, matching the 0.5 passed as the third
            // argument.
            chaser.RunLocomotionAction<Acts.ActionMoveToTarget>().SetTarget(target, 2f, 0.5f, -1, true);
            EngineHost.RunSeconds(2f);
            Assert.Equal(3.5f, chaser.transform.position.x, 1);
        }

        [Fact]
        public void DirectMovesTurnsPathFindingAndGravity()
        {
            var loco = Walker(Vector3.zero, controller: false, agent: true);
            // Only the x and z parts of the velocity are expected to act: the y of 5 leaves no
            // trace. The 1 s limit stops the walker at x 1 even though 1.1 s are run.
            loco.RunLocomotionAction<Acts.ActionMoveDirect>().SetVeloXZ(new Vector3(1, 5, 0), false, 1f);
            EngineHost.RunSeconds(1.1f);
            Assert.Equal(new Vector3(1, 0, 0), Round(loco.transform.position));
            Assert.True(loco.navMeshAgent.isStopped);

            // A turn to 90 degrees at 180 degrees per second needs 0.5 s, so 1 s is enough to
            // reach it.
            loco.RunLocomotionAction<Acts.ActionPlaneXZRotTo>().SetTargetDeg(90f, 180f, false);
            EngineHost.RunSeconds(1f);
            Assert.Equal(90f, loco.EulerY, 0);

            // SetTargetPos reports success. The 3-unit path at speed 5 needs about 0.6 s, so after
            // 1.5 s the action has ended within 0.2 of the goal.
            Assert.True(loco.RunLocomotionAction<Acts.ActionPathFindNative>().SetTargetPos(new Vector3(1, 0, 3), 0.1f, 5f));
            EngineHost.RunSeconds(1.5f);
            Assert.False(loco.CheckLocomotionActionRunning<Acts.ActionPathFindNative>());
            Assert.True((loco.transform.position - new Vector3(1, 0, 3)).magnitude <= 0.2f);

            // The ground box spans y -1 to 0, so its top is at 0.
            Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(10, 1, 10));
            var faller = Walker(new Vector3(0, 4, 0));
            // A default CharacterController is 2 high and centred on the transform, so a grounded
            // faller rests with its transform at y 1.
            faller.RunLocomotionAction<Acts.ActionGravity>().SetGravity(-1f);
            EngineHost.RunSeconds(3f);
            Assert.Equal(1f, faller.transform.position.y, 2);
            Assert.True(faller.characterController.isGrounded);
        }

        [Fact]
        public void LockPauseRemoveClearTeleportAndRotation()
        {
            var loco = Walker(Vector3.zero, controller: false);
            // While lockLocomotionFlag is set, AddLocomotionAction refuses new actions and returns
            // false.
            loco.lockLocomotionFlag = true;
            Assert.False(loco.AddLocomotionAction(new Ext.ActionMoveDirectX()));
            loco.lockLocomotionFlag = false;
            var ended = new List<bool>();
            var move = loco.RunLocomotionAction<Ext.ActionMoveDirectX>().SetVeloX(1f);
            // The end callback is assigned straight to the action's field after it starts.
            move._actionEndCallback = ended.Add;
            // While paused, 0.5 s of frames leave x at 0. After unpausing, 0.5 s at 1 unit per
            // second gives 0.5.
            loco.pauseFlag = true;
            EngineHost.RunSeconds(0.5f);
            Assert.Equal(0f, loco.transform.position.x);
            loco.pauseFlag = false;
            EngineHost.RunSeconds(0.5f);
            Assert.Equal(0.5f, loco.transform.position.x, 1);
            // The second line of the state string names the running action in brackets.
            Assert.Equal("[ActionMoveDirectX]", loco.GetStateString().Split('\n')[1]);
            loco.RemoveLocomotionAction<Ext.ActionMoveDirectX>();
            // Removing the action fires its end callback once, with false.
            Assert.Equal(new[] { false }, ended);
            loco.RunLocomotionAction<Ext.ActionMoveDirectZ>().SetVeloZ(1f);
            loco.ClearLocomotionActions();
            Assert.False(loco.IsAnyLocomotionActionRunning());

            loco.Teleport(new Vector3(5, 0, 5));
            Assert.Equal(new Vector3(5, 0, 5), loco.transform.position);
            // -90 reads back as 270, the same heading expressed in the 0 to 360 range of Euler
            // angles.
            loco.SetRotY(-90f);
            Assert.Equal(270f, loco.EulerY, 1);
        }

        [Fact]
        public void TwoDExtensionActionsMoveAlongTheirAxes()
        {
            var loco = Walker(Vector3.zero, controller: false);
            // The move to x -2 at 4 units per second takes 0.5 s. Moving toward negative x sets
            // _faceLeft.
            loco.RunLocomotionAction<Ext.ActionMoveXTo>().SetTargetAndVelo(-2f, 4f, true);
            EngineHost.RunSeconds(0.6f);
            Assert.Equal(-2f, loco.transform.position.x, 1);
            Assert.True(loco._faceLeft);

            // The assertion expects y to settle at 0.5 within 0.6 s.
            loco.RunLocomotionAction<Ext.ActionMoveY>().SetArgs(1f, 0f, 0.5f);
            EngineHost.RunSeconds(0.6f);
            Assert.Equal(0.5f, loco.transform.position.y, 1);

            // The curve runs from the body's current point through the control point (-1, 2.5) to
            // (0, 0.5). After 1.1 s it is near the end point and has stopped.
            var curve = loco.RunLocomotionAction<Ext.MoveBezier2>();
            curve.SetBezier(new Vector2(-1, 2.5f), new Vector2(0, 0.5f));
            EngineHost.RunSeconds(1.1f);
            Near(new Vector3(0, 0.5f, 0), loco.transform.position);
            Assert.False(loco.CheckLocomotionActionRunning<Ext.MoveBezier2>());

            // the curve advances with the frame's deltaTime, slowed by timeScale
            Time.timeScale = 0.5f;
            loco.RunLocomotionAction<Ext.MoveBezier2>().SetBezier(new Vector2(1, 2.5f), new Vector2(0, 0.5f));
            EngineHost.RunSeconds(1.1f);
            Assert.True(loco.CheckLocomotionActionRunning<Ext.MoveBezier2>());
        }

        /// <summary>Time-driven moves end on the frame after their time, so they may pass by a step.</summary>
        static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.15f, expected + " vs " + actual);

        /// <summary>
        /// Rounds each component to one decimal so that a final frame's overshoot does not fail
        /// exact comparisons.
        /// </summary>
        static Vector3 Round(Vector3 v) => new Vector3((float)System.Math.Round(v.x, 1), (float)System.Math.Round(v.y, 1), (float)System.Math.Round(v.z, 1));

        /// <summary>
        /// The object stays inactive while capsule, mask and layer are set, so its components wake
        /// only once configured. The 2 × 2 capsule is offset up by 1, putting its bottom at the
        /// transform's y. Grounding checks only the Default layer, while the body itself sits on
        /// Player.
        /// </summary>
        static Locomotion2D Body(Vector2 at)
        {
            var go = new GameObject("Body");
            go.transform.position = at;
            go.SetActive(false);
            var capsule = go.AddComponent<CapsuleCollider2D>();
            capsule.size = new Vector2(2, 2);
            capsule.offset = new Vector2(0, 1);
            var cc = go.AddComponent<CharacterController2D>();
            cc._groundedLayerMask = LayerMask.GetMask("Default");
            go.layer = LayerMask.NameToLayer("Player");
            var loco = go.AddComponent<Locomotion2D>();
            go.SetActive(true);
            loco.SetupLocomotion(go.transform);
            return loco;
        }

        /// <summary>
        /// A box collider of the given size centred at the given point. A centre y of -0.5 with
        /// height 1 puts the top at 0.
        /// </summary>
        static GameObject Ground2D(Vector2 center, Vector2 size)
        {
            var go = new GameObject("Ground");
            go.transform.position = center;
            go.AddComponent<BoxCollider2D>().size = size;
            return go;
        }

        [Fact]
        public void GravityLandsTheBodyOnTheGround()
        {
            Ground2D(new Vector2(0, -0.5f), new Vector2(10, 1));
            var body = Body(new Vector2(4.5f, 3));
            // The body at x 4.5 with width 2 spans x 3.5 to 5.5, while the ground spans -5 to 5.
            // The right side therefore overhangs and the left does not.
            body.RunLocomotionAction<Locomotion2DActions.Gravity>().SetGravity(0, 20, 10);
            // After 0.3 s the fall from y 3 is still under way. By 1.8 s the body rests with its
            // capsule bottom, and so its transform, at y 0.
            EngineHost.RunSeconds(0.3f);
            Assert.False(body.characterController.IsGrounded);
            EngineHost.RunSeconds(1.5f);
            Assert.True(body.characterController.IsGrounded);
            Assert.Equal(0f, body.transform.position.y, 3);
            Assert.True(body.characterController.IsRightEdge());
            Assert.False(body.characterController.IsLeftEdge());
            Assert.False(body.characterController.IsLeftEdge(0.5f));
            Assert.True(body.characterController.IsRightEdge(1.5f));
            // a narrower capsule standing on the ground sees no edge
            body.GetComponent<CapsuleCollider2D>().size = new Vector2(1, 2);
            Assert.False(body.characterController.IsLeftEdge(0f));
        }

        [Fact]
        public void JumpsMovesAndCeilings()
        {
            Ground2D(new Vector2(0, -0.5f), new Vector2(20, 1));
            var body = Body(Vector2.zero);
            body.RunLocomotionAction<Locomotion2DActions.Gravity>().SetGravity(0, 20, 10);
            EngineHost.Run(3);
            // JumpTo sets gravityScale to 0 while it runs and restores it to 1 on landing at (4,
            // 0).
            body.RunLocomotionAction<Locomotion2DActions.JumpTo>().SetTarget(new Vector2(4, 0), 2, 1);
            Assert.Equal(0f, body.gravityScale);
            EngineHost.RunSeconds(0.5f);
            Assert.True(body.transform.position.y > 0.9f);
            EngineHost.RunSeconds(0.6f);
            Assert.Equal(new Vector3(4, 0, 0), Round(body.transform.position));
            Assert.Equal(1f, body.gravityScale);
            // a jump from the ground leaves it
            float peak = 0;
            // Tick records the highest y seen each frame during the following jump.
            Tick(() => peak = Mathf.Max(peak, body.transform.position.y));
            body.RunLocomotionAction<Locomotion2DActions.Jump>().SetTarget(new Vector2(2, 0), 2, 1);
            EngineHost.RunSeconds(1.1f);
            Assert.True(peak > 0.5f, "peak " + peak);
            // Gravity is removed so that the direct moves below are not pulled down.
            body.RemoveLocomotionAction<Locomotion2DActions.Gravity>();

            body.RunLocomotionAction<Locomotion2DActions.MoveToXDirect>().SetTarget(2f, 4f);
            EngineHost.RunSeconds(0.6f);
            Assert.Equal(2f, body.transform.position.x, 0);
            // 2 units per second for 0.5 s adds 1, taking x from 2 to 3.
            body.RunLocomotionAction<Locomotion2DActions.MoveXDirect>().setVeloX(2f, 0.5f);
            EngineHost.RunSeconds(0.6f);
            Assert.Equal(3f, body.transform.position.x, 0);

            // The block's underside is at y 4 across x 1 to 5. Moving to y 1.9 brings the 2-high
            // capsule's top to 3.9, just below it.
            Ground2D(new Vector2(3, 4.5f), new Vector2(4, 1));
            body.RunLocomotionAction<Locomotion2DActions.MoveToYDirect>().SetTarget(1.9f, 2f);
            EngineHost.RunSeconds(1.1f);
            Assert.True(body.characterController.IsCeilinged);
            // About 3 units to (0, 1.5) at 3 units per second takes roughly 1 s. The body leaves
            // the ceiling, and gravityScale is back to 1.
            body.RunLocomotionAction<Locomotion2DActions.MoveToDirect>().SetTarget(new Vector2(0, 1.5f), 3f);
            EngineHost.RunSeconds(1.2f);
            Assert.False(body.characterController.IsCeilinged);
            Assert.Equal(0f, body.transform.position.x, 0);
            Assert.Equal(1f, body.gravityScale);

            // an upward move removed before arriving gives gravity back
            body.RunLocomotionAction<Locomotion2DActions.MoveToYDirect>().SetTarget(5f, 1f);
            Assert.Equal(0f, body.gravityScale);
            body.RemoveLocomotionAction<Locomotion2DActions.MoveToYDirect>();
            Assert.Equal(1f, body.gravityScale);
        }

        [Fact] // the platform's delta
        public void PlatformDeltaAndBezierMoves()
        {
            // After two frames at 2 units per second, delta.x is 0.04. That is one frame's
            // movement at a 0.02 s step.
            var platform = Make<MovePlatform>("Platform", p => p.SetupLocomotion(p.transform));
            platform.AddLocomotionAction(new Locomotion2DActions.MoveXDirect().setVeloX(2f));
            EngineHost.Run(2);
            Assert.Equal(0.04f, platform.delta.x, 3);

            var go = new GameObject("Flyer");
            // The flyer has a Rigidbody2D and no CharacterController2D.
            go.AddComponent<Rigidbody2D>();
            var flyer = go.AddComponent<Locomotion2D>();
            flyer.SetupLocomotion(go.transform);
            var bezier = flyer.RunLocomotionAction<Locomotion2DActions.MoveBezier3>();
            // The cubic curve starts at the origin and ends at (3, 0) after about a second.
            bezier.SetBezier(new Vector2(1, 2), new Vector2(2, 2), new Vector2(3, 0));
            EngineHost.RunSeconds(1.1f);
            Near(new Vector3(3, 0, 0), go.transform.position);
            float y = go.transform.position.y;
            // The true flag zeroes gravityScale while the move runs. 1 unit per second for 0.5 s
            // lifts the flyer by 0.5, after which the scale returns to 1.
            flyer.RunLocomotionAction<Locomotion2DActions.MoveYDirect>().setVeloY(1f, 0.5f, true);
            Assert.Equal(0f, flyer.gravityScale);
            EngineHost.RunSeconds(0.6f);
            Assert.Equal(0.5f, go.transform.position.y - y, 1);
            Assert.Equal(1f, flyer.gravityScale);
        }
    }
}
