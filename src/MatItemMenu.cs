using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Brinetor
{
    /// <summary>
    /// One material row of the storage panel: the material's icon and its amount. A row with
    /// nothing to show (none stored, none needed) is hidden.
    /// </summary>
    public class MatItemMenu : MonoBehaviour
    {
        public Image icon;
        public TextMeshProUGUI amountText;

        public void Init(Mats.Type type)
        {
            icon.sprite = MatManager.instance.blueprints[(int)type].icon;
        }

        // Stored amount.
        public void Fill(int amount)
        {
            amountText.text = amount.ToString();
            gameObject.SetActive(amount > 0);
        }

        // Delivered against needed, for a construction site.
        public void Fill(int delivered, int needed)
        {
            amountText.text = delivered + "/" + needed;
            gameObject.SetActive(needed > 0);
        }
    }
}
