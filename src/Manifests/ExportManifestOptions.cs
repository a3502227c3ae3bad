namespace Dalnonix.Cms.Preview1.Content.Manifests;

/// <summary>
/// Options for exporting the manifest.
/// </summary>
/// <param name="IncludeReadOnly">Whether to include read-only elements or not.</param>
internal record ExportManifestOptions(bool IncludeReadOnly = false)
{
    /// <summary>
    /// Default options for exporting the manifest.
    /// </summary>
    public static readonly ExportManifestOptions Default = new ExportManifestOptions();
}
