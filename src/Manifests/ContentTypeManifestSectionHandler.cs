/*
 * Exports content types from the repository and imports a batch of them in dependency order.
 * ImportAsync first checks the batch against the stored types with ContentTypeDependencySorter. If
 * that fails, nothing is written and only the dependency messages are returned. Otherwise each
 * type is written in sorted order, a failure is recorded for that type without stopping the rest,
 * and the number of successes is reported as an outcome.
 */
using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Preview1.Content.Manifests;

internal class ContentTypeManifestSectionHandler : IManifestSectionHandler<IContentType>
{
    private const string ManifestSectionName = "contentTypes";
    private readonly IContentTypeRepository _repository;

    public ContentTypeManifestSectionHandler(IContentTypeRepository repository)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
    }

    public async Task<IEnumerable<IContentType>> ExportAsync(ExportManifestOptions options, CancellationToken cancellationToken = default)
    {
        // IncludeReadOnly widens the Sources filter from "DEFAULT" to "*"; the listing is a single
        // call with a page size of 10,000.
        return await _repository
                     .ListAsync(new ListContentTypeOptions() {
                                    PageSize = 10_000,
                                    Sources = options.IncludeReadOnly
                                                  ? new[] { "*" }
                                                  : new[] { "DEFAULT" }
                                }, cancellationToken);
    }

    public async Task<ImportPackageResult> ImportAsync(IEnumerable<IContentType> contentTypes, ImportManifestOptions options, CancellationToken cancellationToken = default)
    {
        var errors = new List<ImportPackageMessage>();
        try
        {
            // Passing the stored types lets references to them count as already resolved.
            var existingTypes = await _repository.ListAsync(cancellationToken);
            contentTypes = ContentTypeDependencySorter.SortAndVerify(contentTypes, existingTypes);
        }
        catch (InvalidDependencyException ex)
        {
            foreach (var msg in ex.Details)
            {
                errors.Add(new ImportPackageMessage(ManifestSectionName, msg));
            }

            return new ImportPackageResult { Errors = errors };
        }

        var successCount = 0;
        foreach (var contentType in contentTypes)
        {
            try
            {
                // AllowCreate lets this call add types that are not stored yet. Because the list
                // is sorted, each type is attempted only after the incoming types it refers to.
                await _repository.UpdateAsync(contentType.AsWritable(),
                                              new UpdateContentTypeOptions(false, false) {
                                                  AllowCreate = true,
                                                  IgnoreDataLossWarnings = options.IgnoreDataLossWarnings,
                                              },
                                              cancellationToken);
                successCount++;
            }
            catch (InvalidModelException ime) when(ime.Errors.Count > 0)
            {
                // Each group of model errors is flattened into one message per entry, tagged with
                // the type's key; any other exception contributes its Message instead.
                foreach (var message in ime.Errors.SelectMany(x => x.Value))
                {
                    errors.Add(new ImportPackageMessage(ManifestSectionName, message, contentType.Key));
                }
            }
            catch (Exception e)
            {
                errors.Add(new ImportPackageMessage(ManifestSectionName, e.Message, contentType.Key));
            }
        }

        var outcomes = new List<ImportPackageMessage>();
        // Zero successes produce no outcome message.
        if (successCount == 1)
        {
            outcomes.Add(new ImportPackageMessage(ManifestSectionName, $"Successfully imported 1 content type."));
        }
        else if (successCount > 1)
        {
            outcomes.Add(new ImportPackageMessage(ManifestSectionName, $"Successfully imported {successCount} content types."));
        }

        return new ImportPackageResult { Errors = errors, Outcomes = outcomes };
    }
}
