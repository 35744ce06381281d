using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Each test starts from a reset world with a fresh data folder; the stand-ins are one global world.</summary>
    public abstract class World : IDisposable
    {
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

        protected World()
        {
            Engine.Reset();
            Application.SetDataFolder(DataFolder);
        }

        public void Dispose()
        {
            Engine.Reset();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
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
    }
}
