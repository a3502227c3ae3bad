/*
 * Coordinates manifest export and import across two section handlers, one for property groups and
 * one for content types. Export gathers both sections into an ExportManifest stamped with the
 * current UTC time. Import runs the property group handler before the content type handler and
 * joins their errors and outcomes into one read-only result.
 */
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Preview1.Content.Manifests;

internal sealed class ManifestHandler
{
    private readonly IManifestSectionHandler<IPropertyGroup> _propertyGroupHandler;
    private readonly IManifestSectionHandler<IContentType> _contentTypeHandler;

    public ManifestHandler(IManifestSectionHandler<IPropertyGroup> propertyGroupHandler, IManifestSectionHandler<IContentType> contentTypeHandler)
    {
        _propertyGroupHandler = propertyGroupHandler;
        _contentTypeHandler = contentTypeHandler;
    }

    public async Task<IManifest> ExportAsync(ExportManifestOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);

        var export = new ExportManifest
                     {
                         PropertyGroups = (await _propertyGroupHandler.ExportAsync(options, cancellationToken)).ToArray(),
                         ContentTypes = (await _contentTypeHandler.ExportAsync(options, cancellationToken)).ToArray(),
                         LastModified = DateTimeOffset.UtcNow
                     };

        return export;
    }

    public async Task<ImportPackageResult> ImportAsync(
        Models.Manifest manifest,
        ImportManifestOptions options,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(manifest);
        ArgumentNullException.ThrowIfNull(options);

        var errors = new List<ImportPackageMessage>();
        var outcomes = new List<ImportPackageMessage>();

        var importResult = await _propertyGroupHandler.ImportAsync(manifest.PropertyGroups, options, cancellationToken);
        errors.AddRange(importResult.Errors);
        outcomes.AddRange(importResult.Outcomes);

        // This runs whatever errors the property group import reported, so its messages follow
        // those in the combined lists.
        importResult = await _contentTypeHandler.ImportAsync(manifest.ContentTypes, options, cancellationToken);
        errors.AddRange(importResult.Errors);
        outcomes.AddRange(importResult.Outcomes);

        return new ImportPackageResult { Errors = errors.AsReadOnly(), Outcomes = outcomes.AsReadOnly() };
    }

    /// <summary>
    /// Both collections default to empty arrays, so a manifest built without them still exposes
    /// non-null collections.
    /// </summary>
    private class ExportManifest: IManifest
    {
        public DateTimeOffset LastModified { get; set; }
        public IReadOnlyCollection<IContentType> ContentTypes { get; set; } = Array.Empty<IContentType>();
        public IReadOnlyCollection<IPropertyGroup> PropertyGroups { get; set;} = Array.Empty<IPropertyGroup>();
    }
}
