using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The hover text of a menu item. originalText is the untranslated text. It draws nothing here.
    /// </summary>
    public class Popup : MonoBehaviour
    {
        public string originalText;

        // Shows the text as given, already translated; it draws nothing here.
        public void SetPopupTextDontTranslate(string text)
        {
        }
    }
}
