using System;
using System.Collections.Generic;

namespace Brinetor
{
    /// <summary>
    /// Turns the blueprint inputs into its outputs, one batch at a time, while workers are at
    /// work here. Vehicle factories make vehicle mats, which drivers pick up as vehicles.
    /// </summary>
    [Serializable]
    public class FactoryBuilding : StorageBuilding
    {
        /// <summary>
        /// Seconds of work left on the running batch; 0 when none runs.
        /// </summary>
        public float production;

        public FactoryBuilding(Point point, Building.Type type) : base(point, type)
        {
        }

        /// <summary>
        /// A batch starts when the inputs are stored and there is room for the outputs that the
        /// storage allows, and runs faster with more workers at work. Its inputs are taken at the
        /// start and its allowed outputs stored at the end.
        /// </summary>
        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);
            if (status != Building.Status.open)
            {
                return;
            }
            int working = WorkersAtWork();
            if (working == 0)
            {
                return;
            }
            BuildingBlueprint blueprint = GetBlueprint();
            if (production <= 0f)
            {
                if (!ReadyToProduce())
                {
                    return;
                }
                foreach (BuildingBlueprint.MatAmount input in blueprint.inputs)
                {
                    storage.RemoveMats(input.mat, input.amount);
                }
                production = blueprint.productionTime;
            }
            production -= stepTime * working;
            if (production <= 0f)
            {
                production = 0f;
                foreach (BuildingBlueprint.MatAmount output in blueprint.outputs)
                {
                    if (storage.enabled[(int)output.mat])
                    {
                        storage.AddMats(output.mat, output.amount);
                    }
                }
            }
        }

        /// <summary>
        /// Every input stored, at least one output allowed and room for every allowed output.
        /// </summary>
        public bool ReadyToProduce()
        {
            BuildingBlueprint blueprint = GetBlueprint();
            if (MissingMats().Length > 0)
            {
                return false;
            }
            bool allowed = false;
            foreach (BuildingBlueprint.MatAmount output in blueprint.outputs)
            {
                if (!storage.enabled[(int)output.mat])
                {
                    continue;
                }
                allowed = true;
                if (storage.NumOfMats(output.mat, MatContainer.MatAmountParam.freeStorage) < output.amount)
                {
                    return false;
                }
            }
            return allowed;
        }

        /// <summary>
        /// Inputs with less stored than a batch takes; empty when none.
        /// </summary>
        public Mats.Type[] MissingMats()
        {
            List<Mats.Type> missing = new List<Mats.Type>();
            foreach (BuildingBlueprint.MatAmount input in GetBlueprint().inputs)
            {
                if (storage.NumOfMats(input.mat, MatContainer.MatAmountParam.stored) < input.amount)
                {
                    missing.Add(input.mat);
                }
            }
            return missing.ToArray();
        }

        public bool ProducesVehicle(Unit.Type vehicleType)
        {
            Mats.Type mat = Mats.VehicleToMat(vehicleType);
            return mat != Mats.Type.none && GetBlueprint().ProducesMat(mat);
        }

        /// <summary>
        /// Vehicle types with at least one vehicle mat available here.
        /// </summary>
        public Unit.Type[] VehiclesStored()
        {
            List<Unit.Type> stored = new List<Unit.Type>();
            foreach (Unit.Type vehicleType in Enum.GetValues(typeof(Unit.Type)))
            {
                if (vehicleType == Unit.Type.none || (int)vehicleType >= UnitManager.instance.blueprints.Length || !UnitManager.instance.blueprints[(int)vehicleType].isVehicle)
                {
                    continue;
                }
                Mats.Type mat = Mats.VehicleToMat(vehicleType);
                if (mat != Mats.Type.none && storage.NumOfMats(mat, MatContainer.MatAmountParam.available) > 0)
                {
                    stored.Add(vehicleType);
                }
            }
            return stored.ToArray();
        }
    }
}
