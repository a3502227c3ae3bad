/*
 * Resolves content types by key in process, either directly or by first loading a content item's
 * metadata and using its content type key. Empty keys give null without touching either
 * repository.
 */
using EPiServer.DataAbstraction;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Cms.Preview1.Content;

internal class InProcessContentTypeResolver : IContentTypeResolver
{
    private readonly IContentTypeRepository _contentTypeRepository;
    private readonly IContentRepository _contentRepository;

    public InProcessContentTypeResolver(IContentTypeRepository contentTypeRepository, IContentRepository contentRepository)
    {
        _contentTypeRepository = contentTypeRepository;
        _contentRepository = contentRepository;
    }

    public async Task<IContentType?> ResolveAsync(string? key, ContentTypeResolveOptions options, CancellationToken cancellationToken = default)
    {
        if (!string.IsNullOrEmpty(key))
            return await _contentTypeRepository.GetAsync(key, cancellationToken);

        return null;
    }

    /// <summary>
    /// Loads the metadata for the content key and then resolves its ContentType; missing metadata
    /// passes a null key on, which yields null.
    /// </summary>
    public async Task<IContentType?> ResolveFromContentAsync(string? key, ContentTypeResolveOptions options, CancellationToken cancellationToken = default)
    {
        if (!string.IsNullOrEmpty(key))
        {
            var content = await _contentRepository.GetMetadataAsync(key, cancellationToken);
            return await ResolveAsync(content?.ContentType, options, cancellationToken);
        }

        return null;
    }
}
