/*
 * Tests the debug console, the line-mesh batcher, collider gizmo outlines and the free-fly camera.
 * Each test drives simulated frames, key presses and axis values through EngineHost, then checks
 * component state. Some console tests submit text through the input field with Return, so commands
 * take the same path as typed input; others call ParseInput directly. Geometry checks read the
 * MeshFilter's mesh only after a step. Several checks depend on state carried between frames (the
 * console's active flag, renderer enablement, cursor lock), so the order of Step calls matters.
 */
using System.Collections;
using System.Reflection;
using System.Linq;
using SYDENOR;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class ConsoleTests : World
    {
        /// <summary>
        /// Return is pressed before the step and released after it, so the key is down for exactly
        /// one update while the field already holds the command text.
        /// </summary>
        static void Type(SDebugConsole console, string text)
        {
            console._input.text = text;
            EngineHost.Press(KeyCode.Return);
            EngineHost.Step();
            EngineHost.Release(KeyCode.Return);
        }

        [Fact]
        public void ConsoleOpensOnItsKeyAndRunsTypedCommands()
        {
            // The console is reached through its singleton, and the name check confirms the
            // instance is the object named DebugConsole.
            var console = SDebugConsole.Instance;
            Assert.Equal("DebugConsole", console.name);
            // One step with no key pressed shows that the console starts closed.
            EngineHost.Step();
            Assert.False(console.consoleActiveFlag);
            // BackQuote opens the console, and opening also puts focus on the input field.
            EngineHost.Press(KeyCode.BackQuote);
            EngineHost.Step();
            EngineHost.Release(KeyCode.BackQuote);
            Assert.True(console.consoleActiveFlag);
            Assert.True(console._input.isFocused);
            // "show cmds" lists each pack by name with its commands indented under "  > ", then
            // echoes the command on a [SUCCESS] line; the input field is emptied after submission.
            Type(console, "show cmds");
            Assert.Contains("pack : ConsoleSystem\n  > show cmds\n", console._output.text);
            Assert.Contains("  > clear\n", console._output.text);
            Assert.Contains("[SUCCESS] show cmds", console._output.text);
            Assert.Equal("", console._input.text);
            // "clear" leaves the output text completely empty.
            Type(console, "clear");
            Assert.Equal("", console._output.text);
            // A second BackQuote press closes the console again.
            EngineHost.Press(KeyCode.BackQuote);
            EngineHost.Step();
            Assert.False(console.consoleActiveFlag);
        }

        [Fact] // a console placed in the scene answers "show cmds" too
        public void CommandResultsUnknownCommandsAndDisabledPacks()
        {
            ((IList)typeof(SDebugConsole).GetField("_cmdsList", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            // The object is built inactive so _output and _input can be wired before Unity calls
            // Awake on activation. After activation the new component is the Instance, and the
            // ConsoleSystem pack is listed again even though the static _cmdsList was emptied
            // through reflection first.
            var go = new GameObject("DebugConsole");
            go.SetActive(false);
            var made = go.AddComponent<SDebugConsole>();
            var panel = new GameObject("Panel");
            panel.transform.SetParent(go.transform);
            made._output = panel.AddComponent<Text>();
            made._input = panel.AddComponent<InputField>();
            go.SetActive(true);
            EngineHost.Step();
            var console = SDebugConsole.Instance;
            Assert.Same(made, console);
            console.ParseInput("show cmds");
            Assert.Contains("pack : ConsoleSystem", console._output.text);
            console._clearOutput();
            // ran counts how often the "run" command executes, so the test can show that a
            // disabled pack does not run.
            int ran = 0;
            var pack = SDebugConsoleCmds.Create("Results", true);
            // Commands return a CmdRet cast to int; non-success codes are printed as "[CODE] name"
            // lines.
            pack.AddCmd("fail", h => (int)SDebugConsoleCmds.CmdRet.OP_FAIL);
            pack.AddCmd("count", h => (int)SDebugConsoleCmds.CmdRet.ARGS_COUNT_ERR);
            pack.AddCmd("run", h => { ran++; h.output = "ran"; return (int)SDebugConsoleCmds.CmdRet.OP_SUCCEED; });
            // A semicolon splits one input into two commands. Sorting the lines by length makes
            // the comparison independent of the order in which the two results were written.
            console.ParseInput("fail;count");
            Assert.Equal(new[] { "[FAIL] fail", "[ARGS_COUNT_ERR] count" }, console._output.text.Split('\n').Where(l => l != "").OrderBy(l => l.Length));
            // An unknown command leaves the input field's text as it was instead of clearing it.
            console._input.text = "nothing";
            console.ParseInput("nothing");
            Assert.Equal("nothing", console._input.text);
            // Disabling by pack name stops its commands from running, and enabling restores them.
            // Text placed in h.output is appended to the console output followed by a newline.
            SDebugConsole.DisableConsoleCmds("Results");
            console.ParseInput("run");
            Assert.Equal(0, ran);
            SDebugConsole.EnableConsoleCmds("Results");
            console.ParseInput("run");
            Assert.Equal(1, ran);
            Assert.Contains("ran\n", console._output.text);
            // ParseCmd called on the pack itself returns ARGS_MATCH_FAIL for a name the pack does
            // not hold.
            Assert.Equal(SDebugConsoleCmds.CmdRet.ARGS_MATCH_FAIL, (SDebugConsoleCmds.CmdRet)pack.ParseCmd(console, "unknown"));
        }

        [Fact]
        public void GeometryBatchesOneLineMeshEachFrame()
        {
            // All three draws go into one mesh: 2 vertices for the line, 8 for the cube and 4 for
            // the rectangle make 14. Indices are 2 for the line, 24 for the cube's 12 edges and 8
            // for the rectangle's 4 edges, making 34.
            var geo = SGeometry.instance;
            geo.DrawLine(Vector3.zero, Vector3.one, Color.red);
            geo.DrawCube(Vector3.zero, 1, 2, 3);
            geo.DrawRectXZ(Vector3.zero, 1, 1);
            EngineHost.Step();
            var mesh = geo.GetComponent<MeshFilter>().mesh;
            Assert.Equal(14, mesh.vertexCount);
            Assert.Equal(34, mesh.GetIndices(0).Length);
            // Vertex 2 + 6 is the cube's seventh corner, at (-1, -2, -3) from a centre at zero, so
            // the arguments 1, 2, 3 act as half-extents.
            Assert.Equal(new Vector3(-1, -2, -3), mesh.vertices[2 + 6]);
            Assert.Equal(Color.red, mesh.colors[0]);
            // The renderer is on in a frame that has geometry and off in the next frame without
            // any, so shapes must be redrawn every frame to stay visible.
            Assert.True(geo.GetComponent<MeshRenderer>().enabled);
            EngineHost.Step();
            Assert.False(geo.GetComponent<MeshRenderer>().enabled);

            // The line drawn with a 0.1 duration is still in the mesh two frames later, with its
            // end (2, 0, 0) at vertex 1. After 0.2 seconds the renderer is off and no "DebugLine"
            // object remains.
            SDebugDrawUtils.DrawLine(new Vector3(1, 0, 0), new Vector3(2, 0, 0), 0.1f);
            EngineHost.Run(2);
            Assert.True(geo.GetComponent<MeshRenderer>().enabled);
            Assert.Equal(new Vector3(2, 0, 0), mesh.vertices[1]);
            Assert.StartsWith("geometryInfo: line = 0", geo.GetGeometryInfo());
            EngineHost.RunSeconds(0.2f);
            Assert.False(geo.GetComponent<MeshRenderer>().enabled);
            Assert.Null(GameObject.Find("DebugLine"));

            // A sector with range 2 and a half angle of 0.5 radians around forward produces 6
            // vertices, fewer than the 14 of the first frame.
            SDebugDrawUtils.DrawSector(new SectorInfo { _dir = Vector3.forward, _range = 2, _halfRad = 0.5f });
            EngineHost.Step();
            Assert.Equal(6, mesh.vertexCount);
            // frames with fewer vertices than the last are not refused
            Assert.DoesNotContain(Logs, l => l.Contains("Mesh.vertices is too small"));
        }

        [Fact]
        public void GizmosOutlineEachColliderInItsColour()
        {
            // The box's centre (1, 0, 0) and size (2, 2, 2) reappear unchanged on its wire cube,
            // coloured red from SColorEnum.Red.
            var box = Box("Box", new Vector3(1, 0, 0), new Vector3(2, 2, 2));
            box.AddComponent<SPhysicsVisible>()._color = SColorEnum.Red;
            var sphere = new GameObject("Sphere");
            sphere.AddComponent<SphereCollider>().radius = 3;
            sphere.AddComponent<SPhysicsVisible>();
            var capsule = new GameObject("Capsule");
            // A default CapsuleCollider has radius 0.5, which is where the two wirespheres with
            // b.x 0.5 come from.
            capsule.AddComponent<CapsuleCollider>();
            capsule.AddComponent<SPhysicsVisible>();
            new GameObject("Empty").AddComponent<SPhysicsVisible>();
            var turned = Box("Turned", new Vector3(0, 0, -20), Vector3.one);
            turned.transform.rotation = Quaternion.Euler(0, 90, 0);
            turned.AddComponent<SPhysicsVisible>();
            var flat = new GameObject("Flat");
            flat.AddComponent<BoxCollider2D>().size = new Vector2(2, 1);
            flat.AddComponent<SPhysicsVisible2D>();
            // SBoxEditor at (5, 0, 0) with a local centre of up and half-size one draws a wire
            // cube at (5, 1, 0) of size 2: the centre offsets the position and the half-size is
            // doubled.
            var editor = Make<SBoxEditor>("Editor", e => { e._center = Vector3.up; e._halfSize = Vector3.one; }, new Vector3(5, 0, 0));
            var drawn = EngineHost.DrawGizmos();
            Assert.Contains(drawn, g => g.shape == "wirecube" && g.a == new Vector3(1, 0, 0) && g.b == new Vector3(2, 2, 2) && g.color.r == 1 && g.color.g == 0);
            Assert.Contains(drawn, g => g.shape == "wiresphere" && g.b.x == 3);
            Assert.Equal(2, drawn.Count(g => g.shape == "wiresphere" && g.b.x == 0.5f));
            Assert.Contains(drawn, g => g.shape == "cube");
            // A line from x 1 to x -1 at y 0.5 matches the top edge of the 2 × 1 flat 2D box.
            Assert.Contains(drawn, g => g.shape == "line" && g.a == new Vector3(1, 0.5f, 0) && g.b == new Vector3(-1, 0.5f, 0));
            Assert.Contains(drawn, g => g.shape == "wirecube" && g.a == new Vector3(5, 1, 0) && g.b == new Vector3(2, 2, 2));
            // a turned box's direction line runs along its own forward
            Assert.Contains(drawn, g => g.shape == "line" && g.a == new Vector3(0, 0, -20) && g.b == new Vector3(0.5f, 0, -20));
            // SColor maps SColorEnum values to Unity colours.
            Assert.Equal(Color.yellow, SColor.GetColor(SColorEnum.Yellow));
        }

        [Fact]
        public void FreeCameraMovesAndTurnsFromKeysAndMouse()
        {
            var cam = Make<SFreeCameraController>("Camera");
            EngineHost.Step();
            // The camera locks the cursor within its first frame.
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            EngineHost.Press(KeyCode.UpArrow);
            // Holding UpArrow for one second moves the camera about 4.8 along z, so base forward
            // speed is about 4.8 units per second.
            EngineHost.RunSeconds(1f);
            EngineHost.Release(KeyCode.UpArrow);
            EngineHost.Step();
            Assert.Equal(4.8f, cam.transform.position.z, 1);
            EngineHost.Press(KeyCode.O);
            // LeftShift is never released after this point, so it stays held for every later
            // movement in this test.
            EngineHost.Press(KeyCode.LeftShift);
            EngineHost.RunSeconds(0.5f);
            EngineHost.Release(KeyCode.O);
            Assert.Equal(2f, cam.transform.position.y, 1);
            // A Mouse X axis value of 1 held for one second turns the yaw to about 90 degrees.
            EngineHost.SetAxis("Mouse X", 1f);
            EngineHost.RunSeconds(1f);
            EngineHost.SetAxis("Mouse X", 0f);
            Assert.Equal(90f, cam.transform.eulerAngles.y, 0);
            // Pressing Mouse0 unlocks the cursor and makes it visible.
            EngineHost.Press(KeyCode.Mouse0);
            EngineHost.Step();
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Cursor.visible);
            // At a yaw of 90 degrees the camera's right points along -z. With Shift still held,
            // 0.5 s of RightArrow moves 4.8 × 3 × 0.5 = 7.2 units, taking z from 4.8 to -2.4,
            // which shows that Shift triples speed.
            EngineHost.Press(KeyCode.RightArrow);
            EngineHost.RunSeconds(0.5f);
            Assert.Equal(4.8f * 3 * 0.5f, -cam.transform.position.z + 4.8f, 0);
        }
    }
}
