/*
 * Contract for one manifest section holding items of type T: export reads the items out, and
 * import writes them back and reports the results.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace Dalnonix.Cms.Preview1.Content.Manifests
{
    internal interface IManifestSectionHandler<T>
    {
        Task<IEnumerable<T>> ExportAsync(ExportManifestOptions options, CancellationToken cancellationToken = default);

        Task<ImportPackageResult> ImportAsync(IEnumerable<T> section, ImportManifestOptions options, CancellationToken cancellationToken = default);
    }
}
