/*
 * Keeps one pooled RallyLine for each rally building while a building that allows rally points is
 * selected. Each Update gets the rally buildings, passing the hovered tile in ground view. It then
 * reuses lines by index and returns surplus ones to the pool. ShowOrbital then places the existing
 * lines for the orbital view.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    public class RallyPoints : MonoBehaviour
    {
        public static RallyPoints instance;

        public List<RallyLine> lines;
        
        public ObjectPool pool;
        public Transform master;

        void Start()
        {
            instance = this;
        }

        public void Clear()
        {
            pool.ReturnAll(master);
            lines.Clear();
        }

        /// <summary>
        /// Does the same as Clear: every line goes back to the pool and the list is emptied.
        /// </summary>
        public void HideAll()
        {
            pool.ReturnAll(master);
            lines.Clear();
        }

        void Update()
        {
            if (!SimManager.instance.SimIsLoaded()) { return; }

            if (Select.instance.selectedBuilding == null || !Select.instance.selectedBuilding.GetBlueprint().rallyPointAllowed)
            {
                HideAll();
                return;
            }

            Building[] buildings;
            if (GameManager.instance.gameView == GameManager.GameView.ground)
            {
                buildings = BuildingManager.instance.AllRallyBuildings(Ground.instance.groundCam.GetMousePoint());
            }
            else
            {
                buildings = BuildingManager.instance.AllRallyBuildings();
            }

            for (int i = 0; i < buildings.Length; i++)
            {
                if (i >= lines.Count)
                {
                    GameObject rp = pool.Request(master);
                    RallyLine rl = rp.GetComponent<RallyLine>();
                    lines.Add(rl);
                }

                // Launch pad lines are set never to hide on the dark side in orbital view.
                lines[i].SetLine(
                    from: buildings[i].point,
                    to: buildings[i].rallyPoint,
                    neverHide: buildings[i].type == Building.Type.launchPad);
            }

            // Walking down from the end lets RemoveAt run without shifting the entries still to be
            // checked.
            for (int i = lines.Count - 1; i >= buildings.Length; i--)
            {
                pool.Return(lines[i].gameObject);
                lines.RemoveAt(i);
            }
        }

        public void ShowOrbital()
        {
            // Only the lines left by the last Update are placed here.
            if (Select.instance.selectedBuilding == null)
            {
                HideAll();
                return;
            }

            foreach (RallyLine rl in lines)
            {
                rl.ShowOrbital();
            }
        }
    }
}
