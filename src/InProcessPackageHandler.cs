/*
 * Exports and imports packages in process, dispatching on PackageType. Export supports only
 * manifests, which the manifest handler builds and the content serializer writes out. Import
 * accepts manifests, which are deserialised and passed to the manifest handler, or EPiServer data
 * packages, which are passed to EpiserverDataPackageHandler. Arguments, stream capabilities,
 * package type and options are validated before any work starts.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using EPiServer.DataAbstraction;
using EPiServer.Enterprise;
using EPiServer.Validation;
using Dalnonix.Cms.Preview1.Content.Manifests;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.Json;

namespace Dalnonix.Cms.Preview1.Content;

internal sealed class InProcessPackageHandler : IPackageHandler
{
    private readonly EpiserverDataPackageHandler _episerverDataHandler;
    private readonly ManifestHandler _manifestHandler;
    private readonly Models.Json.IContentSerializer _contentSerializer;

    public InProcessPackageHandler(ManifestHandler manifestHandler, EpiserverDataPackageHandler episerverDataHandler, Models.Json.IContentSerializer contentSerializer)
    {
        _manifestHandler = manifestHandler ?? throw new ArgumentNullException(nameof(manifestHandler));
        _episerverDataHandler = episerverDataHandler ?? throw new ArgumentNullException(nameof(episerverDataHandler));
        _contentSerializer = contentSerializer ?? throw new ArgumentNullException(nameof(contentSerializer));
    }

    public async Task ExportAsync(Stream stream, PackageType packageType, ExportPackageOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(stream, nameof(stream));
        ArgumentNullException.ThrowIfNull(options, nameof(options));

        // A read-only stream fails early rather than partway through serialization.
        if (!stream.CanWrite)
            throw new NotSupportedException("The stream does not support write operation.");

        ModelValidator.Validate(packageType, null, "packageType");

        // Only Manifest is handled; every other package type throws InvalidModelException naming
        // packageType.
        switch (packageType)
        {
            case var pt when pt == PackageType.Manifest:
                var manifest = await this.ExportManifestAsync(options, cancellationToken);
                // FormatOutput controls whether the written output is indented.
                await _contentSerializer.SerializeAsync(stream, manifest, new ContentSerializerOptions { WriteIndented = options.FormatOutput }, cancellationToken);
                break;

            default:
                throw new InvalidModelException($"The package type '{packageType}' is not supported yet.", nameof(packageType)) { Model = packageType };
        }
    }

    public async Task<IManifest> ExportManifestAsync(ExportPackageOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options, nameof(options));
        // Starts from the default export options and copies only IncludeReadOnly across with a
        // with expression.
        return await _manifestHandler.ExportAsync(ExportManifestOptions.Default with { IncludeReadOnly = options.IncludeReadOnly }, cancellationToken);
    }

    public async Task<ImportPackageResult> ImportAsync(Stream stream, PackageType packageType, ImportPackageOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(stream, nameof(stream));
        ArgumentNullException.ThrowIfNull(options, nameof(options));

        if (!stream.CanRead)
            throw new NotSupportedException("The stream does not support read operation.");

        ModelValidator.Validate(packageType, null, "packageType");
        ModelValidator.Validate(options, null, "options");

        // Unlike export, an unknown package type here returns ImportPackageResult.Empty instead of
        // throwing.
        switch (packageType)
        {
            case var pt when pt == PackageType.Manifest:
                var manifest = await ReadManifestAsync(stream, cancellationToken);
                // ImportManifestAsync validates options again, because it can also be called
                // directly with a manifest.
                return await ImportManifestAsync(manifest, options, cancellationToken);
            case var pt when pt == PackageType.EpiserverData:
                // The data import runs synchronously inside this async method.
                return _episerverDataHandler.Import(stream, options);
            default:
                return ImportPackageResult.Empty;
        }
    }

    public async Task<ImportPackageResult> ImportManifestAsync(Manifest manifest, ImportPackageOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(manifest, nameof(manifest));
        ArgumentNullException.ThrowIfNull(options, nameof(options));

        ModelValidator.Validate(options, null, "options");

        // Only IgnoreDataLossWarnings is carried into the manifest import options; the other
        // fields keep their defaults.
        return await _manifestHandler.ImportAsync(manifest, ImportManifestOptions.Default with { IgnoreDataLossWarnings = options.IgnoreDataLossWarnings }, cancellationToken);
    }

    /// <summary>
    /// A null stream or a null deserialization result both become an empty Manifest, and a
    /// JsonException becomes an InvalidModelException naming the stream.
    /// </summary>
    private async Task<Manifest> ReadManifestAsync(Stream stream, CancellationToken cancellationToken)
    {
        if (stream is null)
            return new Manifest();

        try
        {
            return await _contentSerializer.DeserializeAsync<Manifest>(stream, cancellationToken) ?? new Manifest();
        }
        catch (System.Text.Json.JsonException ex)
        {
            throw new InvalidModelException($"The stream couldn't be deserialized to a content manifest. {ex.Message}", nameof(stream));
        }
    }
}
