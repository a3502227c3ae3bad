/*
 * Wraps the EPiServer content repository so callers can load content by string key, by a
 * key-plus-locale-plus-version model, or by an EPiServer reference, and can also save, copy, move
 * and delete it. Each load path turns its input into an EPiServer reference and loads it through
 * the content repository. It then filters the result by deletion state, read access and hidden
 * system keys or content types, and returns null when a check fails. Save runs a publish-order
 * check first and turns EPiServer save exceptions into InvalidModelException values that carry API
 * property paths. The nested LoaderOptions class supplies the language rules each load uses.
 */
using EPiServer.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using EPiServer.Framework.Localization;
using EPiServer.Security;

namespace Dalnonix.Cms.Preview1.Content;

internal class EPiContentRepository
{
    /// <summary>
    /// Shared loader options used only by GetItems; it asks for master-language fallback with a
    /// null culture and is built once for the whole type.
    /// </summary>
    private static readonly EPiServer.Core.LoaderOptions MasterFallbackLoaderOptions = new()
    {
        LanguageLoaderOption.FallbackWithMaster(null)
    };

    private readonly EPiServer.Web.IPermanentLinkMapper _permanentLinkMapper;
    private readonly EPiServer.IContentRepository _contentRepository;
    private readonly EPiServer.DataAbstraction.IContentTypeRepository _contentTypeRepository;
    private readonly EPiServer.Security.IContentAccessEvaluator _contentAccessEvaluator;
    private readonly EPiServer.Core.IStatusTransitionEvaluator _statusTransitionEvaluator;
    private readonly EPiServer.Validation.IContextValidationService _validationService;

    public EPiContentRepository(
        EPiServer.Web.IPermanentLinkMapper permanentLinkMapper,
        EPiServer.IContentRepository contentRepository,
        EPiServer.DataAbstraction.IContentTypeRepository contentTypeRepository,
        IContentAccessEvaluator contentAccessEvaluator,
        IStatusTransitionEvaluator statusTransitionEvaluator,
        EPiServer.Validation.IContextValidationService validationService)
    {
        _permanentLinkMapper = permanentLinkMapper ?? throw new ArgumentNullException(nameof(permanentLinkMapper));
        _contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
        _contentTypeRepository = contentTypeRepository ?? throw new ArgumentNullException(nameof(contentTypeRepository));
        _contentAccessEvaluator = contentAccessEvaluator ?? throw new ArgumentNullException(nameof(contentAccessEvaluator));
        _statusTransitionEvaluator = statusTransitionEvaluator ?? throw new ArgumentNullException(nameof(statusTransitionEvaluator));
        _validationService = validationService ?? throw new ArgumentNullException(nameof(validationService));
    }

    /// <summary>
    /// Resolves a string key through the permanent link mapper and always loads the master
    /// language. The checks run in a set order, so a deleted item returns null before access is
    /// tested. A restricted item throws or returns null before its content type is checked, so by
    /// default a restricted item of a hidden type still throws.
    /// </summary>
    public IContent? GetContent(string key, bool resolveVersion = false, bool allowDeleted = false, bool allowHiddenContent = false, bool throwWhenRestricted = true)
    {
        if (string.IsNullOrEmpty(key))
            return null;

        // Keys listed in SystemContent.Hidden are rejected before parsing, so those items are
        // never returned through this overload, whatever allowHiddenContent says.
        if (SystemContent.Hidden.Contains(key))
            return null;

        // A key that does not parse to a Guid gives null rather than an exception.
        if (!Dalnonix.Cms.Preview1.Content.Models.ContentKey.TryParseToGuid(key, out var keyGuid))
            return null;

        // The mapper may have no entry for the Guid, or an entry without a reference; both cases
        // end in null.
        var reference = _permanentLinkMapper.Find(keyGuid)?.ContentReference;
        if (reference is null)
            return null;

        // When a version is requested, the reference is rebuilt from its ID, WorkID and provider
        // with the final constructor flag set to true, leaving the mapper's reference untouched.
        if (resolveVersion)
            reference = new EPiServer.Core.ContentReference(reference.ID, reference.WorkID, reference.ProviderName, true);

        if (_contentRepository.TryGet(reference, LoaderOptions.Master, out IContent content))
        {
            if (!allowDeleted && content.IsDeleted)
                return null;

            // Access is checked at Read level with a null second argument; throwWhenRestricted
            // picks between AccessDeniedException and a silent null.
            if (!_contentAccessEvaluator.HasAccess(content, null, AccessLevel.Read))
            {
                if (throwWhenRestricted)
                    throw new Dalnonix.Cms.Preview1.AccessDeniedException($"Unable to access content item with key '{key}'.");
                else
                    return null; //in some cases we just want to do no-op for restricted content when values are null
            }

            if (!allowHiddenContent)
            {
                // The content type is loaded only to compare its GUID against
                // SystemContentTypes.HiddenContent, which adds one extra lookup per item whenever
                // hidden content is not allowed.
                var contentType = _contentTypeRepository.Load(content.ContentTypeID);
                if (SystemContentTypes.HiddenContent.Contains(contentType.GUID))
                    return null;
            }

            return content;
        }

        return null;
    }

    /// <summary>
    /// Follows the same flow as the string-key overload and adds locale and version handling. The
    /// model's Locale selects the language to load, and its Version, if present, pins a WorkID.
    /// allowFallback decides whether a missing language may come back as another language.
    /// </summary>
    public IContent? GetContent(Dalnonix.Cms.Preview1.Content.Models.ContentReference? reference, bool resolveVersion = false, bool allowDeleted = false, bool allowFallback = false, bool allowHiddenContent = false, bool throwWhenRestricted = true)
    {
        if (Dalnonix.Cms.Preview1.Content.Models.ContentReference.IsNullOrEmpty(reference))
            return null;

        if (SystemContent.Hidden.Contains(reference.Key))
            return null;

        if (!Dalnonix.Cms.Preview1.Content.Models.ContentKey.TryParseToGuid(reference.Key, out Guid keyGuid))
            return null;

        // An unrecognised locale returns null instead of throwing.
        if (!Dalnonix.Cms.CultureInfoHelper.TryGetCulture(reference.Locale, true, out CultureInfo? locale))
            return null;

        var contentReference = _permanentLinkMapper.Find(keyGuid)?.ContentReference;
        if (contentReference is null)
            return null;

        // An explicit version takes precedence over resolveVersion; for example Version "12" sets
        // WorkID to 12, while a non-numeric Version such as "v2" returns null.
        if (reference.HasVersion())
        {
            if (int.TryParse(reference.Version, out var version))
            {
                // Clones before setting WorkID so the reference obtained from the mapper is not
                // altered.
                contentReference = contentReference.CreateWritableClone();
                contentReference.WorkID = version;
            }
            else
                return null;
        }
        else if (resolveVersion)
        {
            contentReference = new EPiServer.Core.ContentReference(contentReference.ID, contentReference.WorkID, contentReference.ProviderName, true);
        }

        // With allowFallback the loader falls back to the master language; otherwise it asks for
        // the specific culture only.
        if (_contentRepository.TryGet(contentReference, LoaderOptions.Get(allowFallback, locale), out IContent content))
        {
            if (!allowDeleted && content.IsDeleted)
                return null;

            if (!_contentAccessEvaluator.HasAccess(content, null, AccessLevel.Read))
            {
                if (throwWhenRestricted)
                    throw new Dalnonix.Cms.Preview1.AccessDeniedException($"Unable to access content item with key '{reference.Key}'.");
                else
                    return null; //in some cases we just want to do no-op for restricted content when values are null
            }

            // When fallback is off and a locale was given, the loaded item's locale must equal the
            // requested one, compared ignoring case, so "en" and "EN" match but a different
            // language returns null.
            if (!allowFallback && reference.HasLocale() && !StringComparer.OrdinalIgnoreCase.Equals(reference.Locale, content.Locale()))
                return null;

            if (!allowHiddenContent)
            {
                var contentType = _contentTypeRepository.Load(content.ContentTypeID);
                if (SystemContentTypes.HiddenContent.Contains(contentType.GUID))
                    return null;
            }

            return content;
        }

        return null;
    }

    /// <summary>
    /// Loads by EPiServer reference with master-language options. Unlike the key-based overloads,
    /// failed read access always returns null here. System items are filtered by formatting the
    /// item's ContentGuid as a key and checking it against SystemContent.Hidden, a check that
    /// allowSystemContent can switch off.
    /// </summary>
    public IContent? GetContent(EPiServer.Core.ContentReference? contentLink, bool allowDeleted = false, bool allowSystemContent = false, bool allowHiddenContent = false)
    {
        if (EPiServer.Core.ContentReference.IsNullOrEmpty(contentLink))
            return null;

        if (_contentRepository.TryGet(contentLink, LoaderOptions.Master, out IContent content))
        {
            // Access is tested first here, before the system and deletion checks.
            if (!_contentAccessEvaluator.HasAccess(content, null, AccessLevel.Read))
                return null;

            if (!allowSystemContent && SystemContent.Hidden.Contains(Dalnonix.Cms.Preview1.Content.Models.ContentKey.FormatAsKey(content.ContentGuid)))
                return null;

            if (!allowDeleted && content.IsDeleted)
                return null;

            if (!allowHiddenContent)
            {
                var contentType = _contentTypeRepository.Load(content.ContentTypeID);
                if (SystemContentTypes.HiddenContent.Contains(contentType.GUID))
                    return null;
            }

            return content;
        }

        return null;
    }

    /// <summary>
    /// Returns null when the parent can't be loaded; otherwise returns the parent's children in the
    /// master language as a filtered sequence.
    /// </summary>
    internal IEnumerable<IContent>? GetChildren(string key, bool allowDeleted = false, bool allowSystemContent = false)
    {
        // The parent is never taken from the wastebasket, may be of a hidden content type, and
        // throws AccessDeniedException when restricted because throwWhenRestricted keeps its
        // default; the allowDeleted argument applies only to the children.
        var parent = GetContent(key, allowDeleted: false, allowHiddenContent: true);
        if (parent is null)
            return null;

        IEnumerable<IContent> children = _contentRepository.GetChildren<IContent>(parent.ContentLink, LoaderOptions.Master);

        // These Where filters are deferred, so the deletion, system and access checks run each
        // time the returned sequence is enumerated, not here.
        if (!allowDeleted)
            children = children.Where(x => !x.IsDeleted);

        // Children are filtered by SystemContent.AllGuids, a different set from the Hidden keys
        // used for single items.
        if (!allowSystemContent)
            children = children.Where(x => !SystemContent.AllGuids.Contains(x.ContentGuid));

        //Remove content that the user does not have access to
        children = children.Where(x => _contentAccessEvaluator.HasAccess(x, null, AccessLevel.Read));

        return children;
    }

    /// <summary>
    /// Batch load with master fallback; no access, deletion or hidden-type filtering is applied to
    /// these items.
    /// </summary>
    internal IEnumerable<IContent> GetItems(IEnumerable<EPiServer.Core.ContentReference> itemReferences)
        => _contentRepository.GetItems(itemReferences, MasterFallbackLoaderOptions);

    /// <summary>
    /// This and the following members forward straight to the content repository without the checks
    /// the load methods apply.
    /// </summary>
    internal void Delete(EPiServer.Core.ContentReference contentLink, bool forceDelete)
        => _contentRepository.Delete(contentLink, forceDelete);

    internal void DeleteLanguageBranch(EPiServer.Core.ContentReference contentLink, string locale, AccessLevel delete)
        => _contentRepository.DeleteLanguageBranch(contentLink, locale, delete);

    internal EPiServer.Core.ContentReference Copy(EPiServer.Core.ContentReference contentLink, EPiServer.Core.ContentReference destinationLink, AccessLevel read, AccessLevel accessLevel, bool keepPublishedStatus)
        => _contentRepository.Copy(contentLink, destinationLink, read, accessLevel, keepPublishedStatus);

    internal EPiServer.Core.ContentReference Move(EPiServer.Core.ContentReference contentLink, EPiServer.Core.ContentReference parentLink)
        => _contentRepository.Move(contentLink, parentLink);

    internal void MoveToWastebasket(EPiServer.Core.ContentReference contentLink)
        => _contentRepository.MoveToWastebasket(contentLink);

    /// <summary>
    /// Saves the content and converts known EPiServer failures into InvalidModelException, whose
    /// property paths carry the "properties." prefix except for route segments.
    /// </summary>
    internal EPiServer.Core.ContentReference Save(IContent internalContent, EPiServer.DataAccess.SaveAction saveAction)
    {
        // Runs before saving, so a non-master publish is rejected while its master version is
        // still waiting to be published.
        ThrowIfPublishingBeforeMasterLanguage(internalContent, saveAction);

        // Finds the rich text property that holds an invalid value by forcing each XhtmlString's
        // fragments to be built. The first property whose parse throws
        // InvalidPropertyValueException gives the name, and an empty string is returned if none
        // throws.
        string? ExtractPropertyName(IContent @is)
        {
            IEnumerable<EPiServer.SpecializedProperties.PropertyXhtmlString> richBodyProperties = @is.Property.OfType<EPiServer.SpecializedProperties.PropertyXhtmlString>();

            foreach (EPiServer.SpecializedProperties.PropertyXhtmlString p in richBodyProperties)
            {
                try
                {
                    _ = p.XhtmlString.Fragments.ToList();
                }
                catch (EPiServer.Core.InvalidPropertyValueException)
                {
                    return p.Name;
                }
            }
            return string.Empty;
        }
        // Maps an EPiServer property name to an API path; for example "PageURLSegment" becomes
        // "RouteSegment" and "Title" becomes "properties.Title".
        string? mapPropertyName(string? internalName) => internalName switch
        {
            "RouteSegment" or "PageURLSegment" => "RouteSegment",
            _ => $"properties.{internalName}"
        };
        try
        {
            return _contentRepository.Save(internalContent, saveAction);
        }
        catch (System.ComponentModel.DataAnnotations.ValidationException ex)
        {
            // The caught exception carries no per-property detail, so the content is validated
            // again and each result is folded into one ModelErrorDictionary. The validation
            // context uses the same save action and the status transition's CreateNewVersion flag.
            var errors = _validationService.Validate(internalContent, new EPiServer.Validation.ContentSaveValidationContext(saveAction, _statusTransitionEvaluator.Evaluate(internalContent, saveAction).CreateNewVersion))
                .Aggregate(new ModelErrorDictionary(),
                (d, v) =>
                {
                    // Each validation result adds its message under the mapped property name.
                    d.Append(mapPropertyName(v.PropertyName), new[] { v.ErrorMessage });
                    return d;
                });

            throw new Dalnonix.Cms.Preview1.InvalidModelException(ex.Message, ex) { Errors = errors };
        }
        // Specific fixes to transform Exceptions into a meaningful response
        catch (NotSupportedException ex) when (ex.Message.StartsWith("Personalization is not supported for property of type ContentAreaItem", StringComparison.Ordinal))
        {
            // Personalization of ContentAreaProperty (single content component item) is not supported, only the multi content
            var singleContentContainerItem = internalContent.Property.OfType<EPiServer.SpecializedProperties.PropertyContentAreaItem>().FirstOrDefault(p => p.Item.AllowedRoles?.Any() is true);
            // The reported property is the first single content area item that has roles set; if
            // none is found, the name part of the path is empty.
            throw new Dalnonix.Cms.Preview1.InvalidModelException($"Personalization is not supported for single content components. Use a list of content components for personalization.", "properties." + singleContentContainerItem?.Name, ex);
        }
        catch (EPiServer.Core.InvalidPropertyValueException e)
        {
            // Re-scans the content to find the failing property, because the exception is reported
            // against a path built from that name.
            var name = ExtractPropertyName(internalContent);

            throw new Dalnonix.Cms.Preview1.InvalidModelException(e.Message, "properties." + name, e);
        }
    }

    /// <summary>
    /// Blocks publishing a non-master language while the master-language version is still pending
    /// publish.
    /// </summary>
    private void ThrowIfPublishingBeforeMasterLanguage(IContent content, EPiServer.DataAccess.SaveAction saveAction)
    {
        // Only publishes of a non-master version are checked; other commands and master-language
        // saves skip the extra load.
        if (saveAction.Command() == EPiServer.DataAccess.SaveAction.Publish && !content.IsMasterLanguage())
        {
            // Getting the master language version of the content and check if it is being published,
            // because if it does it is not possible to publish a none-master language version
            if (_contentRepository.Get<IContent>(content.ContentGuid, EPiServer.Core.LanguageSelector.MasterLanguage()) is EPiServer.Core.IVersionable contentVersion && contentVersion.IsPendingPublish)
                throw new Dalnonix.Cms.Preview1.InvalidResourceOperationException($"The '{content.MasterLanguage()}' locale that contains locale-neutral property information for this content type has not yet been published. The original locale must be published before other locales can be published.");
        }
    }

    /// <summary>
    /// Holds the language rules for loads: Master always reads the master language and is shared,
    /// while Get builds fresh options on every call.
    /// </summary>
    private static class LoaderOptions
    {
        public static readonly EPiServer.Core.LoaderOptions Master = new()
        {
            LanguageLoaderOption.MasterLanguage()
        };

        /// <summary>
        /// For example, Get(true, French) yields master fallback for French, and Get(false, French)
        /// yields French only.
        /// </summary>
        public static EPiServer.Core.LoaderOptions Get(bool fallback, CultureInfo? culture = null)
        {
            if (fallback)
                return new EPiServer.Core.LoaderOptions { LanguageLoaderOption.FallbackWithMaster(culture) };

            return new EPiServer.Core.LoaderOptions { LanguageLoaderOption.Specific(culture) };
        }
    }
}
