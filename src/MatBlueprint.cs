using System;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// One material kind, at MatManager.blueprints[(int)type].
    /// </summary>
    [Serializable]
    public class MatBlueprint
    {
        public string nameSingular;
        public string namePlural;
        public Sprite icon;
        /// <summary>
        /// Taken from the map's tiles (wood, stone...).
        /// </summary>
        public bool isGatherResource;
        /// <summary>
        /// Ammo and bandages: kept when equipping and dropped last.
        /// </summary>
        public bool isSupply;
        public bool isInDemo;
        /// <summary>
        /// Rounds one item loads (weapons and their ammo mats).
        /// </summary>
        public int ammo;
        public Tech.TechType dependsOnTech;

        public string TranslatedNameSingular()
        {
            return Localize.Translate(nameSingular);
        }

        public string TranslatedNamePlural()
        {
            return Localize.Translate(namePlural);
        }
    }
}
