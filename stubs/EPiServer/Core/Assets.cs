// Stands in for the EPiServer host: asset folders and ancestors, worked out from the in-memory content store.
using EPiServer.DataAccess;

namespace EPiServer.Core;

/// <summary>
/// Each owner (content that is not a folder or media) has at most one asset folder, made on demand below
/// the global asset root; content below that folder are the owner's assets.
/// </summary>
public class ContentAssetHelper
{
    private readonly ContentStore _store;
    private readonly int _folderTypeID;

    internal ContentAssetHelper(ContentStore store, int folderTypeID)
    {
        _store = store;
        _folderTypeID = folderTypeID;
    }

    public ContentAssetFolder? GetAssetFolder(ContentReference contentLink)
    {
        var owner = _store.ItemOf(contentLink.ID);
        var folder = owner is null ? null : _store.Children(ContentReference.GlobalAssetsRootID).FirstOrDefault(i => i.Owner == owner.Guid);
        return folder is null ? null : _store.Load(folder) as ContentAssetFolder;
    }

    public ContentAssetFolder GetOrCreateAssetFolder(ContentReference contentLink)
    {
        if (GetAssetFolder(contentLink) is { } existing) return existing;
        var owner = (_store.ItemOf(contentLink.ID) is { } item ? _store.Load(item) : null)
            ?? throw new ArgumentException($"No content with the link '{contentLink}' exists.", nameof(contentLink));
        if (owner is ContentFolder or MediaData) throw new NotSupportedException($"Content '{owner.Name}' cannot own assets.");

        var folder = _store.GetDefault<ContentAssetFolder>(new ContentReference(ContentReference.GlobalAssetsRootID), _folderTypeID, null);
        folder.Name = owner.ContentGuid.ToString("N");
        folder.ContentOwnerID = owner.ContentGuid;
        var link = _store.Save(folder, SaveAction.Publish | SaveAction.SkipValidation);
        return (ContentAssetFolder)_store.Load(_store.ItemOf(link.ID)!)!;
    }

    /// <summary>The owner of the nearest asset folder above the content, if any.</summary>
    public IContent? GetAssetOwner(ContentReference contentLink)
    {
        var item = _store.ItemOf(contentLink.ID);
        for (var parent = item is null ? null : _store.ItemOf(item.Parent); parent is not null; parent = _store.ItemOf(parent.Parent))
        {
            if (parent.Owner != Guid.Empty) return _store.ItemOf(parent.Owner) is { } owner ? _store.Load(owner) : null;
        }
        return null;
    }
}

/// <summary>Links to the ancestors of content, nearest first.</summary>
public class AncestorReferencesLoader
{
    private readonly ContentStore _store;

    internal AncestorReferencesLoader(ContentStore store) => _store = store;

    /// <summary>With ContentAssetAware, an asset folder is replaced by its owner and the walk goes on above the owner.</summary>
    public IEnumerable<ContentReference> GetAncestors(ContentReference contentLink, AncestorLoaderRule rule)
    {
        var ancestors = new List<ContentReference>();
        var item = _store.ItemOf(contentLink.ID);
        for (var parent = item is null ? null : _store.ItemOf(item.Parent); parent is not null; parent = _store.ItemOf(parent.Parent))
        {
            if (rule == AncestorLoaderRule.ContentAssetAware && parent.Owner != Guid.Empty && _store.ItemOf(parent.Owner) is { } owner) parent = owner;
            if (ancestors.Exists(a => a.ID == parent.ID)) break;
            ancestors.Add(new ContentReference(parent.ID));
        }
        return ancestors;
    }
}
