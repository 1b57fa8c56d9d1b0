using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The view of one unit, on the root of its pooled prefab. UnitSpawner sets unit; the
    /// prefab's own references fill the rest.
    /// </summary>
    public class UnitObject : MonoBehaviour, IPoolable
    {
        public enum ShowingMesh
        {
            normal,
            crumpled,
            shot,
        }

        public Unit unit;
        // The UnitObjectMove on this object.
        public UnitObjectMove objectActionMove;

        /// <summary>
        /// Where the crew sit, by their index in the vehicle's crew list.
        /// </summary>
        public Transform[] driverSeats;

        public GameObject selectorObject;
        public bool activeSelectorObject = true;
        public bool activeBox;
        public GameObject underline;

        /// <summary>
        /// The weapon objects UnitSpawner hangs on the unit, null without that weapon.
        /// </summary>
        public GameObject weaponMelee;
        public GameObject weaponRanged;
        public Transform leftHand;
        public Transform rightHand;
        public Transform backpackMaster;
        public Transform shoulderMaster;

        public ShowingMesh showingMesh;

        public ObjectPool objectPool { get; set; }

        public void OnRequest()
        {
        }

        public void OnReturn()
        {
            unit = null;
            activeBox = false;
            showingMesh = ShowingMesh.normal;
        }
    }
}
