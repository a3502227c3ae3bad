using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Preview1.Content;

/// <summary>
/// Reads and writes content items, their versions, locales and place in the content tree.
/// </summary>
public interface IContentRepository
{
    Task<bool> ExistsAsync(ContentReference reference, CancellationToken cancellationToken = default);

    Task<IContentItem?> GetAsync(ContentReference reference, GetContentOptions options, CancellationToken cancellationToken = default);

    Task<IContentMetadata?> GetMetadataAsync(string key, GetContentMetadataOptions options, CancellationToken cancellationToken = default);

    /// <summary>Gets the metadata with <see cref="GetContentMetadataOptions.Default"/>.</summary>
    Task<IContentMetadata?> GetMetadataAsync(string key, CancellationToken cancellationToken = default)
        => GetMetadataAsync(key, GetContentMetadataOptions.Default, cancellationToken);

    /// <summary>Lists the versions of all content, newest first.</summary>
    Task<IPagedEnumerable<IContentItem>> ListVersionsAsync(ListContentOptions options, CancellationToken cancellationToken = default);

    /// <summary>Lists the versions of one content item, newest first.</summary>
    Task<IPagedEnumerable<IContentItem>> ListVersionsAsync(string key, ListContentOptions options, CancellationToken cancellationToken = default);

    Task<IContentItem> CreateAsync(ContentItem content, CreateContentOptions options, CancellationToken cancellationToken = default);

    Task<IContentItem> CreateVersionAsync(ContentItem content, CreateVersionOptions options, CancellationToken cancellationToken = default);

    Task<IContentItem> UpdateVersionAsync(ContentItem content, UpdateVersionOptions options, CancellationToken cancellationToken = default);

    Task<IContentItem> UpdateVersionStatusAsync(ContentReference reference, VersionStatus status, UpdateContentStatusOptions options, CancellationToken cancellationToken = default);

    /// <summary>Moves the item to another container or owner.</summary>
    Task<IContentMetadata> UpdateMetadataAsync(ContentMetadata metadata, UpdateContentMetadataOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes the version, the locale or, for a bare key, the whole item; null when nothing was found.
    /// </summary>
    Task<IContentItem?> DeleteAsync(ContentReference reference, DeleteContentOptions options, CancellationToken cancellationToken = default);

    Task<IContentMetadata> UndeleteAsync(string key, UndeleteContentOptions options, CancellationToken cancellationToken = default);

    Task<IContentMetadata> CopyAsync(string key, CopyContentOptions options, CancellationToken cancellationToken = default);

    /// <summary>Lists the item and its ancestors, the item last.</summary>
    Task<IPagedEnumerable<IContentMetadata>> GetPathAsync(string key, GetPathOptions options, CancellationToken cancellationToken = default);

    Task<IPagedEnumerable<IContentMetadata>> ListItemsAsync(string key, ListItemsOptions options, CancellationToken cancellationToken = default);

    Task<IPagedEnumerable<IContentMetadata>> ListAssetsAsync(string key, ListItemsOptions options, CancellationToken cancellationToken = default);
}
