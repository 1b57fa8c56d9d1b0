using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Holds the menu windows. While one is open the map takes no commands.
    /// </summary>
    public class UI : MonoBehaviour
    {
        public static UI instance;

        public GameObject loadMenu;
        public GameObject saveMenu;
        public Transform mainMenu;
        public Transform startGameMenu;

        void Awake()
        {
            instance = this;
        }

        public bool AnyMenuWindowOpened()
        {
            return (loadMenu != null && loadMenu.activeSelf)
                || (saveMenu != null && saveMenu.activeSelf)
                || (mainMenu != null && mainMenu.gameObject.activeSelf)
                || (startGameMenu != null && startGameMenu.gameObject.activeSelf);
        }
    }
}
