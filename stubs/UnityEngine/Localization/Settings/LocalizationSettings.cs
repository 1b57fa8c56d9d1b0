// Stand-in for the Unity engine's localization package: LocalizationSettings, the project's language settings.
namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
    }
}
