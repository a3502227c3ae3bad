// Stands in for the EPiServer host: links to content items and their versions, plain in-memory values.
using System.Diagnostics.CodeAnalysis;

namespace EPiServer.Core;

/// <summary>A link to a content item (ID) and, when WorkID is set, to one of its versions.</summary>
public class ContentReference
{
    internal const int RootID = 1, WasteBasketID = 2, GlobalAssetsRootID = 3;

    public ContentReference() { }

    public ContentReference(int contentID, int workID = 0)
    {
        ID = contentID;
        WorkID = workID;
    }

    /// <param name="loadLatestVersion">Without a WorkID, load the newest version instead of the published one.</param>
    public ContentReference(int contentID, int workID, string? providerName, bool loadLatestVersion) : this(contentID, workID)
    {
        ProviderName = providerName;
        LoadLatestVersion = loadLatestVersion;
    }

    public int ID { get; set; }
    public int WorkID { get; set; }
    public string? ProviderName { get; set; }
    public bool LoadLatestVersion { get; set; }

    public static ContentReference EmptyReference => new();
    public static ContentReference WasteBasket => new(WasteBasketID);

    public static bool IsNullOrEmpty([NotNullWhen(false)] ContentReference? reference) => reference is null || reference.ID <= 0;

    public ContentReference CreateWritableClone() => (ContentReference)MemberwiseClone();

    public ContentReference ToReferenceWithoutVersion() => new(ID) { ProviderName = ProviderName };

    public bool Equals(ContentReference? other, bool ignoreVersion) =>
        other is not null && other.ID == ID && (ignoreVersion || other.WorkID == WorkID) && other.ProviderName == ProviderName;

    public override bool Equals(object? obj) => Equals(obj as ContentReference, false);
    public override int GetHashCode() => HashCode.Combine(ID, WorkID, ProviderName);
    public override string ToString() => WorkID > 0 ? $"{ID}_{WorkID}" : ID.ToString(System.Globalization.CultureInfo.InvariantCulture);

    public static bool operator ==(ContentReference? a, ContentReference? b) => a is null ? b is null : a.Equals(b, false);
    public static bool operator !=(ContentReference? a, ContentReference? b) => !(a == b);
}

/// <summary>A reference known only by the GUID of content that could not be found.</summary>
public class UnresolvedContentReference(Guid contentGuid) : ContentReference
{
    public Guid ContentGuid { get; } = contentGuid;
}
