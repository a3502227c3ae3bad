using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Preview1.Content;

/// <summary>
/// Exports and imports packages: the manifest of property groups and content types, and EPiServer
/// data packages.
/// </summary>
public interface IPackageHandler
{
    /// <summary>Writes the package to the stream; only <see cref="PackageType.Manifest"/> is supported.</summary>
    Task ExportAsync(Stream stream, PackageType packageType, ExportPackageOptions options, CancellationToken cancellationToken = default);

    Task<IManifest> ExportManifestAsync(ExportPackageOptions options, CancellationToken cancellationToken = default);

    /// <summary>Reads a package from the stream and imports it; errors are reported in the result.</summary>
    Task<ImportPackageResult> ImportAsync(Stream stream, PackageType packageType, ImportPackageOptions options, CancellationToken cancellationToken = default);

    Task<ImportPackageResult> ImportManifestAsync(Manifest manifest, ImportPackageOptions options, CancellationToken cancellationToken = default);
}
