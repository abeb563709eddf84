/*
 * Draws lines, flat rectangles and box outlines for debugging, in immediate mode. Each Draw call
 * only queues a GeometryCmd. In LateUpdate, func_draw_all expands every queued command into
 * vertices, per-vertex colours and index pairs, uploads them into one Mesh drawn with line
 * topology, and then empties the queue. A shape must therefore be requested again every frame to
 * stay visible. Everything is drawn by a single object that the instance getter creates on first
 * use.
 */
using System.Collections.Generic;
using System.Text;
using SYDENOR;
using UnityEngine;
using UnityEngine.Rendering;

namespace SYDENOR
{
    public class SGeometry : MonoBehaviour
    {
        /// <summary>
        /// For Line commands, _vec_1 and _vec_2 are the two endpoints. For Rect and Cube commands
        /// they are the centre and the half extents.
        /// </summary>
        public struct GeometryCmd
        {
            public GeometryType _type;
            public Color _color;

            public Vector3 _vec_1;
            public Vector3 _vec_2;
        }

        public enum GeometryType
        {
            Line,
            Rect,
            Cube
        }

        private const string TAG = "SGeometry";

        static SGeometry _instance;

        #region UnityAPI
        GameObject _gameObject;
        MeshFilter _meshFilter;
        MeshRenderer _meshRenderer;
        Mesh _mesh;

        Material _defaultMaterial;

        public static SGeometry instance
        {
            get
            {
                // On first access, a new GameObject gets this component plus a MeshFilter and a
                // MeshRenderer. The material is loaded by name from a Resources folder.
                if (_instance == null)
                {
                    var go = new GameObject();
                    _instance = go.AddComponent<SGeometry>();
                    _instance._gameObject = go;
                    _instance._meshFilter = go.AddComponent<MeshFilter>();
                    _instance._meshRenderer = go.AddComponent<MeshRenderer>();
                    
                    _instance._defaultMaterial = Resources.Load<Material>("LWRP_Mat");
                    _instance._meshRenderer.material = _instance._defaultMaterial;
                }

                return _instance;
            }
        }
        #endregion

        //==========================================================
        // channel
        public string GetGeometryInfo()
        {
            // The counts are for commands queued so far in the current frame, since func_draw_all
            // clears the queue. The vertex count comes from the mesh that was last uploaded.
            var sb = new StringBuilder();
            sb.Append("geometryInfo: ");
            var lineCount = 0;
            var cubeCount = 0;
            var rectCount = 0;
            for (int cmdIndex = 0; cmdIndex < _cmds.Count; cmdIndex++)
            {
                var geo = _cmds[cmdIndex];
                switch (geo._type)
                {
                    case GeometryType.Line:
                        {
                            lineCount++;
                            break;
                        }
                    case GeometryType.Cube:
                        {
                            cubeCount++;
                            break;
                        }
                    case GeometryType.Rect:
                        {
                            rectCount++;
                            break;
                        }
                }
            }
            sb.Append("line = ").Append(lineCount).Append(", ");
            sb.Append("rect = ").Append(rectCount).Append(", ");
            sb.Append("cube = ").Append(cubeCount);
            sb.Append("meshVertexCount = ").Append(_mesh.vertexCount);

            return sb.ToString();
        }

        //==========================================================
        // api
        public void DrawLine(Vector3 start, Vector3 end)
        {
            // Overloads without a colour draw in green.
            DrawLine(start, end, Color.green);
        }

        public void DrawCube(Vector3 center, float halfX, float halfY, float halfZ)
        {
            DrawCube(center, halfX, halfY, halfZ, Color.green);
        }

        /// <summary>
        /// The vector is forwarded as half extents, so (1, 1, 1) gives a box 2 units long on each
        /// side.
        /// </summary>
        public void DrawCube(Vector3 center, Vector3 size)
        {
            DrawCube(center, size, Color.green);
        }

        public void DrawRectXZ(Vector3 center, float halfW, float halfH)
        {
            DrawRectXZ(center, halfW, halfH, Color.green);
        }
        public void DrawRectXY(Vector3 center, float halfW, float halfH)
        {
            DrawRectXY(center, halfW, halfH, Color.green);
        }
        public void DrawRectZY(Vector3 center, float halfW, float halfH)
        {
            DrawRectZY(center, halfW, halfH, Color.green);
        }

        public void DrawCube(Vector3 center, float halfX, float halfY, float halfZ, Color color)
        {
            DrawCube(center, new Vector3(halfX, halfY, halfZ), color);
        }

        public void DrawCube(Vector3 center, Vector3 half, Color color)
        {
            var geo = new GeometryCmd();
            geo._type = GeometryType.Cube;

            geo._vec_1 = center;
            geo._vec_2 = half;

            geo._color = color;
            _cmds.Add(geo);
        }

        public void DrawRectXZ(Vector3 center, float halfW, float halfH, Color color) 
        { 
            // The zero component marks the rectangle's plane: y is zero here, so func_batch_rect
            // lays it flat in XZ.
            DrawRect(center, new Vector3(halfW, 0, halfH), color); 
        }
        public void DrawRectXY(Vector3 center, float halfW, float halfH, Color color) 
        { 
            DrawRect(center, new Vector3(halfW, halfH, 0), color); 
        }
        public void DrawRectZY(Vector3 center, float halfW, float halfH, Color color) 
        {
            // In the ZY plane, halfW goes to z and halfH goes to y, with x zero.
            DrawRect(center, new Vector3(0, halfH, halfW), color); 
        }

        /// <summary>
        /// Which plane is used depends on which component of halfSize is zero. If none of them is
        /// zero, func_batch_rect adds nothing for this command.
        /// </summary>
        public void DrawRect(Vector3 center, Vector3 halfSize, Color color)
        {
            var geo = new GeometryCmd();
            geo._type = GeometryType.Rect;

            geo._vec_1 = center;
            geo._vec_2 = halfSize;

            geo._color = color;
            _cmds.Add(geo);
        }

        public void DrawLine(Vector3 start, Vector3 end, Color color)
        {
            var geo = new GeometryCmd();
            geo._type = GeometryType.Line;

            geo._vec_1 = start;
            geo._vec_2 = end;

            geo._color = color;
            _cmds.Add(geo);
        }

        //=============================================================
        private List<GeometryCmd> _cmds = new List<GeometryCmd>();
        private List<int> _indexBatch = new List<int>();
        private List<Vector3> _pointBatch = new List<Vector3>();
        /// <summary>
        /// These are parallel buffers: _pointBatch and _colorBatch get one entry per vertex, and
        /// _indexBatch holds pairs of indices into _pointBatch, one pair per segment.
        /// </summary>
        private List<Color> _colorBatch = new List<Color>();

        private void func_valid()
        {
            // This only logs an error; the commands are still batched and drawn.
            if (_cmds.Count > 10000)
            {
                SLog.Error(TAG, "图元绘制指令过多 : " + _cmds.Count);
            }
        }

        private void func_draw_all()
        {
            func_valid();

            // 解析命令
            _indexBatch.Clear();
            // The batches are rebuilt from scratch every frame from the commands queued since the
            // last flush.
            _pointBatch.Clear();
            _colorBatch.Clear();

            for (int cmdIndex = 0; cmdIndex < _cmds.Count; cmdIndex++)
            {
                var geo = _cmds[cmdIndex];
                switch (geo._type)
                {
                    case GeometryType.Cube:
                        {
                            func_batch_cube(geo);
                            break;
                        }
                    case GeometryType.Line:
                        {
                            func_batch_line(geo);
                            break;
                        }
                    case GeometryType.Rect:
                        {
                            func_batch_rect(geo);
                            break;
                        }
                }
            }

            // With nothing to draw, the renderer is turned off and the mesh keeps last frame's
            // data without showing it.
            if (_pointBatch.Count <= 0)
            {
                _meshRenderer.enabled = false;
            }
            else
            {
                _meshRenderer.enabled = true;
                // The mesh is cleared first, since last frame's indices may point past this
                // frame's vertex count; vertices are then set before the indices that use them.
                _mesh.Clear();
                _mesh.vertices = _pointBatch.ToArray();
                _mesh.colors = _colorBatch.ToArray();
                // With MeshTopology.Lines, each consecutive pair of indices forms one segment in
                // submesh 0.
                _mesh.SetIndices(_indexBatch.ToArray(), MeshTopology.Lines, 0);
            }

            // The queue is emptied after every flush, which is why shapes last only one frame.
            _cmds.Clear();
        }


        private void func_batch_cube(GeometryCmd cmd)
        {
            // New vertices are appended after those already batched. For example, after one line
            // (2 vertices) this cube uses vertices 2 to 9, and its indices are offset by 2.
            var indexStart = _pointBatch.Count;
            var x = cmd._vec_2.x;
            var y = cmd._vec_2.y;
            var z = cmd._vec_2.z;

            // Corners 0 to 3 form the top face (+y) in the order (+x,+z), (+x,-z), (-x,-z),
            // (-x,+z). Corners 4 to 7 repeat that order on the bottom face, so corner i sits
            // directly above corner i + 4.
            _pointBatch.Add(cmd._vec_1 + new Vector3(x, y, z));
            _pointBatch.Add(cmd._vec_1 + new Vector3(x, y, -z));
            _pointBatch.Add(cmd._vec_1 + new Vector3(-x, y, -z));
            _pointBatch.Add(cmd._vec_1 + new Vector3(-x, y, z));
            _pointBatch.Add(cmd._vec_1 + new Vector3(x, -y, z));
            _pointBatch.Add(cmd._vec_1 + new Vector3(x, -y, -z));
            _pointBatch.Add(cmd._vec_1 + new Vector3(-x, -y, -z));
            _pointBatch.Add(cmd._vec_1 + new Vector3(-x, -y, z));
            // 1右上 2右下 ... 逆时针方向
            _indexBatch.Add(indexStart + 0);
            _indexBatch.Add(indexStart + 1);

            _indexBatch.Add(indexStart + 1);
            _indexBatch.Add(indexStart + 2);

            _indexBatch.Add(indexStart + 2);
            _indexBatch.Add(indexStart + 3);

            _indexBatch.Add(indexStart + 3);
            _indexBatch.Add(indexStart + 0);

            // The bottom ring is 4-5-6-7-4.
            _indexBatch.Add(indexStart + 4);
            _indexBatch.Add(indexStart + 5);

            _indexBatch.Add(indexStart + 5);
            _indexBatch.Add(indexStart + 6);

            _indexBatch.Add(indexStart + 6);
            _indexBatch.Add(indexStart + 7);

            _indexBatch.Add(indexStart + 7);
            _indexBatch.Add(indexStart + 4);

            // Four vertical edges join each top corner i to bottom corner i + 4, giving 12 edges
            // (24 indices) for the cube.
            _indexBatch.Add(indexStart + 0);
            _indexBatch.Add(indexStart + 4);

            _indexBatch.Add(indexStart + 1);
            _indexBatch.Add(indexStart + 5);

            _indexBatch.Add(indexStart + 2);
            _indexBatch.Add(indexStart + 6);

            _indexBatch.Add(indexStart + 3);
            _indexBatch.Add(indexStart + 7);

            // Color
            _colorBatch.Add(cmd._color);
            // Eight colours, one per corner, keep the colour list the same length as the vertex
            // list.
            _colorBatch.Add(cmd._color);
            _colorBatch.Add(cmd._color);
            _colorBatch.Add(cmd._color);
            _colorBatch.Add(cmd._color);
            _colorBatch.Add(cmd._color);
            _colorBatch.Add(cmd._color);
            _colorBatch.Add(cmd._color);
        }

        private void func_batch_rect(GeometryCmd cmd)
        {
            var indexStart = _pointBatch.Count;
            var half = cmd._vec_2;
            float x = 0;
            float y = 0;
            // The first zero component among x, y and z picks the plane. For example,
            // DrawRectXZ(c, 2, 1) gives half = (2, 0, 1), which takes the y branch and yields
            // corners (±2, 0, ±1). A halfSize with no zero component returns before anything is
            // added, so the three lists stay aligned.
            if (half.x == 0)
            {
                x = half.z;
                y = half.y;

                _pointBatch.Add(cmd._vec_1 + new Vector3(0, y, x));
                _pointBatch.Add(cmd._vec_1 + new Vector3(0, y, -x));
                _pointBatch.Add(cmd._vec_1 + new Vector3(0, -y, -x));
                _pointBatch.Add(cmd._vec_1 + new Vector3(0, -y, x));
            }
            else if (half.y == 0)
            {
                x = half.x;
                y = half.z;

                _pointBatch.Add(cmd._vec_1 + new Vector3(x, 0, y));
                _pointBatch.Add(cmd._vec_1 + new Vector3(-x, 0, y));
                _pointBatch.Add(cmd._vec_1 + new Vector3(-x, 0, -y));
                _pointBatch.Add(cmd._vec_1 + new Vector3(x, 0, -y));
            }
            else if (half.z == 0)
            {
                x = half.x;
                y = half.y;

                _pointBatch.Add(cmd._vec_1 + new Vector3(x, y, 0));
                _pointBatch.Add(cmd._vec_1 + new Vector3(-x, y, 0));
                _pointBatch.Add(cmd._vec_1 + new Vector3(-x, -y, 0));
                _pointBatch.Add(cmd._vec_1 + new Vector3(x, -y, 0));
            }
            else return;

            // 1右上 2右下 ... 逆时针方向
            _indexBatch.Add(indexStart + 0);
            // Four segments close the loop 0-1-2-3-0.
            _indexBatch.Add(indexStart + 1);

            _indexBatch.Add(indexStart + 1);
            _indexBatch.Add(indexStart + 2);

            _indexBatch.Add(indexStart + 2);
            _indexBatch.Add(indexStart + 3);

            _indexBatch.Add(indexStart + 3);
            _indexBatch.Add(indexStart + 0);

            // Color
            _colorBatch.Add(cmd._color);
            _colorBatch.Add(cmd._color);
            _colorBatch.Add(cmd._color);
            _colorBatch.Add(cmd._color);
        }

        private void func_batch_line(GeometryCmd cmd)
        {
            var indexStart = _pointBatch.Count;
            _pointBatch.Add(cmd._vec_1);
            _pointBatch.Add(cmd._vec_2);

            _indexBatch.Add(indexStart);
            _indexBatch.Add(indexStart + 1);

            // Two colours, one per endpoint, match the two vertices added above.
            _colorBatch.Add(cmd._color);
            _colorBatch.Add(cmd._color);
        }

        // Use this for initialization
        void Start()
        {
            // The mesh is created here rather than in the instance getter. Start runs before this
            // component's first LateUpdate, so the mesh exists before the first upload.
            _mesh = new Mesh();
            _meshFilter.mesh = _mesh;
        }

        // Update is called once per frame
        void LateUpdate()
        {
            // The flush runs in LateUpdate, so Draw calls made during the same frame's Update are
            // included.
            func_draw_all();
        }

        private void OnDestroy()
        {
            // Clearing the static reference makes the next instance access build a fresh drawing
            // object.
            _instance = null;
        }
    }
}
