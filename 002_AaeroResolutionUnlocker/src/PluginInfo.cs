/// <summary>
/// Constants that name and version the plugin; the GUID also identifies its Harmony instance.
/// </summary>
internal static class PluginInfo
{
    public const string PluginGUID = "welvinor.AaeroResolutionUnlocker";
    public const string PluginName = "AaeroResolutionUnlocker";
    public const string PluginVersion = "1.0.0";
}
