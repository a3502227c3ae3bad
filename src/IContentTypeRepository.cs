/*
 * Declares the content type store: list one page, get by key, check existence, create, update and
 * delete. Each call takes an options record and a cancellation token. The overloads without
 * options pass the shared Default instances, so an implementer only has to write the forms that
 * take options.
 */
using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Preview1.Content;

/// <summary>
/// Reads and writes content types.
/// </summary>
public interface IContentTypeRepository
{
    /// <summary>
    /// Paging comes from ListOptions, so page 0 with up to 100 types unless set; Sources and
    /// ForContainerType narrow the list.
    /// </summary>
    Task<IPagedEnumerable<IContentType>> ListAsync(ListContentTypeOptions options, CancellationToken cancellationToken = default);

    /// <summary>Lists with <see cref="ListContentTypeOptions.Default"/>.</summary>
    Task<IPagedEnumerable<IContentType>> ListAsync(CancellationToken cancellationToken = default)
        => ListAsync(ListContentTypeOptions.Default, cancellationToken);

    Task<IContentType?> GetAsync(string key, GetContentTypeOptions options, CancellationToken cancellationToken = default);

    /// <summary>Gets with <see cref="GetContentTypeOptions.Default"/>.</summary>
    Task<IContentType?> GetAsync(string key, CancellationToken cancellationToken = default)
        => GetAsync(key, GetContentTypeOptions.Default, cancellationToken);

    /// <summary>
    /// Takes no options, unlike GetAsync, so it has no overload that supplies defaults.
    /// </summary>
    Task<bool> ExistsAsync(string key, CancellationToken cancellationToken = default);

    Task<IContentType> CreateAsync(ContentType contentType, CreateContentTypeOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// The options are positional with both flags false by default; set AllowCreate to make this
    /// act as create-or-update.
    /// </summary>
    Task<IContentType> UpdateAsync(ContentType contentType, UpdateContentTypeOptions options, CancellationToken cancellationToken = default);

    /// <summary>Deletes the content type; null when none has the key.</summary>
    Task<IContentType?> DeleteAsync(string key, DeleteContentTypeOptions options, CancellationToken cancellationToken = default);
}
