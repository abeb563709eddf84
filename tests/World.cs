using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A scene script that runs the given code in its Update, as a game's own script would.
    /// </summary>
    public class Ticker : MonoBehaviour
    {
        public Action tick;
        void Update() => tick?.Invoke();
    }

    /// <summary>
    /// Base of every test: a fresh stand-in world, and the log lines it produces.
    /// </summary>
    public abstract class World : IDisposable
    {
        protected readonly List<string> Logs = new List<string>();

        protected World()
        {
            EngineHost.LogToConsole = false;
            EngineHost.Reset();
            Application.logMessageReceived += OnLog;
        }

        void OnLog(string message, string stack, LogType type) => Logs.Add(type + ": " + message);

        public void Dispose() => Application.logMessageReceived -= OnLog;

        /// <summary>A scene object with T, its fields set before Awake as scene loading does.</summary>
        protected static T Make<T>(string name, Action<T> fields = null, Vector3 position = default) where T : Component
        {
            var go = new GameObject(name);
            go.transform.position = position;
            go.SetActive(false);
            var c = go.AddComponent<T>();
            fields?.Invoke(c);
            go.SetActive(true);
            return c;
        }

        protected static Ticker Tick(Action tick) => Make<Ticker>("Ticker", t => t.tick = tick);

        protected static GameObject Box(string name, Vector3 position, Vector3 size, string layer = null, bool trigger = false)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            if (layer != null) go.layer = LayerMask.NameToLayer(layer);
            var box = go.AddComponent<BoxCollider>();
            box.size = size;
            box.isTrigger = trigger;
            return go;
        }
    }
}
