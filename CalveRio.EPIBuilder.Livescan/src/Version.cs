/*
 * Holds compile-time version and product constants, and the assembly attribute takes its version
 * number from LivescanUtilsVersion.Version.
 */
using System;

[assembly: System.Reflection.AssemblyVersion(LivescanUtilsVersion.Version)]

internal static class LivescanUtilsVersion
{
    /// <summary>
    /// This must stay a const string, because attribute arguments have to be compile-time
    /// constants.
    /// </summary>
    public const String Version = "6.9.89.0";
}
/// <summary>
/// Being internal, these constants are visible only inside this assembly.
/// </summary>
internal static class SharedVersion
{
    public const String Version = "1.0.8.0";
    public const String ProductName = "FENVOZO Shared Components";
    // EPI Builder version data
    public const String ProductNameEPIBuilder = "EPI Builder";
    public const String CompanyName = "CalveRio Systems, Inc.";
    public const String Copyright = "Copyright © 2008-2014 CalveRio Systems, Inc.";
    public const String Trademark = "";
    public const String TrademarkEPIBuilder = "EPI Builder is a trademark of CalveRio Systems, Inc.";
    public const String BuildConfiguration = "Release";
}
