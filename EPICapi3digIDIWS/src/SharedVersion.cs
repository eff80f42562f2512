using System.Runtime.CompilerServices;
using System.Security.Permissions;

internal static class SharedVersion
{
    /// <summary>
    /// Shared components version, kept separate from the plug-in's own version.
    /// </summary>
    public const string Version = "1.0.8.0";

    public const string ProductName = "FENVOZO Shared Components";
    public const string ProductNameEPIBuilder = "EPI Builder";
    public const string CompanyName = "CalveRio Systems, Inc.";
    public const string Copyright = "Copyright © 2008-2014 CalveRio Systems, Inc.";
    public const string Trademark = "";
    public const string TrademarkEPIBuilder =
        "EPI Builder is a trademark of CalveRio Systems, Inc.";

    public const string BuildConfiguration = "Release";
}
