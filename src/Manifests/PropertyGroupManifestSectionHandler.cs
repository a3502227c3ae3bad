/*
 * Moves property groups between a repository and a manifest's "propertyGroups" section. Export
 * lists groups through the repository and picks the source filter from the export options. Import
 * saves each group in turn and records a failure as error messages instead of stopping. It then
 * adds one summary outcome that counts the groups that succeeded.
 */
using Dalnonix.Cms.Preview1.Content.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Cms.Preview1.Content.Manifests
{
    internal class PropertyGroupManifestSectionHandler : IManifestSectionHandler<IPropertyGroup>
    {
        /// <summary>
        /// Section name put on every error and outcome message this handler creates.
        /// </summary>
        private const string ManifestSectionName = "propertyGroups";

        private readonly IPropertyGroupRepository _repository;

        public PropertyGroupManifestSectionHandler(IPropertyGroupRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        public async Task<IEnumerable<IPropertyGroup>> ExportAsync(ExportManifestOptions options, CancellationToken cancellationToken = default)
        {
            // With IncludeReadOnly the source filter is "*"; otherwise only the "DEFAULT" source
            // is listed.
            var listOptions = new ListPropertyGroupOptions
            {
                Sources = options.IncludeReadOnly ? new[] { "*" } : new[] { "DEFAULT" },
            };

            return await _repository.ListAsync(listOptions, cancellationToken);
        }

        public async Task<ImportPackageResult> ImportAsync(IEnumerable<IPropertyGroup> propertyGroups, ImportManifestOptions options, CancellationToken cancellationToken = default)
        {
            var successCount = 0;
            var errors = new List<ImportPackageMessage>();

            foreach (var group in propertyGroups)
            {
                try
                {
                    // AllowCreate lets the update also insert a group that is not stored yet, so
                    // one call covers new and existing groups.
                    await _repository.UpdateAsync(group.AsWritable(), new UpdatePropertyGroupOptions { AllowCreate = true }, cancellationToken);
                    successCount++;
                }

                catch (InvalidModelException ex) when (ex.Errors.Count > 0)
                {
                    // Each error entry's Value holds several messages; these are flattened so that
                    // every message becomes its own entry tagged with the group key. An exception
                    // with no errors goes to the general handler instead.
                    foreach (var error in ex.Errors.SelectMany(x => x.Value))
                    {
                        errors.Add(new ImportPackageMessage(ManifestSectionName, error, group.Key));
                    }
                }
                catch (Exception ex)
                {
                    errors.Add(new ImportPackageMessage(ManifestSectionName, ex.Message, group.Key));
                }
            }

            var outcomes = new List<ImportPackageMessage>();
            // No success adds no outcome, and one success uses the singular wording; for example,
            // 4 successes give "Successfully imported 4 property groups."
            if (successCount == 1)
            {
                outcomes.Add(new ImportPackageMessage(ManifestSectionName, "Successfully imported 1 property group."));
            }
            else if (successCount > 1)
            {
                outcomes.Add(new ImportPackageMessage(ManifestSectionName, $"Successfully imported {successCount} property groups."));
            }

            return new ImportPackageResult
            {
                Errors = errors,
                Outcomes = outcomes
            };
        }
    }
}
