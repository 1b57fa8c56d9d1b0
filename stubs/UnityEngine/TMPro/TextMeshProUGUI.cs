// Stand-in for the Unity engine's text package: TMP_Text and TextMeshProUGUI, UI text that holds its string.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
