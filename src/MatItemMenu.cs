using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Brinetor
{
    /// <summary>
    /// One material row of the storage panel: the material's icon and its amount, and the buttons
    /// for the selected storage's settings and routes of that material. A row with nothing to show
    /// (none stored and not allowed in the storage, none needed at a site) is hidden.
    /// </summary>
    public class MatItemMenu : MonoBehaviour
    {
        public Image icon;
        public TextMeshProUGUI amountText;
        public Mats.Type type;

        public void Init(Mats.Type type)
        {
            this.type = type;
            icon.sprite = MatManager.instance.blueprints[(int)type].icon;
        }

        // Stored amount. The row also shows while the selected storage's blueprint lets it hold
        // the mat, so it can be allowed again, limited or routed before any is stored.
        public void Fill(int amount)
        {
            amountText.text = amount.ToString();
            BuildingBlueprint.StorageDefaults[] defaults = Selected().GetBlueprint().storageDefaultValues;
            gameObject.SetActive(amount > 0 || ((int)type < defaults.Length && defaults[(int)type].allowed));
        }

        // Delivered against needed, for a construction site.
        public void Fill(int delivered, int needed)
        {
            amountText.text = delivered + "/" + needed;
            gameObject.SetActive(needed > 0);
        }

        /// <summary>
        /// Allows the mat in the selected storage if forbidden, forbids it if allowed (what is
        /// stored of a forbidden mat is carried out).
        /// </summary>
        public void ToggleAllowed()
        {
            MatContainer storage = Selected().storage;
            storage.enabled[(int)type] = !storage.enabled[(int)type];
        }

        /// <summary>
        /// Raises the mat's limit in the selected storage by amount, or lowers it (not below 0).
        /// </summary>
        public void ChangeLimit(int amount)
        {
            MatContainer storage = Selected().storage;
            storage.ForceLimit((int)type, storage.GetLimit(type) + amount);
        }

        /// <summary>
        /// Starts choosing the target storage of a route for this mat from the selected storage.
        /// </summary>
        public void StartRoute()
        {
            GetComponentInParent<StorageMenu>().StartRoute(type);
        }

        static StorageBuilding Selected()
        {
            return Select.instance.selectedBuilding as StorageBuilding;
        }
    }
}
