/*
 * Animates a rocket mesh from upright on the ground (pitch -90, altitude 0) to level flight at
 * altitude 10, at rates scaled by the sim's game-speed multiplier. OnEnable picks the starting
 * pose from the unit's scheduled moveTo path, so a re-enabled rocket can appear already cruising.
 */
using UnityEngine;

namespace Brinetor 
{
    public class RocketObjectMove : MonoBehaviour
    {
        public UnitObjectMove UnitObjectMove;
        public float altitude = 0;
        public float inclination = -90;
        public float altGain;
        public Transform mesh;

        void Update()
        {
            // At 75 degrees per second and multiplier 1, pitch goes from -90 to level in 1.2 s and
            // then holds at 0.
            inclination += Time.deltaTime * 75 * SimManager.instance.gameSpeeds[SimManager.instance.gameSpeed];
            if(inclination > 0) inclination = 0;

            altitude += Time.deltaTime * altGain * SimManager.instance.gameSpeeds[SimManager.instance.gameSpeed];
            if(altitude > 10) altitude = 10;

            mesh.localRotation = Quaternion.AngleAxis(inclination, Vector3.right);
            mesh.localPosition = new Vector3(0, altitude, 0);
        }

        void OnEnable()
        {
            if(UnitObjectMove.unitObject.unit != null && UnitObjectMove.unitObject.unit.ActionTypeScheduled(Action.Type.moveTo))
            {
                ActionMoveTo move = (ActionMoveTo)UnitObjectMove.unitObject.unit.actions[0];
                // Near the path end the rocket starts grounded. For example, with 10 points the
                // grounded case is pathIndex 8 or 9. Otherwise it starts level and turns toward
                // path[pathIndex-1].
                if(move.pathIndex > move.path.Count - 3)
                {
                    inclination = -90;
                    altitude = 0;
                }
                else
                {
                    inclination = 0;
                    altitude = 10;
                    if(move.pathIndex > 0)
                        transform.LookAt(Grid.PointToVec3(move.path[move.pathIndex-1]), Vector3.up);
                }
            }
            else
            {
                inclination = -90;
                altitude = 0;
            }
        }
    }
}
