using System.IO;
using UnityEngine;

namespace Brinetor
{
    public class PathsAndDirs
    {
        /// <summary>
        /// The folder for the files the game writes (the links cache, saved games), outside the
        /// game's own files. Ends with a separator, so callers append the file name.
        /// </summary>
        public static string DataPath()
        {
            string path = Application.persistentDataPath;
            Directory.CreateDirectory(path);
            return path + Path.DirectorySeparatorChar;
        }
    }
}
