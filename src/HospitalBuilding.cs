using System;

namespace Brinetor
{
    /// <summary>
    /// Heals the patients lying in its beds. patients and patientIDs are parallel; an empty bed
    /// holds null and -1. A field hospital is also a first aid post: its workers heal the wounded
    /// in reach with the bandages it stores (Unit.LookForJob reads the workplace as a
    /// StorageBuilding).
    /// </summary>
    [Serializable]
    public class HospitalBuilding : StorageBuilding
    {
        static int beds = 4;
        static float healPerSecond = 10f;

        [NonSerialized]
        public Unit[] patients;
        public int[] patientIDs;

        public HospitalBuilding(Point point, Building.Type type) : base(point, type)
        {
            patients = new Unit[beds];
            patientIDs = new int[beds];
            for (int i = 0; i < beds; i++)
            {
                patientIDs[i] = -1;
            }
        }

        /// <summary>
        /// Patients in bed (on the hospital tile) heal while it is open; Heal stops at full
        /// hitpoints.
        /// </summary>
        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);
            if (status != Building.Status.open)
            {
                return;
            }
            for (int i = 0; i < patients.Length; i++)
            {
                if (patients[i] != null && patients[i].point == point && patients[i].Health() > 0f)
                {
                    patients[i].Heal(healPerSecond * stepTime);
                }
            }
        }

        public override void AfterLoad()
        {
            base.AfterLoad();
            patients = new Unit[patientIDs.Length];
            for (int i = 0; i < patientIDs.Length; i++)
            {
                if (patientIDs[i] != -1)
                {
                    patients[i] = UnitManager.instance.GetUnit(patientIDs[i]);
                    if (patients[i] == null)
                    {
                        patientIDs[i] = -1;
                    }
                }
            }
        }

        /// <summary>
        /// The bed the unit lies in, or -1.
        /// </summary>
        public int BedNumber(Unit unit)
        {
            return Array.IndexOf(patients, unit);
        }
    }
}
