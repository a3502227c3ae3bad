/*
 * Looks up EPiServer content types by key and translates API base type names into EPiServer
 * ContentTypeBase values, which the injected resolver maps to CLR types. GetContentType uses that
 * translation to refuse keys that name a resolvable base type, so base types are not returned as
 * content types unless filtering is switched off.
 */
using EPiServer.DataAbstraction;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.Json;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Dalnonix.Cms.Preview1.Content;

internal class EPiContentTypeLoader
{
    private readonly EPiServer.DataAbstraction.IContentTypeRepository _contentTypeRepository;
    private readonly EPiServer.DataAbstraction.RuntimeModel.IContentTypeBaseResolver _epiContentTypeBaseResolver;

    public EPiContentTypeLoader(EPiServer.DataAbstraction.IContentTypeRepository contentTypeRepository, EPiServer.DataAbstraction.RuntimeModel.IContentTypeBaseResolver epiContentTypeBaseResolver)
    {
        _contentTypeRepository = contentTypeRepository ?? throw new ArgumentNullException(nameof(contentTypeRepository));
        _epiContentTypeBaseResolver = epiContentTypeBaseResolver ?? throw new ArgumentNullException(nameof(epiContentTypeBaseResolver));
    }

    /// <summary>
    /// Empty keys return null; with filterBaseTypes, a key that converts to a base type the
    /// resolver knows returns null before the repository is asked.
    /// </summary>
    public EPiServer.DataAbstraction.ContentType? GetContentType(string? key, bool filterBaseTypes = true)
    {
        if (string.IsNullOrEmpty(key))
            return null;

        if (filterBaseTypes && TryGetEpiContentTypeBaseType(key, out _))
            return null;

        return _contentTypeRepository.LoadByKey(key);
    }

    /// <summary>
    /// Returns true only when the candidate converts to a base type and the resolver returns a CLR
    /// type for it.
    /// </summary>
    public bool TryGetEpiContentTypeBaseType(string baseTypeCandidate, [NotNullWhen(true)] out Type? type)
    {
        ContentTypeBase? baseType = ConvertToEpiContentTypeBase(baseTypeCandidate);
        if(!baseType.HasValue)
        {
            type = null;
            return false;
        }

        return (type = GetEpiContentTypeBaseType(baseType.Value)) != null;
    }

    /// <summary>
    /// Comparisons ignore case: "" and "block" give null, "component" gives ContentTypeBase.Block,
    /// and any other text goes through ContentTypeBase's explicit string conversion.
    /// </summary>
    public static ContentTypeBase? ConvertToEpiContentTypeBase(string baseTypeCandidate)
    {
        if (baseTypeCandidate.Length == 0
            || baseTypeCandidate.Equals(ContentTypeBase.Block.ToString(), StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        //In dalnonix content cloud, ContentBaseType.Component represents what is just called block in EPi terminology
        //ContentBaseType.Block instead represents block type data, a read-only node for properties that are organized into structures,
        //but don't inherit from CMS content. Those are not exposed as node object today
        if (baseTypeCandidate.Equals(ContentBaseType.Component.ToString(), StringComparison.OrdinalIgnoreCase))
            return ContentTypeBase.Block;

        return (ContentTypeBase)baseTypeCandidate;
    }

    public Type? GetEpiContentTypeBaseType(ContentTypeBase baseTypeCandidate)
        => _epiContentTypeBaseResolver.Resolve(baseTypeCandidate);

}
