namespace Dalnonix.Cms.Preview1.Content.Manifests
{
    /// <summary>
    /// Configures the import behaviour when using <see cref="Manifest.ImportAsync"/>
    /// </summary>
    /// <param name="IgnoreDataLossWarnings">Ignore warnings that properties might change type and therefore will be cleared</param>
    internal record ImportManifestOptions(bool IgnoreDataLossWarnings = false)
    {
        /// <summary>
        /// Shared instance with data-loss warnings left on; records compare by value, so it equals
        /// any fresh default instance.
        /// </summary>
        public static readonly ImportManifestOptions Default = new ImportManifestOptions();
    }
}
