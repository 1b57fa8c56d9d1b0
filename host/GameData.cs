using System;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Host
{
    /// <summary>
    /// Reads src/Data: the JSON files hold what the inspector held (blueprint arrays and manager
    /// fields, named as the fields are), the map file one character a tile.
    /// </summary>
    public static class GameData
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Converters = { new JsonStringEnumConverter() },
        };

        public static string Dir
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Data"); }
        }

        public static T Load<T>(string file)
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(Dir, file)), options);
        }

        public static JsonElement LoadElement(string file)
        {
            return JsonDocument.Parse(File.ReadAllText(Path.Combine(Dir, file))).RootElement;
        }

        /// <summary>Sets the public fields named in the JSON object on the target, as the inspector does.</summary>
        public static void Fill(object target, JsonElement values)
        {
            foreach (JsonProperty property in values.EnumerateObject())
            {
                FieldInfo field = target.GetType().GetField(property.Name, BindingFlags.Instance | BindingFlags.Public);
                if (field == null)
                    throw new InvalidDataException(target.GetType().Name + " has no field " + property.Name);
                field.SetValue(target, property.Value.Deserialize(field.FieldType, options));
            }
        }

        /// <summary>The map's legend: one character for each biome type.</summary>
        static readonly string legend = "~.adfschTCw ";
        static readonly Brinetor.Biome.BiomeType[] legendTypes =
        {
            Brinetor.Biome.BiomeType.water, Brinetor.Biome.BiomeType.grass, Brinetor.Biome.BiomeType.arid,
            Brinetor.Biome.BiomeType.desert, Brinetor.Biome.BiomeType.forest, Brinetor.Biome.BiomeType.snow,
            Brinetor.Biome.BiomeType.clay, Brinetor.Biome.BiomeType.hill, Brinetor.Biome.BiomeType.tree,
            Brinetor.Biome.BiomeType.city, Brinetor.Biome.BiomeType.waste, Brinetor.Biome.BiomeType.none,
        };

        /// <summary>The map as Grid keeps it: one biome type value a tile, row by row.</summary>
        public static byte[] LoadMap(string file, int width, int height)
        {
            string[] lines = File.ReadAllLines(Path.Combine(Dir, file));
            if (lines.Length < height)
                throw new InvalidDataException(file + " has " + lines.Length + " rows, not " + height);
            byte[] tiles = new byte[width * height];
            for (int y = 0; y < height; y++)
            {
                if (lines[y].Length < width)
                    throw new InvalidDataException(file + " row " + y + " is shorter than " + width);
                for (int x = 0; x < width; x++)
                {
                    int index = legend.IndexOf(lines[y][x]);
                    if (index < 0)
                        throw new InvalidDataException(file + " has an unknown tile '" + lines[y][x] + "' at " + x + "," + y);
                    tiles[y * width + x] = (byte)legendTypes[index];
                }
            }
            return tiles;
        }
    }
}
