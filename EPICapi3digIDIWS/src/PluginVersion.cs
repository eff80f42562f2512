/*
 * Sets the assembly version from a constant and exposes internal members to the test assembly.
 */
[assembly: System.Reflection.AssemblyVersion(PluginVersion.Version)]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

internal static class PluginVersion 
{
    public const string Version = "6.9.91.0";
}
