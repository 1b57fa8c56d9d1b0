using System.Linq;
using Brinetor;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Equipment, healing, the hospital and repairs, from a new game: the refugees stand around
    /// the camp at (60,58), grass lies east of it up to the houses at x 66.
    /// </summary>
    public class EquipmentTests
    {
        /// <summary>A truck with a housekeeper seated at the wheel.</summary>
        static Unit Truck(Point point)
        {
            Unit truck = UnitManager.instance.AddUnit(Unit.Type.truck, point, null);
            Unit driver = UnitManager.instance.AddUnitInVehicle(Unit.Type.housekeeper, point, null, truck);
            Assert.True(Play.RunUntil(() => driver.IsSeatedCrew()));
            return truck;
        }

        [Fact]
        public void TrainCommandEquipsAUnitAtAFittingStation()
        {
            Sim sim = Play.NewGame();
            StorageBuilding station = (StorageBuilding)Play.Ready(new Point(65, 56), Building.Type.fittingStation);
            station.storage.AddMats(Mats.Type.woodenBat, 2);
            station.storage.AddMats(Mats.Type.backpack, 2);
            station.storage.AddMats(Mats.Type.bandage, 2);
            Unit unit = sim.simData.units.Values.First();
            unit.mats.AddMats(Mats.Type.wood, 1);

            // The first option assigns the job there, Tab leads to the training.
            Play.Choose(station.point, new[] { unit }, "Train in melee combat");
            Assert.True(unit.ActionTypeScheduled(Action.Type.equip));
            Assert.True(Play.RunUntil(() => unit.HasEquipment(Mats.Type.woodenBat)));
            // A housekeeper steps out.
            Assert.Equal(Action.Type.moveTo, unit.CurrentActionType());

            // The junk is gone, a backpack widens the load, one bandage is carried as a spare.
            Assert.True(unit.HasEquipment(Mats.Type.backpack));
            Assert.Equal(0, unit.mats.NumOfMats(Mats.Type.wood, MatContainer.MatAmountParam.stored));
            Assert.Equal(1, unit.mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored));
            Assert.Equal(EquipmentManager.instance.GetBlueprint(Mats.Type.backpack).carryCapacity, unit.mats.capacity);
            Assert.Equal(1, station.storage.NumOfMats(Mats.Type.woodenBat, MatContainer.MatAmountParam.stored));
            // Its view carries the bat.
            Assert.True(Play.RunUntil(() => Ground.instance.unitSpawner.spawned[unit.ID].weaponMelee != null, 10));
        }

        [Fact]
        public void RetrainingSwapsTheWeaponKindAndTheBestArmourSetsTheView()
        {
            Sim sim = Play.NewGame();
            StorageBuilding range = (StorageBuilding)Play.Ready(new Point(64, 54), Building.Type.firingRange);
            range.storage.AddMats(Mats.Type.bow, 1);
            range.storage.AddMats(Mats.Type.rifle, 1);
            range.storage.AddMats(Mats.Type.ammoBox, 2);
            range.storage.AddMats(Mats.Type.backpack, 2);
            // Where the rally tool sends those who leave the range.
            Play.Rally(range, new Point(62, 50));
            StorageBuilding station = (StorageBuilding)Play.Ready(new Point(64, 57), Building.Type.fittingStation);
            station.storage.AddMats(Mats.Type.veteranArmor, 1);
            station.storage.AddMats(Mats.Type.eliteArmor, 1);
            station.storage.AddMats(Mats.Type.shockBaton, 1);
            station.storage.AddMats(Mats.Type.backpack, 1);
            Unit veteran = UnitManager.instance.AddUnit(Unit.Type.veteran, new Point(62, 55), null);
            Unit elite = UnitManager.instance.AddUnit(Unit.Type.elite, new Point(62, 56), null);
            veteran.AddEquipment(Mats.Type.woodenBat);
            Assert.True(Play.RunUntil(() => sim.simData.units.ContainsKey(elite.ID)));

            // A melee fighter retrains at the firing range: the best ranged weapon replaces the
            // bat, the bow stays in store, an ammo box loads the rifle and one more is carried.
            Play.Choose(range.point, new[] { veteran }, "Retrain in ranged combat");
            Play.Choose(station.point, new[] { elite }, "Train in melee combat");
            Assert.True(Play.RunUntil(() => veteran.HasEquipment(Mats.Type.rifle) && elite.HasEquipment(Mats.Type.eliteArmor)));
            Assert.Equal(Mats.Type.none, veteran.MeleeWeapon());
            Assert.False(veteran.HasEquipment(Mats.Type.bow));
            Assert.Equal(1, range.storage.NumOfMats(Mats.Type.bow, MatContainer.MatAmountParam.stored));
            Assert.Equal(MatManager.instance.blueprints[(int)Mats.Type.rifle].ammo, veteran.bullets);
            Assert.Equal(1, veteran.mats.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.stored));
            Assert.Equal(Action.Type.moveTo, veteran.CurrentActionType());

            // Elite armour is taken before veteran armour, which then stays in store.
            Assert.Equal(2, elite.ArmorEquipmentIndex());
            Assert.False(elite.HasEquipment(Mats.Type.veteranArmor));
            Assert.Equal(1, station.storage.NumOfMats(Mats.Type.veteranArmor, MatContainer.MatAmountParam.stored));
            Assert.Equal(Mats.Type.shockBaton, elite.MeleeWeapon());

            // The views: the veteran carries a rifle and no melee weapon, the elite stands in the
            // elite armour prefab.
            UnitSpawner spawner = Ground.instance.unitSpawner;
            Assert.True(Play.RunUntil(() => spawner.spawned[veteran.ID].weaponRanged != null && spawner.spawned[veteran.ID].weaponMelee == null
                && spawner.spawned[elite.ID].objectPool == elite.GetBlueprint().armorPools[2], 10));
            // The soldier rallies on.
            Assert.True(Play.RunUntil(() => veteran.point == range.rallyPoint));
        }

        [Fact]
        public void FirstAidWorkerHealsTheWoundedInReachOnlyWithBandages()
        {
            Sim sim = Play.NewGame();
            StorageBuilding hospital = (StorageBuilding)Play.Ready(new Point(64, 55), Building.Type.fieldHospital);
            Unit[] refugees = sim.simData.units.Values.ToArray();
            Unit worker = refugees[0];
            Unit patient = refugees[1];
            Play.Choose(hospital.point, new[] { worker }, "Assign job");
            Assert.Same(hospital, worker.GetWorkplace());
            patient.Hurt(5f);

            // Without bandages nobody is healed.
            Play.Frames(40);
            Assert.False(worker.ActionTypeScheduled(Action.Type.heal));
            Assert.False(patient.FullHealth());

            // With bandages in store the worker fetches them and heals the patient.
            hospital.storage.AddMats(Mats.Type.bandage, 2);
            Assert.True(Play.RunUntil(() => patient.FullHealth()));
            Assert.Equal(0, hospital.storage.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored));
            Assert.Equal(1, worker.mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored));
            Assert.True(worker.bandageHeal > 0f);
        }

        [Fact]
        public void WoundedUnitHealsAtAVehicleOnCommandAndReturns()
        {
            Sim sim = Play.NewGame();
            Unit patient = sim.simData.units.Values.First();
            Unit truck = Truck(new Point(61, 47));
            truck.mats.AddMats(Mats.Type.bandage, 2);
            Point origin = patient.point;
            patient.Hurt(6f);

            // The truck stands out of the wounded's own search, so the player sends it.
            Assert.False(patient.ActionTypeScheduled(Action.Type.getHealing));
            Play.Choose(truck.point, new[] { patient }, "Heal at truck");
            Assert.True(patient.ActionTypeScheduled(Action.Type.getHealing));
            Assert.True(Play.RunUntil(() => patient.FullHealth()));
            Assert.Equal(1, truck.mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored));
            Assert.True(Play.RunUntil(() => patient.point == origin && patient.actions.Count == 0));
        }

        [Fact]
        public void HospitalBedsPatientsHealsThemAndTheNextWaitsWhileItIsFull()
        {
            Sim sim = Play.NewGame();
            HospitalBuilding hospital = (HospitalBuilding)Play.Ready(new Point(64, 55), Building.Type.fieldHospital);
            // One patient more than beds, all at the door.
            Unit[] patients = new Unit[hospital.patients.Length + 1];
            for (int i = 0; i < patients.Length; i++)
                patients[i] = UnitManager.instance.AddUnit(Unit.Type.recruit, hospital.point, null);
            Assert.True(Play.RunUntil(() => patients.All(patient => sim.simData.units.ContainsKey(patient.ID))));
            foreach (Unit patient in patients)
                patient.Hurt(9f);

            // The first option assigns jobs there, Tab leads to the treatment.
            Play.Choose(hospital.point, patients, "Get medical treatment");
            Assert.All(patients, patient => Assert.True(patient.ActionTypeScheduled(Action.Type.inHospital)));
            // Every bed taken, the one patient more waits.
            Assert.True(Play.RunUntil(() => hospital.patients.All(patient => patient != null)
                && patients.Count(patient => patient.CurrentAction() is ActionInHospital a && a.isWaiting) == 1));
            Assert.All(hospital.patients, patient => Assert.Equal(patient.ID, hospital.patientIDs[hospital.BedNumber(patient)]));

            // All are healed in turn and leave; the beds are empty again.
            Assert.True(Play.RunUntil(() => patients.All(patient => patient.FullHealth() && !patient.ActionTypeScheduled(Action.Type.inHospital))));
            Assert.All(hospital.patientIDs, id => Assert.Equal(-1, id));
            Assert.True(Play.RunUntil(() => patients.All(patient => patient.point != hospital.point)));
        }

        [Fact]
        public void DamagedVehicleIsRepairedAtTheGarageAndReturns()
        {
            Play.NewGame();
            Building garage = Play.Ready(new Point(64, 55), Building.Type.garage);
            Unit truck = Truck(new Point(63, 51));
            Unit driver = truck.crew[0];
            truck.Hurt(30f);
            Point origin = truck.point;

            Play.Choose(garage.point, new[] { truck }, "Send for repairs");
            Assert.True(truck.ActionTypeScheduled(Action.Type.getRepairs));
            Assert.True(Play.RunUntil(() => truck.FullHealth()));
            Assert.True(Play.RunUntil(() => truck.point == origin && truck.actions.Count == 0));
            Assert.Same(truck, driver.inVehicle);
        }
    }
}
