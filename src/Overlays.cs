/*
 * Holds two overlay toggles: the unit underline style and the storage routes overlay. Underline
 * changes go through the underline property, which swaps the button sprite and tells the unit
 * spawner to redraw. The healthbar shortcut key cycles the styles while no load, main or save menu
 * is open. The routes property shows or hides the routes button image and either rebuilds the
 * lines list of connections or clears it along with the ground overlay marks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
    public class Overlays : MonoBehaviour
    {
        public static Overlays instance;

        [Header("Healthbars")]
        public Image underlineImg;
        /// <summary>
        /// Indexed by the UnderlineStyle value, so it needs at least four entries, one for each
        /// style from off (0) to spec (3).
        /// </summary>
        public Sprite[] underlineSprites;
        UnderlineStyle _underline;

        [Header("Routes")]
        public GameObject routesImg;
        bool _routes;
        public List<Connection> lines = new List<Connection>();

        void Start()
        {
            instance = this;
            // Going through the setter here also sets the sprite and updates the unit spawner, so
            // Ground.instance must already exist when Start runs.
            underline = UnderlineStyle.health;
        }

        void Update()
        {
            if (UI.instance.loadMenu.activeSelf || UI.instance.mainMenu.gameObject.activeSelf || UI.instance.saveMenu.activeSelf)
            {
                return; //disable shortcuts if another menu is being used
            }

            if (Input.GetKeyDown(Settings.instance.gameSettings.keyHealthbars))
            {
                ToggleUnderline();
            }
        }

        public enum UnderlineStyle { off = 0, on, health, spec }
        public UnderlineStyle underline
        {
            get { return _underline; }
            set 
            { 
                _underline = value; 
                underlineImg.sprite = underlineSprites[(int)_underline];
                Ground.instance.unitSpawner.ChangeUnderlineOverlay();
            }
        }

        public void ToggleUnderline()
        {
            // Cycles off, on, health, spec and then back to off.
            switch(_underline)
            {
                case UnderlineStyle.off:
                    underline = UnderlineStyle.on;
                    break;

                case UnderlineStyle.on:
                    underline = UnderlineStyle.health;
                    break;

                case UnderlineStyle.health:
                    underline = UnderlineStyle.spec;
                    break;

                case UnderlineStyle.spec:
                    underline = UnderlineStyle.off;
                    break;
            }
        }

        public bool routes
        {
            get { return _routes; }
            set
            {
                _routes = value;
                if (_routes)
                {
                    routesImg.SetActive(true);
                    RefreshRoutesOverlay();
                }
                else
                {
                    routesImg.SetActive(false);
                    GroundMarks.instance.ClearOverlay();
                    lines.Clear();
                }
            }
        }

        public void ToggleRoutes()
        {
            routes = !routes;
        }

        public void RefreshRoutesOverlay()
        {
            // Does nothing while the overlay is off, so the lines list stays empty in that state.
            if (routes)
            {
                lines.Clear();
                GroundMarks.instance.ClearOverlay();

                //find selected connections
                if (Select.instance.selectedBuilding != null)
                {
                    if (Select.instance.selectedBuilding is StorageBuilding bs)
                    {
                        foreach (Connection conn in bs.connections)
                        {
                            lines.Add(conn);
                        }
                    }
                }

                //find all connections
                foreach (BuildingObject bo in Ground.instance.buildingSpawner.spawned.Values)
                {
                    if (bo.building is StorageBuilding)
                    {
                        StorageBuilding bs = bo.building as StorageBuilding;
                        foreach (Connection conn in bs.connections)
                        {
                            // This check keeps connections already listed, such as the selected
                            // building's, from being added a second time.
                            if (!lines.Contains(conn))
                            {
                                lines.Add(conn);
                            }
                        }
                    }
                }
            }
        }
    }
}
