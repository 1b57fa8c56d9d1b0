using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// One material row of the storage panel. It draws nothing here.
    /// </summary>
    public class MatItemMenu : MonoBehaviour
    {
        Mats.Type type;
        int amount;
        // How many a construction site needs; -1 for a storage row.
        int needed = -1;

        public void Init(Mats.Type type)
        {
            this.type = type;
        }

        // Stored amount.
        public void Fill(int amount)
        {
            this.amount = amount;
            needed = -1;
        }

        // Delivered against needed, for a construction site.
        public void Fill(int delivered, int needed)
        {
            amount = delivered;
            this.needed = needed;
        }
    }
}
