using TMPro;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The panel about a building type, shown over a construction icon: its name, what it takes to
    /// build and how many work there.
    /// </summary>
    public class BuildingInfoPanel : MonoBehaviour
    {
        public TextMeshProUGUI title;
        public TextMeshProUGUI description;

        public void Fill(Building.Type type)
        {
            BuildingBlueprint blueprint = BuildingManager.instance.blueprints[(int)type];
            title.text = blueprint.TranslatedNameSingular();

            string s = "";
            int[] mats = blueprint.ConstructionMaterials(null);
            for (int i = 1; i < mats.Length; i++)
            {
                if (mats[i] > 0)
                {
                    s += mats[i] + " " + MatManager.instance.blueprints[i].TranslatedNamePlural() + "\n";
                }
            }
            if (blueprint.workerCapacity > 0)
            {
                s += Localize.Translate("Workers: {0}", blueprint.workerCapacity) + "\n";
            }
            description.text = s;
        }
    }
}
