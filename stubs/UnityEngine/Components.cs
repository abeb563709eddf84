// Stand-in for Unity's navigation agent, UI text and input field, audio, animator and the
// renderer-side parts (mesh, materials, gizmos), which only keep what they are given so it can be
// read back. Written from how Unity behaves; not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    /// <summary>No navigation mesh: the agent walks a straight line at its speed.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float angularSpeed = 120f;
        public float stoppingDistance;
        public bool updateRotation = true;
        bool _isStopped, _hasPath;
        Vector3 _destination;
        public Vector3 velocity { get; set; }
        /// <summary>
        /// Unlike Unity, which also needs the agent placed on a baked navigation mesh, this stub
        /// counts any enabled agent on an active object as on the mesh.
        /// </summary>
        public bool isOnNavMesh => enabled && gameObject.activeInHierarchy;
        public bool isStopped
        {
            get => _isStopped;
            set { if (!isOnNavMesh) Debug.LogError("\"isStopped\" can only be called on an active agent that has been placed on a NavMesh."); else _isStopped = value; }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) { Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh."); return false; }
            _destination = target;
            _hasPath = true;
            return true;
        }

        public void Move(Vector3 offset)
        {
            if (!isOnNavMesh) { Debug.LogError("\"Move\" can only be called on an active agent that has been placed on a NavMesh."); return; }
            transform.position += offset;
        }

        internal static void StepAll(float dt)
        {
            foreach (var a in Engine.Live<NavMeshAgent>()) if (a.enabled) a.Walk(dt);
        }

        void Walk(float dt)
        {
            velocity = Vector3.zero;
            if (!_hasPath || _isStopped) return;
            var to = _destination - transform.position;
            float dist = to.magnitude;
            if (dist <= stoppingDistance || dist < 1e-4f) { _hasPath = false; return; }
            var dir = to / dist;
            // The agent moves at full speed from the first frame and turns at once, unlike Unity's
            // agent, which accelerates and turns at a limited rate; angularSpeed is stored but
            // never read.
            transform.position += dir * Math.Min(speed * dt, dist);
            velocity = dir * speed;
            if (updateRotation) transform.forward = new Vector3(dir.x, 0, dir.z).sqrMagnitude > 0 ? new Vector3(dir.x, 0, dir.z) : transform.forward;
        }
    }

    public class NavMeshObstacle : Behaviour { }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour { public string text = ""; }

    public class InputField : Behaviour
    {
        public string text = "";
        public bool isFocused { get; private set; }
        public void ActivateInputField() => isFocused = true;
    }
}

namespace UnityEngine.Rendering
{
    // Unity keeps MeshTopology in UnityEngine; here it also gives this namespace, which the
    // project's files import, something to hold.
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public class Canvas : Behaviour { }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    /// <summary>Plays its clip for the clip's length of real time.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        float _end = -1;
        public bool isPlaying => _end >= 0 && Time.unscaledTime < _end;
        public void Play() => _end = Time.unscaledTime + (clip == null ? 0 : clip.length);
        public void Stop() => _end = -1;
    }

    public class AnimationClip : Object { }

    public struct AnimatorStateInfo
    {
        internal string _name;
        public bool IsName(string name) => _name == name;
    }

    public class Animator : Behaviour
    {
        string _state;
        public void Play(string stateName) => _state = stateName;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { _name = _state };
    }

    public class Material : Object { }

    public class Mesh : Object
    {
        int[] _indices = new int[0];
        Vector3[] _vertices = new Vector3[0];
        /// <summary>As in Unity, fewer vertices than the current indices use are refused with an error.</summary>
        public Vector3[] vertices
        {
            get => _vertices;
            set { if (Array.Exists(_indices, i => i >= value.Length)) Debug.LogError("Mesh.vertices is too small."); else _vertices = value; }
        }
        public Color[] colors { get; set; } = new Color[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get => _indices; set => _indices = value; }
        public int vertexCount => vertices.Length;
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => _indices = indices;
        public int[] GetIndices(int submesh) => _indices;
        public void Clear() { _vertices = new Vector3[0]; colors = new Color[0]; uv = new Vector2[0]; _indices = new int[0]; }
    }

    public class MeshFilter : Component { public Mesh mesh; }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Material material { get; set; }
        public Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.mesh;
                var b = new Bounds(transform.position, Vector3.zero);
                if (mesh != null && mesh.vertexCount > 0)
                {
                    b = new Bounds(transform.TransformPoint(mesh.vertices[0]), Vector3.zero);
                    foreach (var v in mesh.vertices) b.Encapsulate(transform.TransformPoint(v));
                }
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    /// <summary>Keeps what is drawn, in world space, until the host draws again.</summary>
    public static class Gizmos
    {
        public struct Record
        {
            public string shape;
            public Vector3 a, b;
            public Color color;
        }
        internal static readonly List<Record> Records = new List<Record>();
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        static void Add(string shape, Vector3 a, Vector3 b) => Records.Add(new Record { shape = shape, a = a, b = b, color = color });
        public static void DrawLine(Vector3 from, Vector3 to) => Add("line", matrix.MultiplyPoint3x4(from), matrix.MultiplyPoint3x4(to));
        public static void DrawWireCube(Vector3 center, Vector3 size) => Add("wirecube", matrix.MultiplyPoint3x4(center), size);
        public static void DrawCube(Vector3 center, Vector3 size) => Add("cube", matrix.MultiplyPoint3x4(center), size);
        public static void DrawWireSphere(Vector3 center, float radius) => Add("wiresphere", matrix.MultiplyPoint3x4(center), Vector3.one * radius);
    }
}
