/*
 * Tests hit detection built on Unity triggers and physics queries. Detector and Detector2D send
 * trigger contacts and raycast hits to DetectorUser callbacks. AIHelper and SSectorUtils answer
 * overlap, line-of-sight and target-choice queries, GameBroadcast sends messages to the colliders
 * in an area, and SearchDetect moves a watcher through search states. A recording User turns each
 * callback into a string, so assertions compare the kind and order of notifications. Detectors
 * need a trigger BoxCollider and a user before a physics step; moving one and stepping again is
 * what produces enter events. The layer names "Enemy", "Player" and "Default" must exist for the
 * layer-based queries.
 */
using System.Collections.Generic;
using System.Linq;
using SYDENOR;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DetectorTests : World
    {
        /// <summary>
        /// Implements both the 3D and 2D callback interfaces, logging each call with the other
        /// party's name, so the 3D and 2D tests share the same checks.
        /// </summary>
        class User : DetectorUser, DetectorUser2D
        {
            public readonly List<string> Calls = new List<string>();
            public void OnUnderAttack(Detector self, Detector other) => Calls.Add("under " + other.name);
            public void OnAttack(Detector self, Detector other) => Calls.Add("attack " + other.name);
            public void OnRaycast(DetectorUser other, RaycastHit info) => Calls.Add("raycast");
            public void OnRaycastHit(Detector other, RaycastHit info) => Calls.Add("hit " + other.name);
            public void OnAttackOther(Transform other, string tag) => Calls.Add("other " + other.name);
            public void OnTouchOther(Transform other, string tag) => Calls.Add("touch " + other.name);
            public void OnUnderAttack(Detector2D self, Detector2D other) => Calls.Add("under " + other.name);
            public void OnAttack(Detector2D self, Detector2D other) => Calls.Add("attack " + other.name);
            public void OnRaycast(DetectorUser2D other, RaycastHit2D info) => Calls.Add("raycast");
            public void OnRaycastHit(Detector2D other, RaycastHit2D info) => Calls.Add("hit " + other.name);
        }

        /// <summary>
        /// Sets type and tag during Make's setup, makes the BoxCollider a trigger, and attaches the
        /// user that receives this detector's callbacks.
        /// </summary>
        static Detector Det(string name, string tag, Detector.DetectorType type, User user, Vector3 at)
        {
            var det = Make<Detector>(name, d => { d.Type = type; d.tag = tag; }, at);
            det._boxCollider = det.GetComponent<BoxCollider>();
            det._boxCollider.isTrigger = true;
            det.setUser(user);
            return det;
        }

        [Fact]
        public void AttackDetectorEnteringATargetRoutesAttackAndUnderAttack()
        {
            User player = new User(), enemy = new User();
            // Sword starts 5 units away, so the first step has no contact. Moving it to x 0.5
            // overlaps Body, and the next step delivers the enter.
            var sword = Det("Sword", Detector.PlayerDetector, Detector.DetectorType.Attack, player, new Vector3(-5, 0, 0));
            Det("Body", Detector.EnemyDetector, Detector.DetectorType.Target, enemy, Vector3.zero);
            EngineHost.Step();
            Assert.Empty(player.Calls);
            sword.transform.position = new Vector3(0.5f, 0, 0);
            EngineHost.Step();
            // Only the attacker's user gets OnAttack. The target's user gets OnUnderAttack and
            // then OnAttackOther for the same sword, in that order.
            Assert.Equal(new[] { "attack Body" }, player.Calls);
            Assert.Equal(new[] { "under Sword", "other Sword" }, enemy.Calls);
        }

        [Fact]
        public void DetectorRoutingByTagAndType()
        {
            User player = new User(), enemy = new User(), scenery = new User();
            // Claw, an enemy attack detector, overlaps Hero, the plain Rock box and Off. Rock has
            // no detector, so it reaches the enemy's user as OnTouchOther.
            var claw = Det("Claw", Detector.EnemyDetector, Detector.DetectorType.Attack, enemy, new Vector3(0, 0, 0));
            var hero = Det("Hero", Detector.PlayerDetector, Detector.DetectorType.Target, player, new Vector3(0.5f, 0, 0));
            Box("Rock", new Vector3(0, 0.5f, 0), Vector3.one);
            var off = Det("Off", Detector.PlayerDetector, Detector.DetectorType.Attack, scenery, new Vector3(0, -0.5f, 0));
            // A detector switched off with SetDetectorActive(false) neither reports contacts nor
            // is reported to others, so scenery's user stays empty.
            off.SetDetectorActive(false);
            EngineHost.Step();
            Assert.Contains("attack Hero", enemy.Calls);
            Assert.Contains("under Claw", player.Calls);
            Assert.Contains("touch Rock", enemy.Calls);
            Assert.DoesNotContain("attack Off", enemy.Calls);
            // Hero is a target detector, so its user is told it is under attack but never receives
            // an attack call.
            Assert.DoesNotContain(player.Calls, c => c.StartsWith("attack"));
            Assert.Empty(scenery.Calls);
        }

        [Fact]
        public void RaycastAndSectorDetectReportNearestFirstWithinTestCount()
        {
            var shooter = new User();
            User far = new User(), near = new User();
            // Along the ray from the origin towards +x, Near at x 3 comes before Far at x 6.
            Det("Far", Detector.EnemyDetector, Detector.DetectorType.Target, far, new Vector3(6, 0, 0));
            Det("Near", Detector.EnemyDetector, Detector.DetectorType.Target, near, new Vector3(3, 0, 0));
            var ray = new Ray(Vector3.zero, Vector3.right);
            // With a test count of 1 only the nearest collider is handled: the shooter gets
            // OnRaycastHit for Near, and Near's user gets OnRaycast. The final true leaves a
            // "DebugLine" object, which is gone 0.6 seconds later.
            var hit = Detector.RaycastDetect(shooter, Detector.PlayerDetector, ray, 10f, ~0, 1, true);
            Assert.Equal("Near", hit.Value.collider.name);
            Assert.Equal(new[] { "hit Near" }, shooter.Calls);
            Assert.Equal(new[] { "raycast" }, near.Calls);
            Assert.NotNull(GameObject.Find("DebugLine"));
            EngineHost.RunSeconds(0.6f);
            Assert.Null(GameObject.Find("DebugLine"));

            shooter.Calls.Clear();
            // Raising the count to 2 reports both targets, nearest first.
            Detector.RaycastDetect(shooter, Detector.PlayerDetector, ray, 10f, ~0, 2);
            Assert.Equal(new[] { "hit Near", "hit Far" }, shooter.Calls);

            // each of the sector's rays reports its nearest hit first;
            // the ray towards Far stops at Near again without handling it twice
            shooter.Calls.Clear();
            // Mathf.PI / 4 is a 45-degree half angle, so the sector spans 90 degrees around +x out
            // to 10 units.
            var sector = new SectorInfo { _pos = Vector3.zero, _dir = Vector3.right, _range = 10f, _halfRad = Mathf.PI / 4 };
            Detector.SectorDetect(shooter, Detector.PlayerDetector, sector, ~0, 1, true);
            Assert.Equal(new[] { "hit Near" }, shooter.Calls);
        }

        static Detector2D Det2D(string name, string tag, Detector2D.DetectorType type, User user, Vector2 at)
        {
            // Same setup as Det but with 2D components; a child named Cube is created during setup
            // together with HideDebugCube = true.
            var det = Make<Detector2D>(name, d => { d.Type = type; d.tag = tag; d.HideDebugCube = true; new GameObject("Cube").transform.SetParent(d.transform); }, at);
            det._boxCollider = det.GetComponent<BoxCollider2D>();
            det._boxCollider.isTrigger = true;
            det.setUser(user);
            return det;
        }

        [Fact]
        public void TwoDimensionalDetectorsRouteTheSameWay()
        {
            User player = new User(), enemy = new User();
            var bullet = Det2D("Bullet", Detector2D.PlayerDetector, Detector2D.DetectorType.Attack, player, new Vector2(-5, 0));
            Det2D("Ship", Detector2D.EnemyDetector, Detector2D.DetectorType.Target, enemy, Vector2.zero);
            // Far at x 4 is beyond the bullet at x 0.5, so only Ship is attacked.
            Det2D("Far", Detector2D.EnemyDetector, Detector2D.DetectorType.Target, enemy, new Vector2(4, 0));
            EngineHost.Step();
            Assert.Empty(player.Calls);
            bullet.transform.position = new Vector3(0.5f, 0, 0);
            EngineHost.Step();
            Assert.Equal(new[] { "attack Ship" }, player.Calls);
            Assert.Contains("under Bullet", enemy.Calls);

            player.Calls.Clear();
            // A 2D ray from x -3 with a count of 1 reports only Ship.
            Detector2D.RaycastDetect2D(player, Detector2D.PlayerDetector, new Vector2(-3, 0), Vector2.right, 10f, ~0, 1);
            Assert.Equal(new[] { "hit Ship" }, player.Calls);
            player.Calls.Clear();
            // With a count of 3 the ray also passes Bullet, which carries the same PlayerDetector
            // tag as the cast. Bullet comes back as OnAttackOther rather than OnRaycastHit, placed
            // between the two enemy hits in distance order.
            Detector2D.RaycastDetect2D(player, Detector2D.PlayerDetector, new Vector2(-3, 0), Vector2.right, 10f, ~0, 3);
            Assert.Equal(new[] { "hit Ship", "other Bullet", "hit Far" }, player.Calls);
        }

        /// <summary>
        /// Gives each object a default SphereCollider of radius 0.5 on the named layer, the form
        /// that the layer-filtered queries below look for.
        /// </summary>
        static GameObject Thing(string name, Vector3 at, string layer)
        {
            var go = new GameObject(name);
            go.transform.position = at;
            go.layer = LayerMask.NameToLayer(layer);
            go.AddComponent<SphereCollider>();
            return go;
        }

        [Fact]
        public void FindEnemyBySphereAndBoxWithLineOfSight()
        {
            // A fresh AIConf sets the layers used by FindEnemy and FindPlayer. With defaults,
            // FindEnemy finds objects on the "Enemy" layer, as shown by the contrast with
            // LayerEnemy = "Player" further down.
            AIHelper.InitByAIConf(ScriptableObject.CreateInstance<AIConf>());
            var user = new GameObject("User").transform;
            Thing("Near", new Vector3(3, 0, 0), "Enemy");
            Thing("Away", new Vector3(10, 0, 0), "Enemy");
            Thing("Friend", new Vector3(2, 0, 0), "Player");
            // Radius 5 around the origin reaches Near at x 3 but not Away at x 10, and Friend is
            // skipped because it sits on the Player layer. GetResults returns the hits of the last
            // query.
            Assert.True(AIHelper.FindEnemy(user, 5f));
            Assert.Equal(new[] { "Near" }, AIHelper.GetResults().Select(t => t.name));
            Assert.True(AIHelper.FindPlayer(user, Vector3.zero, new Vector3(2.5f, 1, 1), false));
            Assert.Equal(new[] { "Friend" }, AIHelper.GetResults().Select(t => t.name));
            // With the final flag false the centre is a world position, and a unit box at (-5, 0,
            // 0) touches nothing.
            Assert.False(AIHelper.FindEnemy(user, new Vector3(-5, 0, 0), Vector3.one, false));
            // a local centre turns with the user
            user.rotation = Quaternion.Euler(0, 90, 0);
            // After a 90-degree turn about y, the local centre (0, 0, 3) lands at world (3, 0, 0),
            // where Near is.
            Assert.True(AIHelper.FindEnemy(user, new Vector3(0, 0, 3), new Vector3(0.5f, 1, 0.5f), true));
            Assert.Equal(new[] { "Near" }, AIHelper.GetResults().Select(t => t.name));
            user.rotation = Quaternion.identity;

            // A wall 0.2 thick at x 1.5 on the Default layer blocks the line to Near, so FindEnemy
            // with this obstacle mask fails. The ray from the origin meets the wall's near face at
            // 1.5 − 0.1 = 1.4.
            Box("Wall", new Vector3(1.5f, 0, 0), new Vector3(0.2f, 3, 3), "Default");
            int walls = LayerMask.GetMask("Default");
            Assert.False(AIHelper.FindEnemy(user, 5f, true, walls));
            Assert.True(AIHelper.CheckObstacle(Vector3.zero, new Vector3(3, 0, 0), walls));
            Assert.Equal(1.4f, AIHelper.CheckHitPoint(Vector3.zero, new Vector3(3, 0, 0), walls).Value.x, 3);
            // The wall has no "player" tag, so the tag-filtered hit check returns null.
            Assert.Null(AIHelper.CheckHitPointByTag(Vector3.zero, new Vector3(3, 0, 0), walls, "player"));

            // A conf that names "Player" as the enemy layer makes FindEnemy return Friend. The
            // default conf is restored afterwards because AIHelper keeps the last conf it was
            // given.
            var conf = ScriptableObject.CreateInstance<AIConf>();
            conf.LayerEnemy = "Player";
            AIHelper.InitByAIConf(conf);
            Assert.True(AIHelper.FindEnemy(user, 5f));
            Assert.Equal(new[] { "Friend" }, AIHelper.GetResults().Select(t => t.name));
            AIHelper.InitByAIConf(ScriptableObject.CreateInstance<AIConf>());
        }

        [Fact] // the most directly ahead
        public void TargetSelectionClosestFarthestAheadAndSorted()
        {
            // The user sits at the origin facing +z. Side is about 3.0 away, Ahead about 6.0 and
            // Behind about 6.4 in straight 3D distance, yet Ahead is returned as the farthest.
            var user = new GameObject("User").transform;
            Transform At(string n, Vector3 p) { var t = new GameObject(n).transform; t.position = p; return t; }
            var ahead = At("Ahead", new Vector3(0.5f, 0, 6));
            var side = At("Side", new Vector3(3, 0, 0.2f));
            var behind = At("Behind", new Vector3(0, 5, -4));
            var list = new List<Transform> { ahead, side, behind };
            Assert.Same(ahead, AIHelper.GetDirectClosestTarget(user, list));
            Assert.Same(side, AIHelper.GetClosest(user, list));
            Assert.Same(ahead, AIHelper.GetFarthest(user, list));
            Assert.Same(side, AIHelper.GetClosestTarget(user, list));
            Assert.Equal(1, AIHelper.GetClosestTargetIndex(user, list));
            // The out parameter gives Side's distance, about 3.0 at one decimal place.
            Assert.Same(side, AIHelper.GetClosest(user, list, out float dis));
            Assert.Equal(3f, dis, 1);

            var hits = new List<RaycastHit> { new RaycastHit { point = new Vector3(5, 0, 0) }, new RaycastHit { point = new Vector3(1, 0, 0) } };
            // SortByDistance reorders the list in place by each hit point's distance from the
            // given origin, so the hit at x 1 moves before the one at x 5.
            AIHelper.SortByDistance(Vector3.zero, hits);
            Assert.Equal(1f, hits[0].point.x);
        }

        [Fact]
        public void SectorQueriesKeepTargetsInsideTheAngle()
        {
            var sector = new SectorInfo { _pos = Vector3.zero, _dir = Vector3.right, _range = 5f, _halfRad = Mathf.PI / 4 };
            // With a 45-degree half angle around +x, (3, 0, 1) is about 18 degrees off axis and
            // within 5, so it is inside. (0, 0, 3) is 90 degrees off axis, so it is outside.
            Assert.True(SSectorUtils.CheckTargetInSector(sector, new Vector3(3, 0, 1)));
            Assert.False(SSectorUtils.CheckTargetInSector(sector, new Vector3(0, 0, 3)));
            Thing("In", new Vector3(3, 0, 1), "Enemy");
            Thing("Side", new Vector3(0, 0, 3), "Enemy");
            Thing("Far", new Vector3(8, 0, 0), "Enemy");
            // OverlapSector applies the same angle test to colliders and also drops Far, which is
            // at 8, beyond the range of 5.
            Assert.Equal(new[] { "In" }, SSectorUtils.OverlapSector(sector, ~0).Select(c => c.name));
        }

        /// <summary>
        /// Counts OnHit messages and keeps the last argument array, which arrives as a single
        /// object[].
        /// </summary>
        public class Receiver : MonoBehaviour
        {
            public int hits;
            public object[] args;
            void OnHit(object[] a) { hits++; args = a; }
        }

        [Fact]
        public void BroadcastMessagesEachColliderInTheArea()
        {
            var a = Thing("A", new Vector3(1, 0, 0), "Enemy").AddComponent<Receiver>();
            var b = Thing("B", new Vector3(0, 0, 1), "Enemy").AddComponent<Receiver>();
            var far = Thing("C", new Vector3(9, 0, 0), "Enemy").AddComponent<Receiver>();
            // A sphere of radius 2 at the origin reaches A and B, both 1 away, but not C at 9, and
            // both extra arguments arrive together in one array.
            GameBroadcast.BroadcastMessage(Vector3.zero, GameBroadcast.GetSphere(2f, ~0), null, "OnHit", 7, "x");
            Assert.Equal(1, a.hits);
            Assert.Equal(1, b.hits);
            Assert.Equal(0, far.hits);
            Assert.Equal(new object[] { 7, "x" }, a.args);

            // the filter skips just the transforms it returns true for
            GameBroadcast.BroadcastMessage(Vector3.zero, GameBroadcast.GetSphere(2f, ~0), t => t == a.transform, "OnHit");
            Assert.Equal(1, a.hits);
            Assert.Equal(2, b.hits);
            // The box (1.5, 1, 0.2) is thin along z, so it holds A at x 1 but not B at z 1. A
            // filter that always returns false skips nothing, so A gets its second hit.
            GameBroadcast.BroadcastMessage(Vector3.zero, GameBroadcast.GetBox(new Vector3(1.5f, 1, 0.2f), ~0), t => false, "OnHit");
            Assert.Equal(2, a.hits);
            Assert.Equal(2, b.hits);

            var seen = new List<Transform>();
            // GetCustomMessageSender wraps a callback that receives each found transform; here it
            // collects them into a list.
            GameBroadcast.Broadcast(Vector3.zero, GameBroadcast.GetBox(new Vector3(1.5f, 1, 0.2f), ~0), null, GameBroadcast.GetCustomMessageSender(seen.Add));
            Assert.Equal(new[] { a.transform }, seen);
        }

        /// <summary>
        /// A SearchTargetUser with adjustable priority, capacity and weight; detects records which
        /// SearchDetects are currently watching it.
        /// </summary>
        public class Intruder : MonoBehaviour, SearchTargetUser
        {
            public float priority = 1, weight = 1;
            public int capacity = 3;
            public List<SearchTarget> targets = new List<SearchTarget>();
            public List<SearchDetect> detects = new List<SearchDetect>();
            public float GetPriority() => priority;
            public int GetCapacity() => capacity;
            public float GetWeight() => weight;
            public int GetTargetCount() => targets.Count;
            public SearchTarget GetTarget(int index) => targets[index];
            public void AddTarget(SearchTarget target) => targets.Add(target);
            public List<SearchTarget> GetTargetList() => targets;
            public Transform GetTransform() => transform;
            public List<SearchDetect> GetDetectList() => detects;
        }

        /// <summary>
        /// A minimal SearchDetect that finds targets with a sphere overlap at the user's position,
        /// using the detector's radius and keeping only colliders that have a SearchTarget. The
        /// shared static buffer holds at most 16 colliders per query.
        /// </summary>
        public class Eyes : SearchDetect
        {
            static readonly Collider[] _found = new Collider[16];
            protected override void FindDetectorTargets(Detector detector, Transform user, List<SearchTarget> list)
            {
                int n = Physics.OverlapSphereNonAlloc(user.position, detector._radius, _found);
                for (int i = 0; i < n; i++)
                {
                    var t = _found[i].GetComponent<SearchTarget>();
                    if (t != null) list.Add(t);
                }
            }
        }

        /// <summary>
        /// Builds a target with value 10 and radius 0.5, and links it to its Intruder through
        /// InitTarget.
        /// </summary>
        static Intruder Intruder_(string name, Vector3 at, float priority = 1, int capacity = 3)
        {
            var go = new GameObject(name);
            go.transform.position = at;
            go.AddComponent<SphereCollider>();
            var t = go.AddComponent<SearchTarget>();
            t._value = 10;
            t.radius = 0.5f;
            var user = go.AddComponent<Intruder>();
            user.priority = priority;
            user.capacity = capacity;
            t.InitTarget(user);
            return user;
        }

        /// <summary>
        /// Sets up a sight detector of radius 5 with the given state limits, and records every
        /// state change in order through states.Add.
        /// </summary>
        static Eyes Watcher(List<SearchDetectState> states) => Make<Eyes>("Eyes", e =>
        {
            e._detectFields = new SearchDetectFields { _searchingLimit = 1, _foundLimit = 5, _lostLimit = 2, _lostingLockTime = 1, _lostingRate = 10 };
            e.SetDetectors(new[] { new SearchDetect.Detector { _type = SearchSourceType.Sight, _radius = 5 } });
            e._stateChangeCallback = states.Add;
        });

        [Fact]
        public void SearchDetectionWalksThroughItsStates()
        {
            var states = new List<SearchDetectState>();
            var thief = Intruder_("Thief", new Vector3(3, 0, 0));
            var eyes = Watcher(states);
            // Thief at x 3 is inside radius 5, so within 0.9 seconds the watcher goes through
            // Searching to Found and makes it the current target.
            eyes.ActiveDetect();
            EngineHost.RunSeconds(0.9f);
            Assert.Equal(new[] { SearchDetectState.Searching, SearchDetectState.Found }, states);
            Assert.Same(thief.transform, eyes.currTarget);
            // At x 20 the thief is out of range. After 0.5 seconds the watcher is Losting with no
            // current target, and after 1.5 more it is back to None. The thief's detect list is
            // then empty, and getString reports the watcher as inactive.
            thief.transform.position = new Vector3(20, 0, 0);
            EngineHost.RunSeconds(0.5f);
            Assert.Equal(SearchDetectState.Losting, eyes.currState);
            Assert.Null(eyes.currTarget);
            EngineHost.RunSeconds(1.5f);
            Assert.Equal(SearchDetectState.None, eyes.currState);
            Assert.Empty(thief.detects);
            Assert.Contains("isActive : False", eyes.getString());
        }

        [Fact]
        public void SearchCapacityAndPriority()
        {
            var states = new List<SearchDetectState>();
            // Low has a capacity of 1, so only eyes, which activates first, joins its detect list.
            // High keeps the default capacity of 3 and takes both watchers.
            var low = Intruder_("Low", new Vector3(2, 0, 0), 1, capacity: 1);
            var high = Intruder_("High", new Vector3(0, 0, 2), 5);
            var eyes = Watcher(states);
            var other = Watcher(new List<SearchDetectState>());
            eyes.ActiveDetect();
            other.ActiveDetect();
            Assert.Equal(new SearchDetect[] { eyes }, low.detects);
            Assert.Equal(new SearchDetect[] { eyes, other }, high.detects);
            EngineHost.RunSeconds(1.2f);
            // With priority 5 against 1, both watchers settle on High.
            Assert.Same(high.transform, eyes.currTarget);
            Assert.Same(high.transform, other.currTarget);

            // a destroyed current target gives way to one still found
            Object.Destroy(high.gameObject);
            EngineHost.RunSeconds(0.3f);
            Assert.Same(low.transform, eyes.currTarget);
        }
    }
}
