/*
 * Serves the content repository API in-process on top of EPiServer content storage. Public methods
 * check their arguments, load internal content through the EPiServer wrappers, and convert between
 * public models and internal IContent using the mapper classes. Create and update calls share one
 * pipeline: validate the model, load and check the existing item, map the public model onto a
 * writable clone, and resolve the requested status with EvaluateVersionStatus. That status becomes
 * a SaveAction through MapStatusToSaveAction, and after saving, the stored item is reloaded by the
 * returned link before being mapped back. Many methods screen system content keys, either
 * reporting them as missing or rejecting them as read-only.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Security;
using EPiServer.Web.Routing;
using Dalnonix.Cms.Preview1.Content.ModelMapping;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Problems;
using System.Globalization;
using System.Runtime.CompilerServices;
using ContentReference = Dalnonix.Cms.Preview1.Content.Models.ContentReference;
using VersionStatus = Dalnonix.Cms.Preview1.Content.Models.VersionStatus;

namespace Dalnonix.Cms.Preview1.Content;

/// <summary>
/// Each method completes synchronously and returns an already finished Task.
/// </summary>
internal class InProcessContentRepository : IContentRepository
{
    /// <summary>
    /// Lists and deletes individual versions. ListInternal pages through it, and DeleteVersion
    /// removes single non-published versions with it.
    /// </summary>
    private readonly IContentVersionRepository _epiVersionRepository;
    /// <summary>
    /// Looks up the container an item lived in before it was moved to the wastebasket.
    /// UndeleteAsync and CopyAsync use it to find the original location.
    /// </summary>
    private readonly IParentRestoreRepository _parentRestoreRepository;
    /// <summary>
    /// Wraps the metadata save in UpdateMetadataAsync so the save runs inside a transaction.
    /// </summary>
    private readonly TransactionScope _transactionScope;
    private readonly ContentMetadataMapper _metadataMapper;
    private readonly ContentItemMapper _itemMapper;
    private readonly ContentTypeMapper _contentTypeMapper;
    private readonly ContentReferenceMapper _contentReferenceMapper;
    /// <summary>
    /// Supplies the ancestor chain that GetPathAsync walks from the item upward.
    /// </summary>
    private readonly AncestorReferencesLoader _ancestorReferenceLoader;
    /// <summary>
    /// Handles every load, save, move, copy and delete of internal content in this class.
    /// </summary>
    private readonly EPiContentRepository _epiContentRepository;
    private readonly EPiContentTypeLoader _epiContentTypeLoader;
    /// <summary>
    /// Finds the asset folder of an item. ListAssetsAsync lists that folder's children.
    /// </summary>
    private readonly ContentAssetHelper _contentAssetHelper;

    /// <summary>
    /// Every dependency is required. A null argument throws ArgumentNullException at construction
    /// rather than failing later inside a request.
    /// </summary>
    public InProcessContentRepository(
        IContentVersionRepository epiVersionRepository,
        IParentRestoreRepository parentRestoreRepository,
        TransactionScope transactionScope,
        ContentMetadataMapper metadataMapper,
        ContentItemMapper itemMapper,
        ContentTypeMapper contentTypeMapper,
        ContentReferenceMapper contentReferenceMapper,
        AncestorReferencesLoader ancestorReferenceLoader,
        EPiContentRepository epiContentRepository,
        EPiContentTypeLoader epiContentTypeLoader,
        ContentAssetHelper contentAssetHelper)
    {
        _epiVersionRepository = epiVersionRepository ?? throw new ArgumentNullException(nameof(epiVersionRepository));
        _parentRestoreRepository = parentRestoreRepository ?? throw new ArgumentNullException(nameof(parentRestoreRepository));
        _transactionScope = transactionScope ?? throw new ArgumentNullException(nameof(transactionScope));
        _metadataMapper = metadataMapper ?? throw new ArgumentNullException(nameof(metadataMapper));
        _itemMapper = itemMapper ?? throw new ArgumentNullException(nameof(itemMapper));
        _contentTypeMapper = contentTypeMapper ?? throw new ArgumentNullException(nameof(contentTypeMapper));
        _contentReferenceMapper = contentReferenceMapper ?? throw new ArgumentNullException(nameof(contentReferenceMapper));
        _ancestorReferenceLoader = ancestorReferenceLoader ?? throw new ArgumentNullException(nameof(ancestorReferenceLoader));
        _epiContentRepository = epiContentRepository ?? throw new ArgumentNullException(nameof(epiContentRepository));
        _epiContentTypeLoader = epiContentTypeLoader ?? throw new ArgumentNullException(nameof(epiContentTypeLoader));
        _contentAssetHelper = contentAssetHelper ?? throw new ArgumentNullException(nameof(contentAssetHelper));
    }

    #region Methods

    /// <summary>
    /// Reports whether an item can be addressed. Hidden system keys never exist, and a versioned
    /// reference to any system key never exists, because system items are only reachable without a
    /// version.
    /// </summary>
    public Task<bool> ExistsAsync(ContentReference reference, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(reference);

        if (SystemContent.Hidden.Contains(reference.Key))
        {
            return Task.FromResult(false);
        }

        if (SystemContent.AllKeys.Contains(reference.Key)
            && reference.HasVersion())
        {
            return Task.FromResult(false);
        }

        // Only the null or non-null result matters here. The loaded content is not mapped or
        // returned.
        var internalContent = _epiContentRepository.GetContent(reference, false, false, false, false, false);
        if (internalContent is null)
        {
            return Task.FromResult(false);
        }

        return Task.FromResult(true);
    }

    /// <summary>
    /// Any system key returns null before storage is touched, so callers cannot read system items
    /// through this method.
    /// </summary>
    public Task<IContentItem?> GetAsync(ContentReference reference, GetContentOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(reference);
        ArgumentNullException.ThrowIfNull(options);

        if (SystemContent.AllKeys.Contains(reference.Key))
        {
            return Task.FromResult<IContentItem?>(null);
        }

        var internalContent = _epiContentRepository.GetContent(reference, true, false, false, false, true);

        if (internalContent is not null)
        {
            return Task.FromResult<IContentItem?>(_itemMapper.MapToPublic(internalContent));
        }

        return Task.FromResult<IContentItem?>(null);
    }

    /// <summary>
    /// Unlike GetAsync, this method does not screen system keys. options.AllowDeleted decides
    /// whether the lookup may also return items in the wastebasket.
    /// </summary>
    public Task<IContentMetadata?> GetMetadataAsync(string key, GetContentMetadataOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(options);

        var internalContent = _epiContentRepository.GetContent(key, false, options.AllowDeleted, false, true);

        if (internalContent is not null)
        {
            return Task.FromResult<IContentMetadata?>(_metadataMapper.MapToPublic(internalContent));
        }

        return Task.FromResult<IContentMetadata?>(null);
    }

    /// <summary>
    /// Lists versions across all items. Passing a null key to ListInternal leaves the version
    /// filter without a content link.
    /// </summary>
    public Task<IPagedEnumerable<IContentItem>> ListVersionsAsync(ListContentOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);
        Guard.VerifyListOptions(options);

        var response = ListInternal(null, options);

        return Task.FromResult(response);
    }

    /// <summary>
    /// Lists the versions of one item. An unknown key throws ResourceNotFoundException, while a
    /// restricted system key yields an empty page.
    /// </summary>
    public Task<IPagedEnumerable<IContentItem>> ListVersionsAsync(string key, ListContentOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(options);
        Guard.VerifyListOptions(options);

        var response = ListInternal(key, options);

        return Task.FromResult(response);
    }

    /// <summary>
    /// Builds a VersionFilter and fetches one page of versions from the version repository. It then
    /// loads the content for those versions, drops system items and, when the invariant culture is
    /// not requested, non-localized items, and maps the rest to public items.
    /// </summary>
    private IPagedEnumerable<IContentItem> ListInternal(string? key, ListContentOptions options)
    {
        EPiServer.Core.ContentReference? contentLink = null;

        if (key is not null)
        {
            if (SystemContent.Restricted.Contains(key)) { return PagedEnumerable.Empty<IContentItem>(); }

            var epiContent = _epiContentRepository.GetContent(key, false, false, false, true)
                  ?? throw new ResourceNotFoundException($"Unable to find content item with key '{key}'.");

            // The link is stripped of its version so the filter matches every version of the item,
            // not only the one the lookup happened to return.
            contentLink = epiContent.ContentLink.ToReferenceWithoutVersion();
        }

        // A false result means none of the requested locales could be resolved. An empty page is
        // returned instead of an unfiltered list.
        if (!TryMapVersionFilter(contentLink, options, out var epiFilter)) { return PagedEnumerable.Empty<IContentItem>(); }

        // The skip count is PageIndex times PageSize. For example, page index 2 with page size 20
        // skips 40 versions and takes the next 20.
        var versions = _epiVersionRepository.List(
            epiFilter,
            options.PageIndex * options.PageSize,
            options.PageSize,
            out int totalCount);

        // Non-localized items are kept when no language filter exists or when the neutral locale
        // was requested, which TryMapVersionFilter maps to the invariant culture.
        var shouldIncludeNonLocalizable = epiFilter.Languages == null || epiFilter.Languages.Contains(CultureInfo.InvariantCulture);

        var filteredItems = _epiContentRepository.GetItems(versions.Select(x => x.ContentLink))
            .Where(x => !SystemContent.AllGuids.Contains(x.ContentGuid)) // Don't map "system content" items
            .Where(x => shouldIncludeNonLocalizable || x.Locale().Length > 0) // Only map localizable items when masterLanguage isn't specifically requested
            .Select(x => _itemMapper.MapToPublic(x));

        return PagedEnumerable.Create(
            filteredItems,
            options.PageIndex,
            options.PageSize,
            totalCount);
    }

    /// <summary>
    /// Creates a brand-new item. The key must be present and not hidden, and the version must be
    /// empty because the store assigns versions.
    /// </summary>
    public Task<IContentItem> CreateAsync(ContentItem content, CreateContentOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(content);
        ArgumentNullException.ThrowIfNull(options);

        ThrowIfKeyIsEmpty(content.Key, nameof(content.Key), content);
        if (SystemContent.Hidden.Contains(content.Key))
        {
            throw new InvalidModelException($"The provided key '{content.Key}' is reserved for system use.", nameof(content.Key)) { Model = content };
        }
        if (!string.IsNullOrEmpty(content.Version))
        {
            throw new InvalidModelException("A version should not be provided when creating a new content item.", nameof(content.Version)) { Model = content };
        }

        ModelValidator.Validate(content);

        // The lookup can return deleted items, so the conflict check distinguishes a key still in
        // the wastebasket, which must be undeleted, from a live duplicate.
        var existingContent = _epiContentRepository.GetContent(content.GetReference(), false, true, true, false, true);
        if (existingContent is not null)
        {
            if (existingContent.IsDeleted)
            {
                throw new ConflictingResourceException($"The content item with key '{content.Key}' has been deleted and must be undeleted rather than recreated to be restored.");
            }
            else
            {
                throw new ConflictingResourceException($"A content item with the key '{content.Key}' already exists.");
            }
        }

        // The null existing content and the two false flags tell the mapper to build a fresh
        // internal item rather than patch an existing one.
        var internalContent = _itemMapper.MapToInternal(content, new ContentItemMapper.MappingContext(options.SkipValidation, null, false, false));

        // allowDefault is true, so an unset status becomes Draft for versionable content.
        // Non-versionable content always resolves to Published. The resolved status is written
        // back onto the input model.
        content.Status = EvaluateVersionStatus(content.Status, content.DelayPublishUntil, internalContent, content.Key, true, content, nameof(content.Status), nameof(content.DelayPublishUntil));
        var action = MapStatusToSaveAction(content.Status, internalContent.IsVersionable(), options.SkipValidation);
        var itemLink = _epiContentRepository.Save(internalContent, action);

        // The item is reloaded by the link that Save returned, so the response reflects the stored
        // state rather than the submitted model.
        return Task.FromResult(_itemMapper.MapToPublic(_epiContentRepository.GetContent(itemLink, false, false, false)));
    }

    /// <summary>
    /// Adds a new version to an existing item, starting from a writable clone of the version found
    /// by the reference.
    /// </summary>
    public Task<IContentItem> CreateVersionAsync(ContentItem content, CreateVersionOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(content);
        ArgumentNullException.ThrowIfNull(options);

        ThrowIfKeyIsEmpty(content.Key, nameof(content.Key), content);
        ThrowForRestrictedSystemContent(content.Key);

        ModelValidator.Validate(content);

        var existingContent = _epiContentRepository.GetContent(content.GetReference(), false, true, true, false, true);
        // When the referenced version is missing, a second lookup by key alone separates a stale
        // version identifier (InvalidResourceOperationException) from an item that does not exist
        // at all (ResourceNotFoundException).
        if (existingContent is null)
        {
            // There are no version with this key, but maybe an old version identifier was retained and should be reused?
            if (!string.IsNullOrEmpty(content.Version))
            {
                existingContent = _epiContentRepository.GetContent(content.Key, false, true, false, true);
                if (existingContent is not null)
                {
                    ThrowIfDeleted(existingContent, content.Key);
                    throw new InvalidResourceOperationException($"Unable to create a new version of content with key '{content.Key}' based on version '{content.Version}' as it could not be found. Please note that the version identifier may be omitted when creating a new content version.");
                }
            }
            throw new ResourceNotFoundException($"Unable to find content item with key '{content.Key}'.");
        }

        ThrowIfDeleted(existingContent, content.Key);
        // Non-versionable content types keep a single version, so asking for another one is
        // rejected. The error message includes the public content type id.
        if (!existingContent.IsVersionable())
        {
            var contentTypeId = _contentTypeMapper.MapToPublic(existingContent.ContentTypeID);
            throw new InvalidResourceOperationException($"Unable to create new version for content with key '{content.Key}'. This content is an instance of a content type '{contentTypeId}' that only support a single version.");
        }
        // A locale is accepted only if the existing item is localizable or can otherwise return a
        // locale.
        if (!string.IsNullOrEmpty(content.Locale) && !existingContent.IsLocalizable() && !existingContent.CanReturnLocale())
        {
            throw new InvalidModelException("A locale should not be provided when creating content of a non-localized content type.", nameof(content.Locale)) { Model = content };
        }

        // Loaded content may be read-only. The writable clone gives the mapper a mutable base to
        // copy existing values from.
        var existingContentClone = existingContent.CreateWritableClone();
        var internalContent = _itemMapper.MapToInternal(
            content,
            new ContentItemMapper.MappingContext(options.SkipValidation, existingContentClone, true, false));

        content.Status = EvaluateVersionStatus(content.Status, content.DelayPublishUntil, internalContent, content.Key, true, content, nameof(content.Status), nameof(content.DelayPublishUntil));
        // ForceNewVersion is always OR-ed in, so the save creates a version instead of overwriting
        // the loaded one, unless the content turns out non-versionable.
        var action = MapStatusToSaveAction(content.Status, internalContent.IsVersionable(), options.SkipValidation, SaveAction.ForceNewVersion);
        var itemLink = _epiContentRepository.Save(internalContent, action);

        return Task.FromResult(_itemMapper.MapToPublic(_epiContentRepository.GetContent(itemLink, false, false, false)));
    }

    /// <summary>
    /// Patches metadata such as placement or naming on the latest content of a key. Items in the
    /// wastebasket cannot be modified.
    /// </summary>
    public Task<IContentMetadata> UpdateMetadataAsync(ContentMetadata metadata, UpdateContentMetadataOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(metadata);
        ArgumentNullException.ThrowIfNull(options);

        ThrowIfKeyIsEmpty(metadata.Key, nameof(metadata.Key), metadata);
        ThrowForRestrictedSystemContent(metadata.Key);

        ModelValidator.Validate(metadata);

        // Load underlying content and validate in-parameters
        var existingContent = _epiContentRepository.GetContent(metadata.Key, false, true, false, true);
        if (existingContent is null)
        {
            throw new ResourceNotFoundException($"Unable to find content item with key '{metadata.Key}'.");
        }
        if (existingContent.IsDeleted)
        {
            throw new InvalidResourceOperationException($"The content item with key '{metadata.Key}' has been deleted and can therefore not be modified.");
        }

        // Apply modifications
        var patchedContent = _metadataMapper.MapToInternal(metadata, existingContent.CreateWritableClone());

        // Save the modifications within a transaction scope
        var contentLink = EPiServer.Core.ContentReference.EmptyReference;
        // contentLink is captured by the lambda, so its value after Execute is the link that Save
        // returned inside the transaction.
        _transactionScope.Execute(() =>
        {
            // Metadata changes are always published and skip validation, whatever version statuses
            // the item has.
            contentLink = _epiContentRepository.Save(patchedContent, SaveAction.Publish | SaveAction.SkipValidation);
        });

        // Return the modified content
        return Task.FromResult(_metadataMapper.MapToPublic(_epiContentRepository.GetContent(contentLink, false, false, false)!));
    }

    /// <summary>
    /// Overwrites one existing version in place. Both key and version are required, and the version
    /// must not be deleted.
    /// </summary>
    public Task<IContentItem> UpdateVersionAsync(ContentItem content, UpdateVersionOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(content);
        ArgumentNullException.ThrowIfNull(options);

        ThrowIfKeyIsEmpty(content.Key, nameof(content.Key), content);
        ThrowForInvalidVersion(content.Version);
        ThrowForRestrictedSystemContent(content.Key);

        ModelValidator.Validate(content);

        // Load underlying content and validate in-parameters
        var existingContent = _epiContentRepository.GetContent(content.GetReference(), false, true, true, false, true);
        if (existingContent is null)
        {
            if (!string.IsNullOrEmpty(content.Version))
            {
                throw new ResourceNotFoundException($"Unable to find content item with key '{content.Key}' and version '{content.Version}'.");
            }
            throw new ResourceNotFoundException($"Unable to find content item with key '{content.Key}'.");
        }
        if (existingContent.IsDeleted)
        {
            throw new InvalidResourceOperationException($"The content item with key '{content.Key}' has been deleted and can therefore not be modified.");
        }

        // Apply modifications
        var internalContent = _itemMapper.MapToInternal(
            content,
            new ContentItemMapper.MappingContext(options.SkipValidation, existingContent.CreateWritableClone(), false, true));

        // allowDefault is false here, so a versionable item must arrive with an explicit status.
        // Non-versionable content still resolves to Published.
        content.Status = EvaluateVersionStatus(content.Status, content.DelayPublishUntil, internalContent, content.Key, false, content, nameof(content.Status), nameof(content.DelayPublishUntil));

        // Runs after status evaluation because it compares the resolved status with the stored
        // version's current status.
        ThrowForInvalidStatusUpdate(content.Status, internalContent, content.GetReference());

        // ForceCurrentVersion keeps the save on the version being edited instead of creating a new
        // one.
        var action = MapStatusToSaveAction(content.Status, internalContent.IsVersionable(), options.SkipValidation, SaveAction.ForceCurrentVersion);
        var itemLink = _epiContentRepository.Save(internalContent, action);

        return Task.FromResult(_itemMapper.MapToPublic(_epiContentRepository.GetContent(itemLink, false, false, false)));
    }

    /// <summary>
    /// Changes only the status of one existing version. Key and version are required, and a default
    /// status value is rejected before any lookup.
    /// </summary>
    public Task<IContentItem> UpdateVersionStatusAsync(ContentReference reference, VersionStatus status, UpdateContentStatusOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(reference);
        ArgumentNullException.ThrowIfNull(options);

        ThrowIfKeyIsEmpty(reference.Key, nameof(reference));
        ThrowForRestrictedSystemContent(reference.Key);
        ThrowForInvalidVersion(reference.Version, nameof(reference));
        if (status == default)
        {
            throw new InvalidModelException($"The status value is required.", nameof(status));
        }

        // Load underlying content and validate in-parameters
        var existingContent = _epiContentRepository.GetContent(reference, false, true, false, false, true);
        if (existingContent is null)
        {
            // The not-found message includes the locale only when the reference carries one.
            if (reference.HasLocale())
            {
                throw new ResourceNotFoundException($"Unable to find content item with key '{reference.Key}', version '{reference.Version}' and locale '{reference.Locale}'.");
            }
            throw new ResourceNotFoundException($"Unable to find content item with key '{reference.Key}' and version '{reference.Version}'.");
        }

        if (existingContent.IsDeleted)
        {
            throw new InvalidResourceOperationException($"The content item with key '{reference.Key}' has been deleted and can therefore not be modified.");
        }

        // For non-versionable content the only valid status is Published. Asking for it returns
        // the item unchanged without saving anything.
        if (!existingContent.IsVersionable())
        {
            if (status != VersionStatus.Published)
            {
                throw new InvalidModelException($"The provided status '{status}' for content with key '{reference.Key}' is invalid. This content is an instance of a non-versioned content type that does not support status updates.", nameof(status));
            }

            // Allow update without actual operation when status is Published as it's the only supported state
            return Task.FromResult(_itemMapper.MapToPublic(existingContent));
        }

        // Removes immutability
        existingContent = existingContent.CreateWritableClone();

        // Validate and update state
        status = EvaluateVersionStatus(status, options.DelayPublishUntil, existingContent, reference.Key, false, null, nameof(status), nameof(options.DelayPublishUntil));
        ThrowForInvalidStatusUpdate(status, existingContent, reference);

        // Apply modifications
        var action = MapStatusToSaveAction(status, existingContent.IsVersionable(), true, SaveAction.ForceCurrentVersion);
        var itemLink = _epiContentRepository.Save(existingContent, action);
        return Task.FromResult(_itemMapper.MapToPublic(_epiContentRepository.GetContent(itemLink, false, false, false)));
    }

    /// <summary>
    /// Chooses what to delete by how specific the reference is. A version wins over a locale, and a
    /// locale wins over the whole item. Each path returns null when nothing matched.
    /// </summary>
    public Task<IContentItem?> DeleteAsync(ContentReference reference, DeleteContentOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(reference);
        ArgumentNullException.ThrowIfNull(options);

        ThrowForRestrictedSystemContent(reference.Key);

        if (reference.HasVersion())
        {
            return Task.FromResult(DeleteVersion(reference));
        }
        else if (reference.HasLocale())
        {
            return Task.FromResult(DeleteLocale(reference));
        }
        else
        {
            var deletedMetadata = DeleteContent(reference.Key, options);
            // Whole-item deletion only has metadata to hand back, so it is wrapped in a read-only
            // ContentItem.
            return Task.FromResult(deletedMetadata is not null ? new ContentItem(deletedMetadata).AsReadOnly() : null);
        }
    }

    /// <summary>
    /// Removes one non-published version of versionable content and returns that version as it was
    /// before deletion.
    /// </summary>
    private IContentItem? DeleteVersion(ContentReference reference)
    {
        var existingContent = _epiContentRepository.GetContent(reference, false, false, false, false, true);
        if (existingContent is null)
        {
            return null;
        }

        if (!existingContent.IsVersionable())
        {
            throw new InvalidResourceOperationException($"Unable to delete version '{reference.Version}' of content item '{reference.Key}' as it is a non-versioned content type.");
        }

        if (existingContent.Status() == EPiServer.Core.VersionStatus.Published)
        {
            throw new InvalidResourceOperationException($"Unable to delete version '{reference.Version}' of content item '{reference.Key}'. Published versions cannot be deleted until another version is published.");
        }

        try
        {
            _epiVersionRepository.Delete(existingContent.ContentLink);
        }
        catch (ArgumentException exc) when (exc.Message == "The selected version is published or the current master version for a language and cannot be deleted")
        {
            throw new InvalidResourceOperationException($"Unable to delete version '{reference.Version}' of content item '{reference.Key}'. The first version cannot be deleted until another version is published.", exc);
        }
        return _itemMapper.MapToPublic(existingContent);
    }

    /// <summary>
    /// Removes one language branch. The master language cannot be removed, whether other languages
    /// still depend on it or it is the last one left.
    /// </summary>
    private IContentItem? DeleteLocale(ContentReference reference)
    {
        var existingContent = _epiContentRepository.GetContent(reference, true, false, false, false, true);
        if (existingContent is null)
        {
            return null;
        }

        var localizable = existingContent as ILocalizable;

        // Content that is not ILocalizable makes this comparison null, which is not true, so it
        // goes straight to DeleteLanguageBranch.
        if (localizable?.Language.Equals(localizable.MasterLanguage) == true)
        {
            if (localizable.ExistingLanguages.Count() > 1)
            {
                throw new InvalidResourceOperationException($"Unable to delete locale '{reference.Locale}' of content item '{reference.Key}' as it contains shared locale information.");
            }
            else
            {
                throw new InvalidResourceOperationException($"Unable to delete locale '{reference.Locale}' of content item '{reference.Key}' as it is the only remaning locale.");
            }
        }

        // Locale is not null here because DeleteAsync only routes to this method when the
        // reference has a locale.
        _epiContentRepository.DeleteLanguageBranch(existingContent.ContentLink, reference.Locale!, AccessLevel.Delete);
        return _itemMapper.MapToPublic(existingContent);
    }

    /// <summary>
    /// Deletes a whole item, either permanently or by moving it to the wastebasket. Hidden system
    /// keys and unknown keys return null.
    /// </summary>
    private IContentMetadata? DeleteContent(string key, DeleteContentOptions options)
    {
        if (SystemContent.Hidden.Contains(key))
        {
            return null;
        }

        // options.Permanent is also passed to the lookup, so only permanent deletion may pick up
        // an item already in the wastebasket.
        var existingContent = _epiContentRepository.GetContent(key, false, options.Permanent, false, true);
        if (existingContent is null)
        {
            return null;
        }

        // Metadata is mapped before the delete so it can still be returned once the item is gone
        // or moved.
        var deletedMetadata = _metadataMapper.MapToPublic(existingContent);
        if (options.Permanent)
        {
            _epiContentRepository.Delete(existingContent.ContentLink, true);
        }
        else
        {
            _epiContentRepository.MoveToWastebasket(existingContent.ContentLink);
        }

        return deletedMetadata;
    }

    /// <summary>
    /// Restores an item from the wastebasket to the container it was deleted from. An item that is
    /// not deleted is returned as it is, so repeated calls succeed.
    /// </summary>
    public Task<IContentMetadata> UndeleteAsync(string key, UndeleteContentOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(options);

        ThrowForRestrictedSystemContent(key);

        var existingContent = _epiContentRepository.GetContent(key, false, true, false, true)
            ?? throw new ResourceNotFoundException($"Unable to find content item with key '{key}'.");

        if (existingContent.IsDeleted)
        {
            // A deleted item whose parent is not the wastebasket itself sits inside a deleted
            // container, and that container has to be restored first.
            if (existingContent.ParentLink != EPiServer.Core.ContentReference.WasteBasket)
            {
                throw new InvalidResourceOperationException($"Unable to restore content item with key '{key}' as the container also has been deleted. Please undelete the container first.");
            }

            // Once content is in the wastebasket its ParentLink is the wastebasket, so the
            // original container comes from the restore repository.
            var parentLink = _parentRestoreRepository.GetParentLink(existingContent.ContentLink);
            var parentContent = _epiContentRepository.GetContent(parentLink, true, true, false);
            if (parentContent is null)
            {
                throw new ResourceNotFoundException($"Unable to find content item with key '{key}'.");
            }

            if (parentContent.IsDeleted)
            {
                throw new InvalidResourceOperationException($"Unable to restore content item with key '{key}' as the container also has been deleted. Please undelete the container first.");
            }

            // Move returns the item's link at its new location. The content is reloaded from that
            // link so the returned metadata shows the restored parent.
            var movedLink = _epiContentRepository.Move(existingContent.ContentLink, parentLink);
            existingContent = _epiContentRepository.GetContent(movedLink, true, false, false);
        }

        return Task.FromResult(_metadataMapper.MapToPublic(existingContent!));
    }

    /// <summary>
    /// Copies an item under one destination. The destination is an owner's asset folder, an
    /// explicit container, or by default the source's own container, which is the original
    /// container when the source is in the wastebasket.
    /// </summary>
    public Task<IContentMetadata> CopyAsync(string key, CopyContentOptions options, CancellationToken cancellationToken = default)
    {
        // Creating the copy always needs Create access on the destination. Keeping the published
        // status also needs Publish access there.
        static AccessLevel GetRequiredDestinationAccess(bool keepPublishedStatus)
        {
            return keepPublishedStatus
                ? AccessLevel.Publish | AccessLevel.Create
                : AccessLevel.Create;
        }

        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(options);

        ThrowForRestrictedSystemContent(key);
        // Owner and Container both name a destination, so supplying both is rejected as ambiguous.
        if (!string.IsNullOrEmpty(options.Container) && !string.IsNullOrEmpty(options.Owner))
        {
            throw new InvalidModelException($"Container can't be combined with an Owner.", nameof(options.Container)) { Model = options };
        }
        ModelValidator.Validate(options);

        var existingContent = _epiContentRepository.GetContent(key, false, options.AllowDeleted, false, true)
           ?? throw new ResourceNotFoundException($"Unable to find a content item with key '{key}'.");

        EPiServer.Core.ContentReference containerLink;
        if (options.Owner is not null)
        {
            // The owner's asset folder is created if it does not exist yet. An empty link back
            // means the owner cannot hold assets.
            containerLink = _contentReferenceMapper.MapToInternalOwner(options.Owner, createAssetFolderIfMissing: true);
            if (EPiServer.Core.ContentReference.IsNullOrEmpty(containerLink))
            {
                throw new InvalidModelException($"Content item with key '{options.Owner}' doesn't support assets.", nameof(options.Owner)) { Model = options };
            }
        }
        else if (string.IsNullOrEmpty(options.Container))
        {
            containerLink = existingContent.ParentLink;
            if (containerLink == EPiServer.Core.ContentReference.WasteBasket)
            {
                // Content is deleted and we don't have a specified container. Restore the source content's original container.
                containerLink = _parentRestoreRepository.GetParentLink(existingContent.ContentLink);
            }

            // options.AllowDeleted is passed to this lookup, and the deleted check below still
            // rejects a container in the wastebasket.
            var container = _epiContentRepository.GetContent(containerLink, options.AllowDeleted, false, false);
            if (container is null)
            {
                throw new InvalidResourceOperationException($"Unable to copy content item with key '{key}' as the container does not exist.");
            }

            if (container.IsDeleted)
            {
                throw new InvalidResourceOperationException($"Unable to copy content item with key '{key}' as the container is deleted. Please provide another destination container.");
            }
        }
        else
        {
            var container = _epiContentRepository.GetContent(options.Container, false, options.AllowDeleted, false, true);
            if (container is null)
            {
                throw new InvalidModelException($"Unable to find a content item with key '{options.Container}'.", nameof(options.Container)) { Model = options };
            }

            if (container.IsDeleted)
            {
                // When deleted items are not allowed, a deleted container is reported as not
                // found, matching what a lookup without deleted items shows.
                throw new InvalidModelException(options.AllowDeleted
                    ? $"Unable to copy content item to container with key '{options.Container}' as it is deleted. Please provide another destination container."
                    : $"Unable to find a content item with key '{options.Container}'.", nameof(options.Container))
                {
                    Model = options
                };
            }

            containerLink = container.ContentLink;
        }

        // Read access is required on the source. keepPublishedStatus both raises the required
        // destination access and is passed on to the copy itself.
        var actualLink = _epiContentRepository.Copy(
            existingContent.ContentLink,
            containerLink,
            AccessLevel.Read,
            GetRequiredDestinationAccess(options.KeepPublishedStatus),
            options.KeepPublishedStatus);

        var contentCopy = _epiContentRepository.GetContent(actualLink, false, false, false);
        return Task.FromResult(_metadataMapper.MapToPublic(contentCopy!));
    }

    /// <summary>
    /// Whitespace-only keys count as missing. The model, if given, is attached to the exception.
    /// </summary>
    private static void ThrowIfKeyIsEmpty(string? key, string paramName = nameof(ContentItem.Key), object? model = null)
    {
        if (String.IsNullOrWhiteSpace(key))
        {
            throw new InvalidModelException("The content key is required.", paramName) { Model = model };
        }
    }

    /// <summary>
    /// Only null or empty version strings are rejected. The content of the string is not checked
    /// here.
    /// </summary>
    private static void ThrowForInvalidVersion(string? version, string paramName = nameof(ContentItem.Version))
    {
        if (String.IsNullOrEmpty(version))
        {
            throw new InvalidModelException("The version identifier is required when updating a content version.", paramName) { };
        }
    }

    /// <summary>
    /// Restricted system items can be read through some methods, but any update, delete, undelete
    /// or copy of them throws.
    /// </summary>
    private static void ThrowForRestrictedSystemContent(string key)
    {
        if (SystemContent.Restricted.Contains(key))
        {
            throw new RestrictedResourceException($"The key '{key}' refers to a system content item. Such items are read-only and cannot be updated, deleted or copied.");
        }
    }

    private static void ThrowIfDeleted(IContent internalContent, string key)
    {
        if (internalContent.IsDeleted)
        {
            throw new InvalidResourceOperationException($"The content item with key '{key}' has been deleted and can therefore not be modified.");
        }
    }

    /// <summary>
    /// Returns false only when locales were requested and none of them resolved. The caller treats
    /// that as an empty result.
    /// </summary>
    private static bool TryMapVersionFilter(EPiServer.Core.ContentReference? contentLink, ListContentOptions options, out VersionFilter filter)
    {
        // Versions are always ordered newest-created first, and deleted versions are always left
        // out.
        filter = new VersionFilter()
        {
            ContentLink = contentLink,
            SortColumn = VersionSortColumn.CreatedDate,
            SortDirection = VersionSortDirection.Descending,
            ExcludeDeleted = true,
        };

        // An empty locale list, or any entry that means all locales, leaves Languages unset, so
        // every language is listed.
        if (options.Locales.Any())
        {
            if (!options.Locales.Any(x => ContentLocales.IsAll(x)))
            {
                var resolvedCultures = new List<CultureInfo>();

                // Each entry resolves on its own. The neutral locale becomes the invariant
                // culture, a known culture name becomes that culture, and anything else is
                // skipped. For example, a neutral entry plus "en" gives two languages, while a
                // single unknown name gives none.
                foreach (var cultureName in options.Locales)
                {
                    if (ContentLocales.IsNeutral(cultureName))
                    {
                        resolvedCultures.Add(CultureInfo.InvariantCulture);
                    }
                    else if (CultureInfoHelper.TryGetCulture(cultureName, out var culture))
                    {
                        resolvedCultures.Add(culture);
                    }
                    // else skipped
                }

                if (resolvedCultures.Count == 0) { return false; }
                filter.Languages = resolvedCultures;
            }
        }

        // Every requested public status is converted to its internal equivalent. No status filter
        // is set when the list is empty.
        if (options.Statuses.Any())
        {
            var resolvedStatuses = new List<EPiServer.Core.VersionStatus>();
            foreach (var status in options.Statuses)
            {
                var resolvedStatus = ContentItemMapper.MapToInternal(status);
                resolvedStatuses.Add(resolvedStatus);
            }
            filter.Statuses = resolvedStatuses;
        }

        return true;
    }

    /// <summary>
    /// Checks a requested status against the content and returns the status to save.
    /// Non-versionable content always gets Published. Unset gets Draft only when allowDefault is
    /// true. PreviouslyPublished is rejected. Scheduled needs a timestamp, and a timestamp is
    /// allowed only with Scheduled.
    /// </summary>
    private static VersionStatus EvaluateVersionStatus(
        VersionStatus status,
        DateTimeOffset? delayPublishUntil,
        IContent internalContent,
        string key,
        bool allowDefault = false,
        object? model = null,
        [CallerArgumentExpression(nameof(status))] string? statusParamName = null,
        [CallerArgumentExpression(nameof(delayPublishUntil))] string? delayPublishUntilParamName = null)
    {
        if (!internalContent.IsVersionable())
        {
            // A non-versioned item accepts an unset status or Published. Any other value is an
            // error, because such content only ever has the published state.
            if (status != default && status != VersionStatus.Published)
            {
                throw new InvalidModelException($"The provided status '{status}' for content with key '{key}' is invalid. This content is an instance of a non-versioned content type that does not support status updates.", statusParamName)
                {
                    Model = model,
                };
            }
            return VersionStatus.Published;
        }

        if (status == default)
        {
            if (!allowDefault)
            {
                throw new InvalidModelException("The status value is required.", statusParamName)
                {
                    Model = model,
                };
            }
            return VersionStatus.Draft;
        }

        if (status == VersionStatus.PreviouslyPublished)
        {
            throw new InvalidModelException($"The status '{VersionStatus.PreviouslyPublished}' will be assigned when another version is published. It cannot be set manually.", statusParamName)
            {
                Model = model,
            };
        }

        if (status == VersionStatus.Scheduled)
        {
            if (!delayPublishUntil.HasValue)
            {
                throw new InvalidModelException($"The delay publish timestamp must be assigned when status is set to '{VersionStatus.Scheduled}'.", delayPublishUntilParamName)
                {
                    Model = model,
                };
            }

            // If the scheduled time is in the past, just set the element to published
            if (delayPublishUntil < DateTimeOffset.UtcNow)
            {
                return VersionStatus.Published;
            }

            if (internalContent is IVersionable versionable)
            {
                // A future schedule is stored on the content as StartPublish in UTC. This is why
                // callers pass a writable clone.
                versionable.StartPublish = delayPublishUntil.Value.UtcDateTime;
            }
        }
        else
        {
            if (delayPublishUntil.HasValue)
            {
                throw new InvalidModelException($"The delay publish timestamp must only be assigned when status is set to '{VersionStatus.Scheduled}'.", delayPublishUntilParamName)
                {
                    Model = model,
                };
            }

            // An enum value outside the declared members is rejected here rather than reaching the
            // save-action mapping.
            if (!VersionStatus.IsDefined(status))
            {
                throw new InvalidModelException($"The provided status value '{status}' is not a known version status.", statusParamName)
                {
                    Model = model,
                };
            }
        }

        return status;
    }

    /// <summary>
    /// Checks that the stored version's state allows the requested status. Non-versioned content is
    /// exempt. A version must be named, previously published versions are frozen, and a published
    /// version can only be saved as published again.
    /// </summary>
    private static void ThrowForInvalidStatusUpdate(VersionStatus status, IContent content, ContentReference reference)
    {
        if (!content.IsVersionable())
        {
            return;
        }

        if (!reference.HasVersion())
        {
            throw new InvalidResourceOperationException($"The content item with key '{reference.Key}' could not be updated as no version has been provided.");
        }

        var epiStatus = content.Status();
        if (epiStatus == EPiServer.Core.VersionStatus.PreviouslyPublished)
        {
            throw new InvalidResourceOperationException($"Unable to update version '{reference.Version}' of content item '{reference.Key}'. Previously published versions cannot be updated. Please create a new version instead.");
        }

        if (epiStatus == EPiServer.Core.VersionStatus.Published && status != VersionStatus.Published)
        {
            throw new InvalidResourceOperationException($"Unable to update version '{reference.Version}' of content item '{reference.Key}'. The status cannot be changed on published versions. Please create a new version instead.");
        }
    }

    /// <summary>
    /// Turns a resolved status into the SaveAction passed to Save. For example, Published with
    /// skipValidation and a ForceNewVersion modifier gives Publish plus ForceNewVersion plus
    /// SkipValidation.
    /// </summary>
    private static SaveAction MapStatusToSaveAction(VersionStatus status, bool isVersionable, bool skipValidation, SaveAction modifier = SaveAction.None)
    {
        // Non-versioned content ignores both the status and the modifier. Only the skip-validation
        // flag carries through.
        if (!isVersionable)
        {
            return skipValidation ? SaveAction.SkipValidation : SaveAction.None;
        }

        if (skipValidation)
        {
            modifier |= SaveAction.SkipValidation;
        }

        // Statuses are matched by the lowercase text of their enum name. Review states and any
        // unmatched name throw instead of producing an action.
        SaveAction action = status.ToString().ToLowerInvariant() switch
        {
            null or "" => SaveAction.None | modifier,
            "draft" => SaveAction.SaveAsDraft | modifier,
            "ready" => SaveAction.RequestApproval | modifier,
            "published" => SaveAction.Publish | modifier,
            "scheduled" => SaveAction.Schedule | modifier,
            "rejected" => SaveAction.Reject | modifier,
            "inreview" => throw new InvalidResourceOperationException("This API does not currently support initiating content approval workflows."),
            "previous" => throw new InvalidModelException($"The status '{VersionStatus.PreviouslyPublished}' will be assigned when another version is published. It cannot be set manually.", nameof(ContentItem.Status)),
            _ => throw new InvalidModelException($"The provided status value '{status}' is not a known version status.", nameof(ContentItem.Status)),
        };

        return action;
    }
    #endregion

    /// <summary>
    /// Returns the item and its ancestors as metadata, paged by options. A restricted system key
    /// gives an empty page, and an unknown key throws ResourceNotFoundException.
    /// </summary>
    public Task<IPagedEnumerable<IContentMetadata>> GetPathAsync(string key, GetPathOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(options);
        Guard.VerifyListOptions(options);

        if (SystemContent.Restricted.Contains(key))
        {
            return Task.FromResult(PagedEnumerable.Empty<IContentMetadata>());
        };

        var internalContent = _epiContentRepository.GetContent(key, false, false, false, true)
            ?? throw new ResourceNotFoundException($"Unable to find content item with key '{key}'.");

        List<IContentMetadata> path = new() { _metadataMapper.MapToPublic(internalContent) };
        // ContentAssetAware is the rule passed to the loader for content-asset ancestry.
        var ancestorReferences = _ancestorReferenceLoader.GetAncestors(internalContent.ContentLink, AncestorLoaderRule.ContentAssetAware);
        // Each ancestor is inserted at index 0, so the item itself stays last and the most
        // recently visited ancestor comes first. The walk stops at the first ancestor that cannot
        // be loaded or is a system item, leaving out that ancestor and everything after it.
        foreach (var ancestorReference in ancestorReferences)
        {
            var ancestorContent = _epiContentRepository.GetContent(ancestorReference, true, true, false);
            if (ancestorContent is null)
            {
                break;
            }

            if (ancestorContent.IsDeleted)
            {
                // We're in a deleted branch - deleted content don't have a defined path
                return Task.FromResult(PagedEnumerable.Empty<IContentMetadata>());
            }

            if (SystemContent.AllKeys.Contains(ContentKey.FormatAsKey(ancestorContent.ContentGuid)))
            {
                // Skip any system content ancestors and their related ancestors
                break;
            }

            path.Insert(0, _metadataMapper.MapToPublic(ancestorContent));
        }

        // Paging happens only after the whole path has been built, so page boundaries count from
        // the first entry of the path.
        return Task.FromResult(path.SlicePage(options));
    }

    /// <summary>
    /// Lists the children of a container as metadata, optionally filtered by content type, then
    /// paged. A null result from GetChildren is treated as an unknown key.
    /// </summary>
    public Task<IPagedEnumerable<IContentMetadata>> ListItemsAsync(string key, ListItemsOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(options);
        Guard.VerifyListOptions(options);

        var epiItems = _epiContentRepository.GetChildren(key, false, false)
            ?? throw new ResourceNotFoundException($"Unable to find content item with key '{key}'.");

        // The filter applies when any entry is non-null. Empty or whitespace entries are ignored
        // during resolution, and if nothing resolves, both lookups stay empty and no child
        // matches.
        if (options.ContentTypes.Any(c => c != null))
        {
            HashSet<int> idLookup = new();
            HashSet<Type> typeLookup = new();
            foreach (var contentType in options.ContentTypes.Where(c => !String.IsNullOrWhiteSpace(c)))
            {
                // A name that maps to a base CLR type matches any child whose original type
                // derives from it. Otherwise the name is looked up as a content type and matched
                // by ID.
                if (_epiContentTypeLoader.TryGetEpiContentTypeBaseType(contentType, out var epiContentType))
                {
                    typeLookup.Add(epiContentType);
                }
                else
                {
                    var idResolvedType = _epiContentTypeLoader.GetContentType(contentType);
                    if (idResolvedType != null)
                    {
                        idLookup.Add(idResolvedType.ID);
                    }
                }
            }

            epiItems = epiItems.Where(x =>
                idLookup.Contains(x.ContentTypeID) ||
                typeLookup.Any(t => t.IsAssignableFrom(x.GetOriginalType())));
        }

        // The sequence is materialized so the total count is known for paging. Only items on the
        // requested page are mapped to metadata.
        var items = epiItems.ToList();
        var response = items
           .SlicePage(options.PageSize, options.PageIndex, items.Count)
           .Select(c => _metadataMapper.MapToPublic(c));
        return Task.FromResult(response);
    }

    /// <summary>
    /// Lists the contents of an item's asset folder by handing the folder's key to ListItemsAsync.
    /// An item without an asset folder gives an empty page instead of an error.
    /// </summary>
    public Task<IPagedEnumerable<IContentMetadata>> ListAssetsAsync(string key, ListItemsOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(options);
        Guard.VerifyListOptions(options);

        var epiContent = _epiContentRepository.GetContent(key, false, false, false, true)
            ?? throw new ResourceNotFoundException($"Unable to find content item with key '{key}'.");

        var epiContainer = _contentAssetHelper.GetAssetFolder(epiContent.ContentLink);

        if (epiContainer is not null)
        {
            var container = ContentKey.FormatAsKey(epiContainer.ContentGuid);
            return ListItemsAsync(container, options, cancellationToken);
        }

        return Task.FromResult(PagedEnumerable.Empty<IContentMetadata>());
    }
}
