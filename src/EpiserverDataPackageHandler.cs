/*
 * Imports an EPiServer data package into a container chosen by key. It turns the importer's
 * transfer log and status counts into an ImportPackageResult. The container key is mapped to an
 * internal reference first, and an unknown key returns an error result without importing. Import
 * options come from the API options, and importer errors about disallowed content type changes are
 * rewritten into a message that points to the ignoreDataLossWarnings option.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EPiServer.Core;
using EPiServer.Core.Transfer;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Enterprise;
using EPiServer.Framework.Blobs;
using EPiServer.Security;
using EPiServer.Web;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.Json;
using ModelExportOptions = Dalnonix.Cms.Preview1.Content.Models.ExportOptions;

namespace Dalnonix.Cms.Preview1.Content;

internal sealed class EpiserverDataPackageHandler
{
    private readonly IDataImporter _epiImporter;
    private readonly ModelMapping.ContentReferenceMapper _referenceMapper;

    public EpiserverDataPackageHandler(IDataImporter epiImporter, ModelMapping.ContentReferenceMapper referenceMapper)
    {
        _epiImporter = epiImporter ?? throw new ArgumentNullException(nameof(epiImporter));
        _referenceMapper = referenceMapper ?? throw new ArgumentNullException(nameof(referenceMapper));
    }

    public ImportPackageResult Import(System.IO.Stream stream, ImportPackageOptions options)
    {
        // A blank or whitespace Container falls back to this fixed key.
        string container = string.IsNullOrWhiteSpace(options.Container) ? "43f936c99b234ea397b261c538ad07c9" : options.Container; //global asset folder root guid

        var containerReference = _referenceMapper.MapToInternal(container);
        if (EPiServer.Core.ContentReference.IsNullOrEmpty(containerReference))
            return ImportPackageResult.FromError($"Unable to find a content item with the key '{options.Container}'.", string.Empty, nameof(options.Container));

        // KeepIdentity follows OverwriteExistingContentItems and content names are made unique. A
        // non-empty Locale becomes a CultureInfo, which throws CultureNotFoundException for a name
        // .NET does not recognise.
        var importOptions = new EPiServer.Enterprise.ImportOptions
        {
            KeepIdentity = options.OverwriteExistingContentItems,
            ContentTypeSaveOptions = ContentTypeSaveOptionsFactory.CreateOptions(options.IgnoreDataLossWarnings),
            SelectedLanguage = !string.IsNullOrEmpty(options.Locale) ? new CultureInfo(options.Locale) : null,
            EnsureContentNameUniqueness = true
        };

        // Runs synchronously; the counts below are read from the importer's Status, so they must
        // be read after this call returns.
        ITransferLog transferLog = _epiImporter.Import(stream, containerReference, importOptions);

        // The outcomes report content types, tab definitions as property groups, and
        // information-log entries for save actions as the content count.
        var message = new ImportPackageResult
        {
            Errors = transferLog.Errors.Select(e => MapErrorToImportPackageMessage(e)).ToList(),
            Warnings = transferLog.Warnings.Select(e => new ImportPackageMessage(e)).ToList(),
            Outcomes = new List<ImportPackageMessage>
            {
                new ImportPackageMessage("contentTypes", $"Successfully import {_epiImporter.Status.ContentTypes.Count} content type(s)."),
                new ImportPackageMessage("propertyGroups", $"Successfully import {_epiImporter.Status.TabDefinitions.Count} property group(s)."),
                new ImportPackageMessage("content", $"Successfully import {_epiImporter.Status.Log.Status.GetInformationLog(EPiServer.Util.StatusInfo.StatusInfoAction.Save).Count} content(s).")
            }
        };
        return message;
    }

    private static ImportPackageMessage MapErrorToImportPackageMessage(string error)
    {
        // The match is by substring, so the text may appear anywhere in the importer's error; any
        // other error passes through unchanged.
        if (error.Contains("The version transition is not allowed with the provided content type save options"))
            return new ImportPackageMessage("contentTypes", "The changes in the importing package are considered breaking and could potentially result in data loss. Use the 'ignoreDataLossWarnings' option to apply the changes anyway.");

        return new ImportPackageMessage(error);
    }
}
