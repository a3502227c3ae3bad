// Stands in for the EPiServer host: version listing, restore records and projects, kept in memory.
using System.Globalization;
using EPiServer.Core;

namespace EPiServer.DataAbstraction;

/// <summary>Lists and deletes content versions.</summary>
public interface IContentVersionRepository
{
    IEnumerable<ContentVersion> List(VersionFilter filter, int startIndex, int maxRows, out int totalCount);
    void Delete(ContentReference contentLink);
}

/// <summary>Remembers where content in the wastebasket came from.</summary>
public interface IParentRestoreRepository
{
    ContentReference GetParentLink(ContentReference contentLink);
}

/// <summary>Which versions a listing returns, and in what order.</summary>
public class VersionFilter
{
    public ContentReference? ContentLink { get; set; }
    public IList<CultureInfo>? Languages { get; set; }
    public IList<VersionStatus>? Statuses { get; set; }
    public VersionSortColumn SortColumn { get; set; }
    public VersionSortDirection SortDirection { get; set; }
    public bool ExcludeDeleted { get; set; }
}

public enum VersionSortColumn
{
    CreatedDate,
}

public enum VersionSortDirection
{
    Ascending,
    Descending,
}

/// <summary>One version of a content item.</summary>
public class ContentVersion(ContentReference contentLink)
{
    public ContentReference ContentLink { get; } = contentLink;
}
