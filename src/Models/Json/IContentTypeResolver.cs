namespace Dalnonix.Cms.Preview1.Content.Models.Json
{
    /// <summary>
    /// Finds content types, so that JSON property values can be read with their types.
    /// </summary>
    public interface IContentTypeResolver
    {
        /// <summary>The content type with the key; null when there is none.</summary>
        Task<IContentType?> ResolveAsync(string key, ContentTypeResolveOptions options, CancellationToken cancellationToken = default);

        /// <summary>The content type of the content item with the key; null when there is none.</summary>
        Task<IContentType?> ResolveFromContentAsync(string key, ContentTypeResolveOptions options, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Options of <see cref="IContentTypeResolver"/>.
    /// </summary>
    public sealed record ContentTypeResolveOptions;
}
