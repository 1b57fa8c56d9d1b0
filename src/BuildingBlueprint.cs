using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The fixed data of one building type, at BuildingManager.blueprints[(int)type].
    /// </summary>
    [Serializable]
    public class BuildingBlueprint
    {
        public enum StorageType
        {
            none,
            onlyOutside,
        }

        /// <summary>
        /// An amount of one mat, for construction costs and production recipes.
        /// </summary>
        [Serializable]
        public class MatAmount
        {
            public Mats.Type mat;
            public int amount;
        }

        /// <summary>
        /// Per mat type: whether this building may store it, and its starting limit (0 = the whole
        /// capacity).
        /// </summary>
        [Serializable]
        public class StorageDefaults
        {
            public bool allowed;
            public int limit;
        }

        public Building.Type type;
        public string nameSingular;
        public Construction.ConstructionCategory constructionCategory;
        public Tech.TechType dependentTech;
        public bool isInDemo;
        public ObjectPool objectPool;
        /// <summary>
        /// Icon material of its satellite-view marker; null shows a plain building marker.
        /// </summary>
        public Material satMat;

        public float hitpoints;
        public float armor;
        public bool bugsAtack;

        // Workers
        public int workerCapacity;
        public int defaultDesiredworkers;
        public List<Unit.Type> allowedWorkers = new List<Unit.Type>();

        // Placement
        public List<Biome.BiomeType> allowedTerrain = new List<Biome.BiomeType>();
        public Biome.BiomeType buildOnEdge = Biome.BiomeType.none; // none = anywhere
        public bool buildInRiver;
        public Building.Type buildOnlyInRangeOf = Building.Type.none; // none = anywhere
        public bool buildOnlyInRangeOfMustBeOpen;
        public List<Building.Type> canReplace = new List<Building.Type>();
        public bool leaveTreeStanding;

        // Construction
        public List<MatAmount> constructionMats = new List<MatAmount>();
        public bool constructInLine;
        public List<Building.Type> continueConstruction = new List<Building.Type>();
        public bool dontLimitConstructTime;

        public int serviceReach;
        public bool rallyPointAllowed;
        public UnitBlueprint.MovementType rallyPointMove;

        // Storage
        public StorageType storageType;
        public int storageCapacity;
        public StorageDefaults[] storageDefaultValues = new StorageDefaults[0];

        // Production: a batch takes the inputs and gives the outputs after productionTime.
        public List<MatAmount> inputs = new List<MatAmount>();
        public List<MatAmount> outputs = new List<MatAmount>();
        public float productionTime;
        public Mats.Type gatherResource;
        public bool infiniteResources;

        // Cannon
        public Mats.Type usingAmmo;
        public int roundsPerShot;
        public float rangedDamage;
        public int rangedRange;

        public bool functionBridge;
        public bool functionCannon;
        public bool functionCityHall;
        public bool functionConstructionOffice;
        public bool functionContainer;
        public bool functionDepot;
        public bool functionFactory;
        public bool functionFarm;
        public bool functionFirstAid;
        public bool functionFitting;
        public bool functionHospital;
        public bool functionLogistics;
        public bool functionMarketplace;
        public bool functionRadar;
        public bool functionRefugeeCamp;
        public bool functionRepairStation;
        public bool functionResourceCollector;
        public bool functionRoad;
        public bool functionStorage;
        public bool functionVehicleFactory;
        public bool functionWall;

        [NonSerialized]
        int[] constructionMaterials;

        /// <summary>
        /// Mats needed to build, indexed by (int)Mats.Type. The same at every point; callers must
        /// not write into it.
        /// </summary>
        public int[] ConstructionMaterials(Point point)
        {
            if (constructionMaterials == null)
            {
                int[] mats = new int[MatManager.NumOfMatTypes()];
                foreach (MatAmount m in constructionMats)
                {
                    mats[(int)m.mat] += m.amount;
                }
                constructionMaterials = mats;
            }
            return constructionMaterials;
        }

        /// <summary>
        /// All mats needed to build; 0 means it is built without deliveries.
        /// </summary>
        public int AmountOfConstructionMats(Point point)
        {
            int total = 0;
            foreach (int amount in ConstructionMaterials(point))
            {
                total += amount;
            }
            return total;
        }

        public bool BiomeIsAllowed(Biome.BiomeType biomeType)
        {
            return allowedTerrain.Contains(biomeType);
        }

        /// <summary>
        /// Outputs, and the resource a collector gathers.
        /// </summary>
        public bool ProducesMat(Mats.Type mat)
        {
            if (mat == Mats.Type.none)
            {
                return false;
            }
            if (gatherResource == mat)
            {
                return true;
            }
            foreach (MatAmount m in outputs)
            {
                if (m.mat == mat)
                {
                    return true;
                }
            }
            return false;
        }

        public bool ConsumesMat(Mats.Type mat)
        {
            if (mat == Mats.Type.none)
            {
                return false;
            }
            foreach (MatAmount m in inputs)
            {
                if (m.mat == mat)
                {
                    return true;
                }
            }
            return false;
        }

        public string TranslatedNameSingular()
        {
            return Localize.Translate(nameSingular);
        }
    }
}
