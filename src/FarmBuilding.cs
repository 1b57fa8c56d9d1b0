using System;
using System.Collections.Generic;

namespace Brinetor
{
    /// <summary>
    /// Stores water for its fields and the food harvested from them. Its fields are the field
    /// buildings on the eight tiles around it.
    /// </summary>
    [Serializable]
    public class FarmBuilding : StorageBuilding
    {
        public FarmBuilding(Point point, Building.Type type) : base(point, type)
        {
        }

        public Building[] SupportBuildings()
        {
            List<Building> fields = new List<Building>();
            for (int x = point.x - 1; x <= point.x + 1; x++)
            {
                for (int y = point.y - 1; y <= point.y + 1; y++)
                {
                    if (x == point.x && y == point.y)
                    {
                        continue;
                    }
                    Building building = BuildingManager.instance.GetBuilding(new Point(x, y));
                    if (building != null && building is FieldBuilding)
                    {
                        fields.Add(building);
                    }
                }
            }
            return fields.ToArray();
        }
    }
}
