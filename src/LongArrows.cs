/*
 * Draws the long route arrows between storage buildings and their connection targets. Each
 * LateUpdate, once the sim is loaded, it builds a fresh list of BoxPair descriptions from the
 * enabled connections of every depot building. Pairs with the same endpoints are merged, and the
 * pairs in plotArrows are appended. The list is then mapped by index onto pooled LongArrow
 * components, and more are requested only when the list outgrows them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    public class LongArrows : MonoBehaviour
    {
        public static LongArrows instance;

        public List<LongArrow> arrows = new List<LongArrow>();
        /// <summary>
        /// Plotted pairs are drawn after the connection routes every frame, until HideLongPlot
        /// clears them or another plot replaces them.
        /// </summary>
        public List<BoxPair> plotArrows = new List<BoxPair>();

        public ObjectPool pool;
        public Transform master;

        Point emptyPoint = new Point(-1, -1);

        void Start()
        {
            instance = this;
        }

        public void Clear()
        {
            // Returning the pooled objects and emptying the list together keeps the two in step,
            // and LateUpdate then requests new arrows as needed.
            pool.ReturnAll(master);
            arrows.Clear();
        }

        public void PlotLongRoute(List<BoxPair> plots)
        {
            // A null or empty list leaves any route that is already plotted in place.
            if (plots == null || plots.Count == 0)
            {
                return;
            }

            plotArrows.Clear();
            plotArrows.AddRange(plots);
        }

        public void PlotLongRoute(Point from, Point to, List<Mats.Type> mats, Building building)
        {
            // The list is cleared first, so the single pair is always added and exactly one
            // plotted route remains; the types are copied into a new list, so later changes to
            // mats don't reach it.
            plotArrows.Clear();

            BoxPair bp = new BoxPair();
            bp.from = from;
            bp.to = to;
            bp.types = new List<Mats.Type>(mats);
            bp.building = building;

            if (plotArrows.Count < 1)
            {
                plotArrows.Add(bp);
            }
            else
            {
                plotArrows[0] = bp;
            }
        }

        public void HideLongPlot()
        {
            plotArrows.Clear();
        }

        public class BoxPair
        {
            public Point from, to;
            public List<Mats.Type> types;
            public Building building;
            public bool showBox;

            /// <summary>
            /// Compares only the material types and ignores from, to and building. Both lists must
            /// be the same length and each must contain every entry of the other. How often a type
            /// repeats isn't checked, so [A, A, B] and [A, B, B] compare equal.
            /// </summary>
            public static bool Compare(BoxPair a, BoxPair b)
            {
                if (a.types.Count != b.types.Count)
                {
                    return false;
                }

                for (int i = 0; i < a.types.Count; i++)
                {
                    if (!b.types.Contains(a.types[i]))
                    {
                        return false;
                    }
                }

                for (int i = 0; i < b.types.Count; i++)
                {
                    if (!a.types.Contains(b.types[i]))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Finds a pair with the same endpoints and merges the new pair's first type into it, so
        /// one arrow carries every material sent along that link; when a match is found, the caller
        /// drops the new pair.
        /// </summary>
        bool BoxPairInCollection(List<BoxPair> list, BoxPair boxPair)
        {
            foreach (BoxPair bp in list)
            {
                if (bp.from == boxPair.from && bp.to == boxPair.to)
                {
                    bp.types.Add(boxPair.types[0]);
                    return true;
                }
            }

            return false;
        }

        void LateUpdate()
        {
            if (!SimManager.instance.SimIsLoaded())
            {
                return;
            }

            Building[] buildings = BuildingManager.instance.AllBuildingsDepotFunc();
            List<BoxPair> boxPairs = new List<BoxPair>();

            // Connection routes are built only when the overlay state is 0 or 1, and state 0 also
            // shows their boxes; at 2 or above only plotted routes are drawn.
            if (RoutesOverlayButton.isOn < 2)
            {
                foreach (Building building in buildings)
                {
                    StorageBuilding sb = building as StorageBuilding;
                    for (int i = 0; i < sb.connections.Count; i++)
                    {
                        if (sb.storage.enabled[(byte)sb.connections[i].matType])
                        {
                            BoxPair bp = new BoxPair();
                            bp.from = sb.connections[i].building.point;
                            bp.to = sb.connections[i].toPoint;
                            bp.types = new List<Mats.Type>();
                            bp.types.Add(sb.connections[i].matType);
                            bp.building = sb;
                            bp.showBox = (RoutesOverlayButton.isOn == 0);

                            if (!BoxPairInCollection(boxPairs, bp))
                            {
                                boxPairs.Add(bp);
                            }
                        }
                    }
                }
            }

            if (plotArrows != null && plotArrows.Count > 0)
            {
                boxPairs.AddRange(plotArrows);
            }

            for (int i = 0; i < boxPairs.Count; i++)
            {
                if (i >= arrows.Count)
                {
                    GameObject go = pool.Request(master);
                    LongArrow la = go.GetComponent<LongArrow>();
                    arrows.Add(la);
                }

                arrows[i].SetLine(boxPairs[i].from, boxPairs[i].to, boxPairs[i].types, boxPairs[i].building, boxPairs[i].showBox);
                arrows[i].active = true;

                if (GameManager.instance.gameView == GameManager.GameView.orbital)
                {
                    arrows[i].ShowOrbital();
                }
            }

            // Surplus arrows stay pooled under master but are marked inactive, so a later frame
            // with more pairs can reuse them.
            for (int i = arrows.Count - 1; i >= boxPairs.Count; i--)
            {
                arrows[i].active = false;
            }
        }

        public void ShowOrbital()
        {
            if (arrows == null) { return; }
            for (int i = arrows.Count - 1; i >= 0; i--)
            {
                arrows[i].ShowOrbital();
            }
        }
    }
}
