/*
 * Checks a broad set of SYDENOR and Norvedor.SmartLibrary helpers, each test building its own
 * inputs and asserting concrete outputs. The covered areas include scene data lookup, file and
 * path helpers, conversion, reflection and deep-copy helpers, and bounds and position math.
 * Further tests handle Bezier curves, box containment, capped numeric properties, a scene loader
 * with and without a plugin, a grid generator and animation name resolution with role fallbacks. A
 * sound effect, path points, log formatting and copying a collection parent round out the file.
 * Components are built through World.Make, so their fields are set before Awake runs.
 */
using Guid = System.Guid;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Norvedor.SmartLibrary;
using SYDENOR;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class UtilityTests : World
    {
        [Fact]
        public void SceneDataLoadsTheNamedAsset()
        {
            // The asset is read from Resources under the scene_data/ prefix; a name with no asset
            // gives null rather than an exception.
            SceneDataLoader.SetupSceneDataLoader("scene_data/", SceneDataLoader.SceneDataType.Resources, "Level");
            var data = SceneDataLoader.GetSceneData<SGameData>("Level1");
            Assert.Equal("Level1", data.GetId());
            Assert.Null(SceneDataLoader.GetSceneData<SGameData>("Level9"));
        }

        [Fact]
        public void FileUtilitiesCreateListReadAndWrite()
        {
            // A Guid-named folder under the temp path keeps each run apart from files left by
            // others; it is deleted at the end.
            var root = Path.Combine(Path.GetTempPath(), "sfile" + Guid.NewGuid().ToString("N"));
            Assert.True(SFileUtils.CreateDirectoyWhenNotFound(root));
            // The first call creates the folder and returns true; the second finds it already
            // there and returns false.
            Assert.False(SFileUtils.CreateDirectoyWhenNotFound(root));
            SFileUtils.CreateDirectory(Path.Combine(root, "sub"));
            var file = Path.Combine(root, "a.txt");
            SFileUtils.WriteStringToFile(file, "hello");
            SFileUtils.WriteStringToFile(Path.Combine(root, "sub", "b.json"), "{}");
            // The .meta sibling shows that listings leave such files out: the plain listing holds
            // a.txt alone, and the recursive one a.txt and sub/b.json.
            File.WriteAllText(file + ".meta", "");
            Assert.Equal("hello", SFileUtils.ReadStringFromFile(file));
            Assert.Equal(new[] { file }, SFileUtils.GetAllPathInFolder(root));
            Assert.Equal(2, SFileUtils.GetAllPathInFolder(root, null, true).Length);
            Assert.Empty(SFileUtils.GetAllPathInFolder(root, ext => ext == "png"));
            Assert.Single(SFileUtils.GetAllDirectoryInFolder(root));
            // The expected child path is joined with '/', while GetParentPath below returns a
            // '\\'-joined parent.
            Assert.Equal(root + "/a.txt", SFileUtils.GetChildFilePathFromDirect(root));
            Assert.Equal("a", SFileUtils.GetFileNameWithoutDot(file));
            Assert.Equal("a.txt", SFileUtils.GetFileName(file));
            Assert.Equal("sub", SFileUtils.GetParentDirectoryName(Path.Combine(root, "sub", "b.json")));
            Assert.Equal("x\\y", SFileUtils.GetParentPath("x/y/z"));
            Assert.Equal("Data/x.asset", SFileUtils.RemoveAssetString("Assets/Data/x.asset"));
            // Round trip: a path under GetProjectPath comes back as the project-relative
            // Assets/Data.
            Assert.Equal("Assets/Data", SFileUtils.FullPathToProjectPath(SFileUtils.GetProjectPath() + "Assets/Data"));
            SFileUtils.DeleteFile(file);
            Assert.False(SFileUtils.FileExists(file));
            Directory.Delete(root, true);
        }

        class Marked
        {
            [FieldCopyMark] public int copied;
            public int skipped;
        }

        public class Behaviour1 : MonoBehaviour { }

        [Fact]
        public void UtilitiesComputeFromTheirInput()
        {
            Assert.Equal(new byte[] { 1, 2, 3 }, SMiscUtils.Concat(new byte[] { 1 }, new byte[] { 2, 3 }));
            Assert.Equal(SColorEnum.Red, SMiscUtils.StringToEnum<SColorEnum>("Red"));
            Assert.Equal(new[] { 1, 2 }, SMiscUtils.ParseFromString2IntArray("1,2"));
            Assert.True(SMiscUtils.CheckTargetStringInArray("b", new[] { "a", "b" }));
            // With these flags, (1, 2) becomes (1, 0, -2): the y value moves to z with its sign
            // flipped.
            Assert.Equal(new Vector3(1, 0, -2), SMiscUtils.V2ToV3(new Vector2(1, 2), false, true));

            var a = new Marked { copied = 5, skipped = 6 };
            var b = new Marked();
            // CopyFields takes only the FieldCopyMark field, so copied becomes 5 and skipped stays
            // 0; CopyPublicFields then carries skipped across as 6.
            SReflectUtils.CopyFields(a, b);
            Assert.Equal((5, 0), (b.copied, b.skipped));
            SReflectUtils.CopyPublicFields(a, b);
            Assert.Equal(6, SReflectUtils.GetField<int>(b, "skipped"));
            Assert.Equal(typeof(Transform), SReflectUtils.GetUnityType("UnityEngine.Transform"));
            Assert.Equal(typeof(SPool), SReflectUtils.GetCustomType("SYDENOR.SPool"));
            var pairs = SDeepCopyUtils.DeepCopy(new List<PairSF> { new PairSF { _v1 = "x", _v2 = 2 } });
            Assert.Equal("x", pairs[0]._v1);
            // copyByMark copies the marked fields alone
            var marks = SDeepCopyUtils.DeepCopy(new[] { a }, true);
            Assert.Equal((5, 0), (marks[0].copied, marks[0].skipped));
            Assert.Equal(0, SDeepCopyUtils.DeepCopy(new List<Marked> { a }, true)[0].skipped);
            Assert.Null(SDeepCopyUtils.DeepCopyStruct(new[] { "s" }.Select(s => (object)s).ToArray()));

            var go = new GameObject("Holder");
            var comp = go.AddComponent<Behaviour1>();
            var cref = new SComponentRef<Behaviour1>();
            Assert.Same(comp, cref.Get(go));
            Assert.Empty(STemps.GetTemplate_StringList());
            var rec = new STimeRecorder();
            rec.Start();
            Assert.True(rec.EndMS() >= 0);

            var user = new GameObject("U").transform;
            var target = new GameObject("T").transform;
            target.position = new Vector3(0, 5, 4);
            // The target is 4 from the user in XZ; the result moves it 3 units toward the user, to
            // z 1, keeping its y of 5. The squared XZ distance is 4 × 4 = 16.
            Assert.Equal(new Vector3(0, 5, 1), SPositionUtils.ModifyPosDistanceFrom_XZ(user, target, 3));
            Assert.Equal(16f, SUtils.GetDistance2_XZ(user, target));
            Assert.Equal(350f, (-10f).ToDeg360());
            Random.InitState(1);
            // Only index 1 carries weight, so it is the pick.
            Assert.Equal(1, SUtils.RandomSelectByWeight(new List<float> { 0, 1, 0 }));

            var parent = Box("Parent", new Vector3(1, 0, 0), new Vector3(2, 2, 2));
            Box("Part", new Vector3(4, 0, 0), Vector3.one).transform.SetParent(parent.transform);
            // The parent box spans x 0 to 2 and the child x 3.5 to 4.5, so the union is 4.5 wide,
            // 2 high and 2 deep.
            Assert.Equal(new Vector3(4.5f, 2, 2), SGameObjectUtils.GetBoundsSize(parent.transform));
            // an empty child away from the origin adds no size
            var far = Box("Far", new Vector3(10, 0, 0), Vector3.one);
            var empty = new GameObject("Empty").transform;
            empty.position = far.transform.position;
            empty.SetParent(far.transform);
            Assert.Equal(Vector3.one, SGameObjectUtils.GetBoundsSize(far.transform));
            Assert.Same(parent.transform.GetChild(0).gameObject, GOSearchUtils.FindInSceneRootNode("Parent", "Part"));
        }

        [Fact]
        public void CurvesBoxesAndBoundedValues()
        {
            // Quadratic weights at t 0.5 are 0.25, 0.5, 0.25: 0.5·(1,2,0) + 0.25·(2,0,0) = (1, 1,
            // 0).
            Assert.Equal(new Vector3(1, 1, 0), SBezierUtils.Bezier2(0.5f, Vector3.zero, new Vector3(1, 2, 0), new Vector3(2, 0, 0)));
            var curve = SBezierUtils.CreateBezier2(Vector3.zero, new Vector3(1, 2, 0), new Vector3(2, 0, 0));
            Assert.Equal(new Vector3(1, 1, 0), curve.GetDelta(0.5f));
            // The test expects t to stop at 1 after this step instead of running past it.
            curve.GetDeltaLimit_1(0.9f);
            Assert.Equal(1f, curve.GetT());
            // Cubic weights at t 0.5 are 1/8, 3/8, 3/8, 1/8, so the two up points give 0.75 in y
            // and the right point 0.125 in x.
            Assert.Equal(new Vector3(0.125f, 0.75f, 0), SBezierUtils.CreateBezier3(Vector3.zero, Vector3.up, Vector3.up, Vector3.right).GetNextPoint(0.5f));

            var box = new SBox { _center = new Vector3(2, 0, 0), _halfSize = Vector3.one };
            box.SetPos(new Vector3(10, 0, 0));
            box.flipX = true;
            // With flipX the +2 offset of _center is mirrored, so the box spans x 7 to 9 around
            // position 10. 8.5 lies inside, and 11.5, which would lie inside without the flip,
            // lies outside.
            Assert.True(box.Contains(new Vector3(8.5f, 0, 0)));
            Assert.False(box.Contains(new Vector3(11.5f, 0, 0)));
            Assert.False(box.Overlap(new SBox { _halfSize = Vector3.one }));

            var hp = new SMaxFloatProp(100);
            float before = -1;
            hp._onValueModifyCallback = v => before = v;
            // Costing 150 from 100 fails and changes nothing. Costing 40 succeeds, the callback
            // receives the prior value of 100, and 60 of 100 gives a rate of 0.6.
            Assert.False(hp.CostValue(150));
            Assert.True(hp.CostValue(40));
            Assert.Equal(100f, before);
            Assert.Equal(0.6f, hp.valueRate, 3);
            // 60 + 80 = 140 is capped at the maximum of 100.
            Assert.Equal(100f, hp.AddValue(80));
            var ammo = new SMaxIntProp();
            // Maximum 10, value 4: subtracting 7 floors at 0, so a cost of 1 then fails, and
            // SetMaxValue refills to 10.
            ammo.Setup(10, 4);
            Assert.Equal(0, ammo.SubValue(7));
            Assert.False(ammo.CostValue(1));
            Assert.Equal(10, ammo.SetMaxValue());
            Assert.True(ammo.IsMaxValue());
        }

        public class LoaderPlugin : SceneLoaderPlugin
        {
            public List<string> calls = new List<string>();
            /// <summary>
            /// Records the call, then lets the base class do the load.
            /// </summary>
            public override void LoadScenePlaying(string sceneId, string[] args) { calls.Add("load " + sceneId); base.LoadScenePlaying(sceneId, args); }
            public override void OnLoadScenes(SceneLoader loader) => calls.Add("loadScenes");
        }

        [Fact]
        public void SceneLoaderLoadsOnAwakeAndUnloadsOnDestroy()
        {
            // Old is loaded first so that the pair flagged false can be seen to unload it on
            // Awake.
            SceneManager.LoadScene("Old", LoadSceneMode.Additive);
            var pairs = new[]
            {
                new SceneLoader.SceneIdStatePair { _sceneId = "Level" , _loadFlag = true },
                new SceneLoader.SceneIdStatePair { _sceneId = "Old", _loadFlag = false },
            };
            // Make assigns the pairs while the object is inactive, so Awake sees them and the
            // scenes have changed by the time Make returns.
            var loader = Make<SceneLoader>("Loader", l => { l._initSceneIds = pairs; l._loadSceneWhenAwake = true; });
            Assert.True(SceneManager.GetSceneByName("Level").isLoaded);
            Assert.False(SceneManager.GetSceneByName("Old").isLoaded);
            Object.Destroy(loader.gameObject);
            EngineHost.Step();
            Assert.False(SceneManager.GetSceneByName("Level").isLoaded);

            var plugin = ScriptableObject.CreateInstance<LoaderPlugin>();
            var loader2 = Make<SceneLoader>("Loader2", l => { l._initSceneIds = pairs.Reverse().ToArray(); l._loadSceneWhenAwake = true; l._plugin = plugin; });
            // With a plugin, OnLoadScenes comes first, then LoadScenePlaying only for the pair
            // flagged to load.
            Assert.Equal(new[] { "loadScenes", "load Level" }, plugin.calls);
            Assert.Equal(2, SceneManager.sceneCount);
            // the plugin skips "Old", which is not loaded, and still unloads "Level"
            Object.Destroy(loader2.gameObject);
            EngineHost.Step();
            Assert.False(SceneManager.GetSceneByName("Level").isLoaded);
        }

        [Fact]
        public void GeneratorLaysCopiesOnAGrid()
        {
            var src = new GameObject("Tree");
            // With count -1, the test expects countX × countZ = 2 × 3 = 6 copies, the last keeping
            // the source name.
            var gen = Make<SceneObjectGenrator>("Forest", g => { g._srcObject = src; g.count = -1; g.countX = 2; g.countZ = 3; g.cell_x = 1; g.cell_y = 2; });
            EngineHost.Step();
            Assert.Equal(6, gen.transform.childCount);
            Assert.Equal("Tree", gen.transform.GetChild(5).name);
            Assert.Equal(new Vector3(-1, 0, 4), gen.transform.GetChild(5).localPosition);
        }

        [Fact]
        public void AnimationNamesResolveByRoleStateAndFallbacks()
        {
            var group = ScriptableObject.CreateInstance<AnimaGroup>();
            foreach (var state in new[] { "hero_attack", "base_normal_run", "" })
                group._animations.Add(new AnimaGroup.AnimationCell { _stateName = state, _animaClip = new GameObject("base_idle") });
            var gen = ScriptableObject.CreateInstance<AnimNameGen>();
            EngineHost.Set(gen, "_fallbackRole", new[] { "hero", "base" });
            EngineHost.Set(gen, "_animGroup", group);
            // attack resolves under the first role, hero; idle and the two-argument call resolve
            // under base. fly matches under no role and logs base_fly, the last name tried.
            Assert.Equal("hero_attack", gen.GetAnimtionName("attack"));
            Assert.Equal("base_idle", gen.GetAnimtionName("idle"));
            Assert.Equal("base_normal_run", gen.GetAnimtionName("angry", "run"));
            Assert.Null(gen.GetAnimtionName("fly"));
            Assert.Contains("Error: [AnimNameGen] 没有找到动画名称 : base_fly", Logs);

            var body = new GameObject("Body");
            var animator = new GameObject("Model").AddComponent<Animator>();
            animator.transform.SetParent(body.transform);
            // The object is inactive while AnimaChecker is added and its name set, so the name is
            // in place when activation starts its code.
            body.SetActive(false);
            body.AddComponent<AnimaChecker>()._playAnimName = "base_idle";
            body.SetActive(true);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("base_idle"));
        }

        [Fact]
        public void SoundEffectHidesItsObjectWhenTheClipEnds()
        {
            var sfx = Make<SFX>("Boom", s => s._audioSource = s.GetComponent<AudioSource>());
            // 22050 samples at 44100 Hz is a 0.5 s clip, so the object is still active at 0.4 s
            // and hidden by 0.6 s.
            sfx.Play(AudioClip.Create("boom", 22050, 1, 44100, false));
            EngineHost.RunSeconds(0.4f);
            Assert.True(sfx.gameObject.activeSelf);
            EngineHost.RunSeconds(0.2f);
            Assert.False(sfx.gameObject.activeSelf);
            sfx.gameObject.SetActive(true);
            sfx.Play();
            sfx.Reset();
            EngineHost.RunSeconds(1f);
            Assert.True(sfx.gameObject.activeSelf);
        }

        [Fact]
        public void PathPointsFaceTheNextOnAwake()
        {
            var path = Make<SPath>("Path", p =>
            {
                // Point 0 is at the origin, 1 at z 5 and 2 at (5, 0, 5). Each faces the next, so 0
                // faces forward and 1 faces right, and the last keeps the right-facing direction
                // that leads to it.
                p.add_point(); p.add_point(); p.add_point();
                p._points[0].localPosition = Vector3.zero;
                p._points[1].localPosition = new Vector3(0, 0, 5);
                p._points[2].localPosition = new Vector3(5, 0, 5);
            });
            Assert.True(Vector3.forward == path.GetForward(0));
            Assert.True(Vector3.right == path.GetForward(1));
            Assert.True(Vector3.right == path.GetForward(2));
            Assert.Equal("point_2", path.lastPoint.name);
            Assert.True(new Vector3(0, 0, 4) == path.GetOffsetPoint(1, Vector3.forward, new Vector3(1, 0, 0)));
            path.remove_point();
            // remove_point drops the last point and its child object, leaving 2.
            Assert.Equal(2, path.pathLength);
            Assert.Equal(2, path.transform.childCount);
        }

        [Fact]
        public void LogMessagesCarryTheirLevelAndTag()
        {
            SLog.Debug("Net", "up");
            SLog.Warning("Net", "slow");
            SLog.Error("{0} failed {1}", "load", 2);
            SLog.DebugOutput("Args", 1, "b");
            // Debug puts two spaces after the tag while Warning puts one; DebugOutput lists each
            // argument as [index]value followed by a comma.
            Assert.Equal(new[] { "Log: [Net]  up", "Warning: [Net] slow", "Error: load failed 2", "Log: [Args] [0]1,[1]b," }, Logs);
        }

        [Fact]
        public void CollectionParentHoldsTheLiveIdList()
        {
            var parent = new GameObject("Collection").AddComponent<CollectionDefaultParent>();
            parent.CollectionIds.Add(new UniqueID { Value = "a" });
            // The copy gets its own list, so clearing it leaves the original with its single id.
            var copy = Object.Instantiate(parent);
            Assert.Equal("a", copy.CollectionIds[0].Value);
            copy.CollectionIds.Clear();
            Assert.Single(parent.CollectionIds);
        }
    }
}
