// Stands in for the EPiServer host: the content classes the in-memory content store builds and hands out.
using System.Globalization;
using EPiServer.Data.Entity;
using EPiServer.Security;
using EPiServer.Web.Routing;

namespace EPiServer.Core;

/// <summary>
/// The data of one content version. Every field lives here; the subclasses say, through the
/// interfaces they implement, which of them a kind of content supports.
/// </summary>
public abstract class ContentBase : IContent, IReadOnly, IChangeTrackable, IContentSecurable
{
    public PropertyDataCollection Property { get; internal set; } = new();
    public string Name { get; set; } = "";
    public ContentReference ContentLink { get; internal set; } = ContentReference.EmptyReference;
    public ContentReference ParentLink { get; set; } = ContentReference.EmptyReference;
    public Guid ContentGuid { get; set; }
    public int ContentTypeID { get; internal set; }
    public bool IsDeleted { get; internal set; }
    public DateTime Created { get; internal set; }
    public string CreatedBy { get; internal set; } = "";
    public DateTime Saved { get; internal set; }
    public string ChangedBy { get; internal set; } = "";
    public DateTime? Deleted { get; internal set; }
    public string? DeletedBy { get; internal set; }
    public CultureInfo Language { get; internal set; } = CultureInfo.InvariantCulture;
    public CultureInfo MasterLanguage { get; internal set; } = CultureInfo.InvariantCulture;
    public IEnumerable<CultureInfo> ExistingLanguages { get; internal set; } = [];
    public VersionStatus Status { get; internal set; }
    public DateTime? StartPublish { get; set; }
    public DateTime? StopPublish { get; set; }
    public bool IsPendingPublish { get; internal set; } = true;
    public string? RouteSegment { get; set; }
    public Guid ContentOwnerID { get; internal set; }
    public bool IsReadOnly { get; private set; }
    internal AccessControlList Security { get; set; } = new();
    /// <summary>The version this instance was loaded from; 0 for new content or a new branch.</summary>
    internal int VersionID { get; set; }

    public AccessControlList GetContentSecurityDescriptor() => Security;

    /// <summary>A deep copy that may be changed and saved.</summary>
    public object CreateWritableClone()
    {
        var copy = (ContentBase)MemberwiseClone();
        copy.IsReadOnly = false;
        copy.Property = Property.Copy();
        copy.Security = Security.Copy();
        return copy;
    }

    internal void MakeReadOnly() => IsReadOnly = true;
}

/// <summary>A page: localizable, versionable and routable.</summary>
public class PageData : ContentBase, ILocalizable, IVersionable, IRoutable;

/// <summary>A block: a property value, or a shared content item that is localizable and versionable.</summary>
public class BlockData : ContentBase, ILocalizable, IVersionable;

/// <summary>A media file: versionable and routable.</summary>
public class MediaData : ContentBase, IContentMedia, IVersionable, IRoutable;

/// <summary>An image file.</summary>
public class ImageData : MediaData;

/// <summary>A video file.</summary>
public class VideoData : MediaData;

/// <summary>A folder: one version, one language.</summary>
public class ContentFolder : ContentBase;

/// <summary>The folder that holds the assets of one owner.</summary>
public class ContentAssetFolder : ContentFolder, IContentAsset;

/// <summary>Items of a content area.</summary>
public class ContentArea
{
    public IList<ContentAreaItem> Items { get; } = new List<ContentAreaItem>();
}

/// <summary>One item of a content area: a content link, a GUID or an inline block.</summary>
public class ContentAreaItem
{
    public ContentReference? ContentLink { get; set; }
    public Guid ContentGuid { get; set; }
    public BlockData? InlineBlock { get; set; }
    public IDictionary<string, object>? RenderSettings { get; set; }
    public IEnumerable<string>? AllowedRoles { get; set; }
    public string? ContentGroup { get; set; }

    internal ContentAreaItem Copy()
    {
        var copy = (ContentAreaItem)MemberwiseClone();
        copy.InlineBlock = (BlockData?)InlineBlock?.CreateWritableClone();
        copy.RenderSettings = RenderSettings is null ? null : new Dictionary<string, object>(RenderSettings);
        copy.AllowedRoles = AllowedRoles?.ToArray();
        return copy;
    }
}

/// <summary>Category IDs.</summary>
public class CategoryList : List<int>
{
    public CategoryList() { }
    public CategoryList(IEnumerable<int> categories) : base(categories) { }
}
