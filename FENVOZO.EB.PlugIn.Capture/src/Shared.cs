/*
 * Holds product, trademark and version strings as compile-time constants, and stamps the assembly
 * version from the custom action's own constant rather than the shared one.
 */
using System.Reflection;

#region AssemblyVersionAttribute
[assembly: AssemblyVersion(CustomActionVersion.Version)]
#endregion

#region shared version
internal static class SharedVersion
{
    public const string Version = "1.0.8.0";
    public const string ProductName = "FENVOZO Shared Components";
    public const string ProductNameEPIBuilder = "EPI Builder";
    public const string CompanyName = "CalveRio Systems, Inc.";
    public const string Copyright = "Copyright © 2008-2014 CalveRio Systems, Inc.";
    public const string Trademark = "";
    public const string TrademarkEPIBuilder = "EPI Builder is a trademark of CalveRio Systems, Inc.";

    public const string BuildConfiguration = "Release";
}
#endregion

#region custom action version
/// <summary>
/// The assembly version attribute reads its value from here, so editing this constant changes the
/// built assembly's version; it must stay const to be usable in an attribute.
/// </summary>
internal static class CustomActionVersion
{
    public const string Version = "1.0.2.0";
}
#endregion
