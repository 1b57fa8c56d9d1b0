using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
    /// <summary>
    /// One material of the production filter in the construction menu. It draws nothing here.
    /// </summary>
    public class ConstrFilterMatItem : MonoBehaviour
    {
        public Mats.Type type;
        public Image image;
        public Popup popup;

        // Set by ConstructionMenu when a building not yet built touches this material; star shows it.
        public bool showStar;
        public GameObject star;

        // Marks the selected filter; it draws nothing here.
        public void ShowIcon(bool show)
        {
        }
    }
}
