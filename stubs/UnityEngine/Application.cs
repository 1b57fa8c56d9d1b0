// Stand-in for the Unity engine: Application. The game never runs inside the editor here, and its
// data folder is a writable folder outside the checkout, in the user's local data folder.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isEditor
        {
            get { return false; }
        }

        public static string persistentDataPath
        {
            get
            {
                string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                if (string.IsNullOrEmpty(root)) root = Path.GetTempPath();
                string path = Path.Combine(root, "unity-stand-in-game");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
