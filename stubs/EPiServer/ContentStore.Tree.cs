// Stands in for the EPiServer host: the content store's tree (move, wastebasket, copy, delete), its version
// listing and its permanent links, all over the same in-memory items.
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Security;
using EPiServer.Web;

namespace EPiServer;

internal sealed partial class ContentStore : IContentVersionRepository, IPermanentLinkMapper, IParentRestoreRepository
{
    private readonly Dictionary<int, int> _restoreParents = [];

    /// <summary>Moves content and its descendants; a move out of the wastebasket restores them.</summary>
    public ContentReference Move(ContentReference contentLink, ContentReference destination)
    {
        var item = ItemOf(contentLink);
        MoveItem(item, destination.ID);
        return new ContentReference(item.ID);
    }

    /// <summary>Moves content below the wastebasket, marks it and its descendants deleted and records its parent.</summary>
    public void MoveToWastebasket(ContentReference contentLink) => MoveItem(ItemOf(contentLink), ContentReference.WasteBasketID);

    /// <summary>Deletes content and its descendants for good; no links to it are kept, so forceDelete changes nothing.</summary>
    public void Delete(ContentReference contentLink, bool forceDelete)
    {
        var item = ItemOf(contentLink);
        ThrowIfSystem(item);
        foreach (var removed in Subtree(item).ToList())
        {
            _items.Remove(removed.ID);
            _restoreParents.Remove(removed.ID);
        }
    }

    /// <summary>
    /// The access argument is ignored in this stub, so the branch is removed whatever the user's
    /// rights, unlike EPiServer, which checks the given access level first.
    /// </summary>
    public void DeleteLanguageBranch(ContentReference contentLink, string languageBranch, AccessLevel access)
    {
        var item = ItemOf(contentLink);
        if (Same(item.Master, languageBranch)) throw new InvalidOperationException("The master language branch cannot be deleted.");
        item.Versions.RemoveAll(v => Same(v.Language, languageBranch));
    }

    /// <summary>
    /// Copies content and its descendants that are not deleted below the destination, with new IDs and
    /// GUIDs: the published (or newest) version of each branch, kept published only when asked to.
    /// </summary>
    public ContentReference Copy(ContentReference source, ContentReference destination, AccessLevel requiredSourceAccess,
        AccessLevel requiredDestinationAccess, bool publishOnDestination)
    {
        var item = ItemOf(source);
        var target = ItemOf(destination);
        if (!_access.HasAccess(Load(item)!, null, requiredSourceAccess) || !_access.HasAccess(Load(target)!, null, requiredDestinationAccess))
            throw new UnauthorizedAccessException($"Copying content {item.ID} below {target.ID} is not allowed.");
        return new ContentReference(CopyItem(item, target.ID, publishOnDestination).ID);
    }

    private Item CopyItem(Item item, int parent, bool publish)
    {
        var now = DateTime.UtcNow;
        var copy = new Item
        {
            ID = ++_lastID, Guid = Guid.NewGuid(), TypeID = item.TypeID, Parent = parent, Master = item.Master,
            Created = now, CreatedBy = _principal.UserName, Access = item.Access.Copy(),
        };
        foreach (var language in item.Versions.Select(v => v.Language).Distinct(StringComparer.OrdinalIgnoreCase).ToList())
        {
            var data = (ContentBase)Primary(item, language, false)!.Data.CreateWritableClone();
            if (data is IVersionable && !(publish && data.Status == VersionStatus.Published)) data.Status = VersionStatus.CheckedOut;
            data.Saved = now;
            data.ChangedBy = _principal.UserName;
            copy.Versions.Add(new Version(++_lastWorkID, language, now) { Data = data });
        }
        _items[copy.ID] = copy;
        foreach (var child in Children(item.ID).Where(c => !c.IsDeleted).ToList()) CopyItem(child, copy.ID, publish);
        return copy;
    }

    private void MoveItem(Item item, int parentID)
    {
        ThrowIfSystem(item);
        if (!_items.ContainsKey(parentID)) throw new ArgumentException($"The destination {parentID} does not exist.");
        if (Subtree(item).Any(i => i.ID == parentID)) throw new InvalidOperationException($"Content {item.ID} cannot be moved below itself.");
        if (parentID == ContentReference.WasteBasketID)
        {
            if (item.Parent != parentID) _restoreParents[item.ID] = item.Parent;
            item.Parent = parentID;
            MarkDeleted(item, true);
            return;
        }
        item.Parent = parentID;
        _restoreParents.Remove(item.ID);
        if (item.IsDeleted && !InWastebasket(parentID)) MarkDeleted(item, false);
    }

    private void MarkDeleted(Item item, bool deleted)
    {
        var now = DateTime.UtcNow;
        foreach (var current in Subtree(item))
        {
            current.IsDeleted = deleted;
            current.Deleted = deleted ? now : null;
            current.DeletedBy = deleted ? _principal.UserName : null;
        }
    }

    private bool InWastebasket(int id)
    {
        for (var current = _items.GetValueOrDefault(id); current is not null; current = _items.GetValueOrDefault(current.Parent))
        {
            if (current.ID == ContentReference.WasteBasketID) return true;
        }
        return false;
    }

    private static void ThrowIfSystem(Item item)
    {
        if (item.ID <= ContentReference.GlobalAssetsRootID) throw new InvalidOperationException($"System content {item.ID} cannot be moved or deleted.");
    }

    internal IEnumerable<Item> Children(int id) => _items.Values.Where(i => i.Parent == id && i.ID != id).OrderBy(i => i.ID);

    private IEnumerable<Item> Subtree(Item item) => [item, .. Children(item.ID).SelectMany(Subtree)];

    /// <summary>Versions of all content, or of one item, filtered, sorted by creation and paged.</summary>
    public IEnumerable<ContentVersion> List(VersionFilter filter, int startIndex, int maxRows, out int totalCount)
    {
        var versions = _items.Values
            .Where(i => filter.ContentLink is null || i.ID == filter.ContentLink.ID)
            .Where(i => !(filter.ExcludeDeleted && i.IsDeleted))
            .SelectMany(i => i.Versions.Select(v => (Item: i, Version: v)))
            .Where(x => filter.Languages is null || filter.Languages.Any(l => Same(l.Name, x.Version.Language)))
            .Where(x => filter.Statuses is null || filter.Statuses.Contains(x.Version.Data.Status));
        var sorted = filter.SortDirection == VersionSortDirection.Descending
            ? versions.OrderByDescending(x => x.Version.Created).ThenByDescending(x => x.Version.WorkID)
            : versions.OrderBy(x => x.Version.Created).ThenBy(x => x.Version.WorkID);
        var all = sorted.ToList();
        totalCount = all.Count;
        return all.Skip(startIndex).Take(maxRows).Select(x => new ContentVersion(new ContentReference(x.Item.ID, x.Version.WorkID))).ToList();
    }

    /// <summary>Refuses a published version, and the first version of a branch that has never been published.</summary>
    public void Delete(ContentReference contentLink)
    {
        var item = ItemOf(contentLink);
        var version = item.Versions.Find(v => v.WorkID == contentLink.WorkID)
            ?? throw new ArgumentException($"No version with the link '{contentLink}' exists.", nameof(contentLink));
        var branch = item.Versions.Where(v => Same(v.Language, version.Language)).ToList();
        var unpublishedFirst = !branch.Any(v => v.Data.Status == VersionStatus.Published) && branch.Min(v => v.WorkID) == version.WorkID;
        if (version.Data.Status == VersionStatus.Published || unpublishedFirst)
            throw new ArgumentException("The selected version is published or the current master version for a language and cannot be deleted");
        item.Versions.Remove(version);
    }

    public PermanentLinkMap? Find(Guid guid) => ItemOf(guid) is { } item ? new PermanentLinkMap(item.Guid, new ContentReference(item.ID)) : null;

    public PermanentLinkMap? Find(ContentReference contentReference) =>
        contentReference is not null && _items.TryGetValue(contentReference.ID, out var item) ? new PermanentLinkMap(item.Guid, new ContentReference(item.ID)) : null;

    public IEnumerable<PermanentLinkMap> Find(IEnumerable<ContentReference> contentReferences) =>
        contentReferences.Select(r => Find(r)).OfType<PermanentLinkMap>().ToList();

    public ContentReference GetParentLink(ContentReference contentLink) =>
        _restoreParents.TryGetValue(contentLink.ID, out var parent) ? new ContentReference(parent) : ContentReference.EmptyReference;

    /// <summary>Adds one of the host's system items, a published folder.</summary>
    internal void Seed(int id, Guid guid, ContentType type, int parent, string name, bool ownAccess)
    {
        var now = DateTime.UtcNow;
        var item = new Item { ID = id, Guid = guid, TypeID = type.ID, Parent = parent, Created = now, Access = new AccessControlList { IsInherited = !ownAccess } };
        var data = new ContentFolder { Name = name, Status = VersionStatus.Published, Saved = now, Property = _blocks.CreateProperties(type) };
        item.Versions.Add(new Version(++_lastWorkID, "", now) { Data = data });
        _items[id] = item;
        _lastID = Math.Max(_lastID, id);
    }
}
