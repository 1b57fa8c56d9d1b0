/*
 * Writes and reads a binary file that holds, for each area in array order, its ground meeting
 * point, ground links and costs, water meeting point, and water links and costs. The file begins
 * with the map width, the map height and the area count, and Load checks all three before it
 * changes any area. Save and Load must go through the fields in the same order. Links are read
 * into each area's existing arrays using their present lengths, so those lengths must match the
 * ones written.
 */
using System.IO;

namespace Brinetor
{
    /// <summary>
    /// The cache of every area's meeting points and links, so a new game does not have to
    /// search them again. Written after Areas builds them, read instead of building them.
    /// </summary>
    public class LinkSaveLoad
    {
        static string FilePath()
        {
            return PathsAndDirs.DataPath() + "Links.bytes";
        }

        public void Save(Area[] areas)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Open(FilePath(), FileMode.Create)))
            {
                writer.Write(Grid.mapWidth);
                writer.Write(Grid.mapHeight);
                writer.Write(areas.Length);
                foreach (Area area in areas)
                {
                    WritePoint(writer, area.groundMeeting);
                    WriteLinks(writer, area.groundLinks, area.groundLinkCosts);
                    WritePoint(writer, area.waterMeeting);
                    WriteLinks(writer, area.waterLinks, area.waterLinkCosts);
                }
            }
        }

        /// <summary>
        /// Leaves the areas as they are when the file is of another map size.
        /// </summary>
        public void Load(Area[] areas)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(FilePath())))
            {
                // The || stops at the first mismatch, and the method then returns without reading
                // further. For example, a file saved with 64 areas, loaded with 80, logs the error
                // and leaves the areas unchanged.
                if (reader.ReadInt32() != Grid.mapWidth || reader.ReadInt32() != Grid.mapHeight || reader.ReadInt32() != areas.Length)
                {
                    UnityEngine.Debug.LogError("Links.bytes is of another map, links not loaded");
                    return;
                }
                foreach (Area area in areas)
                {
                    area.groundMeeting = ReadPoint(reader);
                    ReadLinks(reader, area.groundLinks, area.groundLinkCosts);
                    area.waterMeeting = ReadPoint(reader);
                    ReadLinks(reader, area.waterLinks, area.waterLinkCosts);
                }
            }
        }

        static void WriteLinks(BinaryWriter writer, Point[] links, float[] costs)
        {
            for (int i = 0; i < links.Length; i++)
            {
                WritePoint(writer, links[i]);
                writer.Write(costs[i]);
            }
        }

        /// <summary>
        /// The number of entries comes from the array length, not from the file.
        /// </summary>
        static void ReadLinks(BinaryReader reader, Point[] links, float[] costs)
        {
            for (int i = 0; i < links.Length; i++)
            {
                links[i] = ReadPoint(reader);
                costs[i] = reader.ReadSingle();
            }
        }

        /// <summary>
        /// Every point takes 9 bytes (a one-byte flag and two Int32s), even when it is null, so
        /// each entry has a fixed size.
        /// </summary>
        static void WritePoint(BinaryWriter writer, Point point)
        {
            writer.Write(point != null);
            writer.Write(point == null ? 0 : point.x);
            writer.Write(point == null ? 0 : point.y);
        }

        static Point ReadPoint(BinaryReader reader)
        {
            bool exists = reader.ReadBoolean();
            int x = reader.ReadInt32();
            int y = reader.ReadInt32();
            // x and y are read even for a null point so the reader stays in step with the next
            // field.
            return exists ? new Point(x, y) : null;
        }
    }
}
