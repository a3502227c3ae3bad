/*
 * Builds content type save options that allow minor version upgrades and downgrades, or major ones
 * when data loss warnings are ignored, and always auto-increment the version.
 */
using EPiServer.DataAbstraction;

namespace Dalnonix.Cms.Preview1.Content;

internal static class ContentTypeSaveOptionsFactory
{
    public static ContentTypeSaveOptions CreateOptions(bool ignoreDataLossWarnings = false)
    {
        return new ContentTypeSaveOptions
        {
            AllowedUpgrades = ignoreDataLossWarnings
                ? VersionComponent.Major
                : VersionComponent.Minor,
            AllowedDowngrades = ignoreDataLossWarnings
                ? VersionComponent.Major
                : VersionComponent.Minor,
            AutoIncrementVersion = true
        };
    }
}
