using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Each test starts from a reset world with a fresh data folder; the stand-ins are one global world.</summary>
    public abstract partial class World : IDisposable
    {
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

        /// <summary>What the game wrote to standard output (Debug.Log…), line by line.</summary>
        protected readonly List<string> Log = new List<string>();
        private readonly TextWriter console = Console.Out;

        protected World()
        {
            Console.SetOut(new LineWriter(Log));
            Engine.Reset();
            Application.SetDataFolder(DataFolder);
        }

        /// <summary>The engine stand-in, like Unity, only logs an exception thrown inside a message or
        /// coroutine; a test fails on one unless it expects it.</summary>
        public void Dispose()
        {
            Engine.Reset();
            Console.SetOut(console);
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
            var exception = Log.Find(l => l.StartsWith("Exception: "));
            if (exception != null) throw new Xunit.Sdk.XunitException(exception);
        }

        private sealed class LineWriter : TextWriter
        {
            private readonly List<string> lines;
            private readonly StringBuilder line = new StringBuilder();
            public LineWriter(List<string> lines) { this.lines = lines; }
            public override Encoding Encoding => Encoding.UTF8;
            public override void Write(char value)
            {
                if (value == '\n') { lock (lines) lines.Add(line.ToString()); line.Clear(); }
                else if (value != '\r') line.Append(value);
            }
        }

        protected static void Frames(int count = 1)
        {
            for (int i = 0; i < count; i++)
                Engine.Step(1f / 60f);
        }

        protected static void Seconds(float seconds) => Frames((int)Math.Ceiling(seconds * 60f));

        /// <summary>Presses and releases a key over two frames, as a typed key.</summary>
        protected static void Tap(KeyCode key)
        {
            Input.Press(key);
            Frames();
            Input.Release(key);
            Frames();
        }

        protected static GameObject Inactive(string name, GameObject parent = null)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent.transform, false);
            go.SetActive(false);
            return go;
        }

        /// <summary>A component on a new inactive object.</summary>
        protected static T Add<T>(string name, GameObject parent = null) where T : Component
        {
            return Inactive(name, parent).AddComponent<T>();
        }

        protected static void On(params Component[] components)
        {
            foreach (var c in components) c.gameObject.SetActive(true);
        }

        protected static T On<T>(T component) where T : Component
        {
            component.gameObject.SetActive(true);
            return component;
        }
    }
}
