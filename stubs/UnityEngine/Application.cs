// Stand-in for Unity's Application: dataPath and persistentDataPath under a folder the host sets (stand-in-only SetDataFolder), Quit.
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string _folder;

        /// <summary>Stand-in-only: the folder that holds dataPath and persistentDataPath (default: a folder under the system temp dir).</summary>
        public static void SetDataFolder(string path)
        {
            _folder = Path.GetFullPath(path);
            Directory.CreateDirectory(dataPath);
            Directory.CreateDirectory(persistentDataPath);
            PlayerPrefs.Reset();
        }

        static string Folder { get { return _folder ?? (_folder = Path.Combine(Path.GetTempPath(), "UnityStandIn")); } }

        /// <summary>The game's data folder (its parent is the data folder the host set).</summary>
        public static string dataPath { get { return Path.Combine(Folder, "Game_Data"); } }
        public static string persistentDataPath { get { return Path.Combine(Folder, "Persistent"); } }

        public static bool isEditor { get { return false; } }

        /// <summary>Sends OnApplicationQuit to every MonoBehaviour.</summary>
        public static void Quit()
        {
            foreach (var c in World.Components.ToArray())
                if (c is MonoBehaviour && !c.m_destroyed) Messages.Send(c, "OnApplicationQuit");
        }
    }
}
