// Stand-in for the Unity engine's localization package: LocalizedString, a reference to a translated text.
namespace UnityEngine.Localization
{
    public class LocalizedString
    {
    }
}
