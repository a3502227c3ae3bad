/*
 * Maps workspace items onto project items in the project repository. A workspace is a project, and
 * each item links one content version to that project with a category and a language. Reads and
 * deletes convert public references through ContentReferenceMapper, while create and update load
 * the content through EPiContentRepository to obtain its internal link. Items are first found by
 * content link across all projects and then checked against the requested workspace. Create
 * refuses a link that already has an item in any project. Create and update finish by reading back
 * through GetAsync.
 */
using EPiServer.DataAbstraction;
using EPiServer.Web;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.ModelMapping;
using System.Globalization;
using EPiContentReference = EPiServer.Core.ContentReference;

namespace Dalnonix.Cms.Preview1.Content;

internal class InProcessWorkspaceItemRepository
    : IWorkspaceItemRepository
{
    private readonly ProjectRepository _epiRepository;
    private readonly IPermanentLinkMapper _linkMapper;
    private readonly EPiContentRepository _epiLoader;
    private readonly ContentReferenceMapper _referenceMapper;

    public InProcessWorkspaceItemRepository(
        ProjectRepository projectRepository,
        IPermanentLinkMapper linkMapper,
        ContentReferenceMapper referenceMapper,
        EPiContentRepository epiLoader)
    {
        _epiRepository = projectRepository;
        _linkMapper = linkMapper;
        _referenceMapper = referenceMapper;
        _epiLoader = epiLoader;
    }

    public async Task<IWorkspaceItem?> GetAsync(string workspace, ContentReference reference, GetWorkspaceItemOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(workspace);
        ArgumentNullException.ThrowIfNull(reference);
        ArgumentNullException.ThrowIfNull(options);

        var epiReference = _referenceMapper.MapToInternal(reference);
        // A reference the mapper cannot resolve comes back as EmptyReference and gives null.
        if (epiReference == EPiContentReference.EmptyReference)
        {
            return null;
        }

        // GetItems searches by link across all projects. Only the first item is considered, and
        // its project's Alias must equal workspace case-insensitively, otherwise the result is
        // null.
        var items = _epiRepository.GetItems([epiReference]);
        if (items == null || !items.Any())
        {
            return await Task.FromResult<IWorkspaceItem?>(null);
        }

        var project = _epiRepository.Get(items.First().ProjectID);
        if (project == null)
        {
            return await Task.FromResult<IWorkspaceItem?>(null);
        }

        if (!project.Alias.Equals(workspace, StringComparison.OrdinalIgnoreCase))
        {
            return await Task.FromResult<IWorkspaceItem?>(null);
        }

        var item = items.First();
        // The returned reference is built from the stored content link, with Locale replaced by
        // the item's language name. For example, an item in "sv" returns Locale "sv" whatever
        // locale was requested.
        return await Task.FromResult<WorkspaceItem?>(new WorkspaceItem(reference: _referenceMapper.MapToPublic(item.ContentLink) with { Locale = item.Language.Name }, category: item.Category));
    }

    public Task<IPagedEnumerable<IWorkspaceItem>> ListAsync(string workspace, ListWorkspaceItemOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(workspace);
        ArgumentNullException.ThrowIfNull(options);

        Problems.Guard.VerifyListOptions(options, nameof(options));

        var project = _epiRepository.Get(workspace) ?? throw new ResourceNotFoundException($"No workspace with the given key '{workspace}' could be found.");

        // skipTo is PageSize times PageIndex: page 2 of size 20 skips 40 items. The same values,
        // with totalCount, are passed to Create for the page metadata.
        var items = _epiRepository.ListItems(projectID: project.ID, language: default, skipTo: options.PageSize * options.PageIndex, pageSize: options.PageSize, totalCount: out var totalCount);
        // Permanent links for the whole page are fetched in one call. Below, each item's key is
        // the Guid of the link whose reference matches its content link. First throws if no link
        // matches.
        var linkMap = _linkMapper.Find(items.Select(x => x.ContentLink));

        // Version is the item's WorkID written as invariant-culture text, and Locale is the item's
        // language name.
        return Task.FromResult(items.Select(x => new WorkspaceItem(new ContentReference(
            ContentKey.FormatAsKey(linkMap.First(y => y.ContentReference.Equals(x.ContentLink, true)).Guid),
            x.Language.Name,
            x.ContentLink.WorkID.ToString(CultureInfo.InvariantCulture)
        ), category: x.Category)).Create<IWorkspaceItem>(options.PageIndex, options.PageSize, totalCount));
    }

    public async Task<IWorkspaceItem> CreateAsync(string workspace, WorkspaceItem item, CreateWorkspaceItemOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(workspace);
        ArgumentNullException.ThrowIfNull(item);
        ArgumentNullException.ThrowIfNull(options);
        ModelValidator.Validate(item);

        // The reference must be non-empty and carry a version before the workspace or content is
        // looked up.
        ThrowIfInvalidReference(item.Reference, item);
        var project = _epiRepository.Get(workspace) ?? throw new ResourceNotFoundException($"No workspace with the given key '{workspace}' could be found.");

        var content = _epiLoader.GetContent(item.Reference, false, false, false, false, true);
        var epiReference = content?.ContentLink ?? EPiContentReference.EmptyReference;
        // Content that cannot be loaded leaves EmptyReference. Create reports this as an invalid
        // Reference on the model, whereas UpdateAsync reports it as not found.
        if (epiReference == EPiContentReference.EmptyReference)
        {
            throw new InvalidModelException(NotExists(item.Reference), nameof(WorkspaceItem.Reference)) { Model = item };
        }

        var items = _epiRepository.GetItems([epiReference]);
        // Any existing item for this link counts as a conflict, including one in a different
        // project.
        if (items != null && items.Any())
        {
            throw new ConflictingResourceException($"The workspace item for the {ToErrorString(item.Reference)} already exists.");
        }

        // When the reference gives no locale, the content's own locale is used. Content is known
        // to be non-null here because of the earlier check.
        var locale = string.IsNullOrEmpty(item.Reference.Locale) ? content!.Locale() : item.Reference.Locale;

        var projectItem = new ProjectItem
        {
            ProjectID = project.ID,
            ContentLink = epiReference,
            Category = item.Category,
            Language = new CultureInfo(locale)
        };

        // Only one item is saved. The result is then re-read with the request reference, so it
        // reflects the stored link and language.
        _epiRepository.SaveItems([projectItem]);

        return (await GetAsync(workspace, item.Reference, GetWorkspaceItemOptions.Default, cancellationToken))!;
    }
    public async Task<IWorkspaceItem> UpdateAsync(string workspace, WorkspaceItem item, UpdateWorkspaceItemOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(workspace);
        ArgumentNullException.ThrowIfNull(item);
        ArgumentNullException.ThrowIfNull(options);
        ModelValidator.Validate(item);

        ThrowIfInvalidReference(item.Reference, item);
        var project = _epiRepository.Get(workspace) ?? throw new ResourceNotFoundException($"No workspace with the given key '{workspace}' could be found.");

        var content = _epiLoader.GetContent(item.Reference, false, false, false, false, true);
        var epiReference = content?.ContentLink ?? EPiContentReference.EmptyReference;
        if (epiReference == EPiContentReference.EmptyReference)
        {
            throw new ResourceNotFoundException(NotExists(item.Reference));
        }

        var items = _epiRepository.GetItems([epiReference]);
        // With AllowCreate, a missing item is created in this workspace using the reference
        // locale, or the content's own locale when none is given, as on create.
        if ((items == null || !items.Any()) && !options.AllowCreate)
        {
            throw new ResourceNotFoundException($"No workspace item for the {ToErrorString(item.Reference)} could be found.");
        }

        // Only the first existing item is used. A new item built below exists only in memory until
        // SaveItems.
        var epiItem = items?.FirstOrDefault();
        epiItem ??= new ProjectItem()
        {
            ProjectID = project.ID,
            ContentLink = epiReference,
            Language = new CultureInfo(string.IsNullOrEmpty(item.Reference.Locale) ? content!.Locale() : item.Reference.Locale)
        };

        // A newly built item always carries this project's ID, so this check can only reject an
        // existing item that belongs to another workspace.
        if (epiItem.ProjectID != project.ID)
        {
            throw new ConflictingResourceException($"The workspace item for the {ToErrorString(item.Reference)} belongs to a different workspace.");
        }

        // The item is cloned before Category is set. Update changes only Category and keeps the
        // existing link and language.
        var projectItem = epiItem.CreateWritableClone();
        projectItem.Category = item.Category;

        _epiRepository.SaveItems([projectItem]);

        return (await GetAsync(workspace, item.Reference, GetWorkspaceItemOptions.Default, cancellationToken))!;
    }
    public async Task<IWorkspaceItem?> DeleteAsync(string workspace, ContentReference reference, DeleteWorkspaceItemOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(workspace);
        ArgumentNullException.ThrowIfNull(reference);
        ArgumentNullException.ThrowIfNull(options);

        // Invalid references throw here, but a missing item or workspace, or an item in another
        // workspace, returns null.
        ThrowIfInvalidReference(reference);
        var epiReference = _referenceMapper.MapToInternal(reference);
        if (epiReference == EPiContentReference.EmptyReference)
        {
            return await Task.FromResult<IWorkspaceItem?>(null);
        }

        var items = _epiRepository.GetItems([epiReference]);
        if (items == null || !items.Any())
        {
            return await Task.FromResult<IWorkspaceItem?>(null);
        }

        var item = items.First();
        var project = _epiRepository.Get(workspace);
        if (project == null)
        {
            return await Task.FromResult<IWorkspaceItem?>(null);
        }
        // An item that belongs to another workspace is left untouched and null is returned.
        if (project.ID != item.ProjectID)
        {
            return await Task.FromResult<IWorkspaceItem?>(null);
        }

        // Deletion goes by the project item's ID, not by content link.
        _epiRepository.DeleteItems([item.ID]);

        // The request reference is returned with Locale replaced by the deleted item's language
        // name.
        return await Task.FromResult<WorkspaceItem?>(new WorkspaceItem(reference: reference with { Locale = item.Language.Name }, category: item.Category));
    }

    /// <summary>
    /// Empty references are rejected first, then references without a version. The optional model
    /// is attached to the exception; DeleteAsync passes none.
    /// </summary>
    private static void ThrowIfInvalidReference(ContentReference reference, object? model = null)
    {
        if (reference.IsEmpty())
        {
            throw new InvalidModelException("The content reference can't be empty.", nameof(WorkspaceItem.Reference)) { Model = model };
        }
        if (!reference.HasVersion())
        {
            throw new InvalidModelException("The content Version has to be specified.", nameof(ContentReference.Version)) { Model = model };
        }
    }

    private static string NotExists(ContentReference reference) => $"The {ToErrorString(reference)} doesn't exist.";

    /// <summary>
    /// The locale part appears only when the reference has one. Otherwise only the key and version
    /// are shown.
    /// </summary>
    private static string ToErrorString(ContentReference reference) => reference.HasLocale() ? $"content reference '{reference.Key}', version '{reference.Version}', locale '{reference.Locale}'" : $"content reference '{reference.Key}', version '{reference.Version}'";
}
