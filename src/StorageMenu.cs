using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Brinetor
{
    /// <summary>
    /// Shows one row per material kind, filled either from a storage container or from a
    /// construction site's delivery progress. Start must run before any Fill call.
    /// </summary>
    public class StorageMenu : MonoBehaviour
    {
        public GameObject matItemPrefab;
        public MatItemMenu[] mats;
        public Transform content;

        // Start is called before the first frame update
        void Start()
        {
            int numOfMatTypes = MatManager.NumOfMatTypes();
            mats = new MatItemMenu[numOfMatTypes];
            // Kind 0 gets no row and mats[0] stays null, so every loop over mats starts at 1.
            for (int i = 1; i < numOfMatTypes; i++)
            {
                GameObject go = Instantiate(matItemPrefab, content);
                MatItemMenu mim = go.GetComponent<MatItemMenu>();
                mim.Init((Mats.Type)i);
                mats[i] = mim;
            }   
        }

        public void Fill(MatContainer matContainer)
        {
            for (int i = 1; i < mats.Length; i++)
            {
                mats[i].Fill(matContainer.NumOfMats(i, MatContainer.MatAmountParam.stored));
            }
        }

        public void Fill(ConstructionSite constructionSite)
        {
            // Each row shows how much has been delivered against how much this building needs at
            // its point.
            BuildingBlueprint blueprint = BuildingManager.instance.blueprints[(int)constructionSite.building.type];
            for (int i = 1; i < mats.Length; i++)
            {
                mats[i].Fill(constructionSite.delivered[i], blueprint.ConstructionMaterials(constructionSite.building.point)[i]);
            }
        }
    }

}
