internal static class PluginVersion 
{
    /// <summary>
    /// Plug-in version, independent of SharedVersion.
    /// </summary>
    public const string Version = "6.9.91.0";
}
