/*
 * Maps block properties between the host's BlockData and public content data, one property at a
 * time. Going in, it picks or creates the internal block and passes each of its properties back to
 * the context's property data mapper, so nested values use their own converters. Going out, it
 * loads the block's content type, maps it to a public type and copies the properties that hold a
 * value.
 */
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.SpecializedProperties;

using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties;

// The public repository shares this name in an enclosing namespace, so the host's is named here.
using IContentTypeRepository = EPiServer.DataAbstraction.IContentTypeRepository;
using IContentData = Dalnonix.Cms.Preview1.Content.Models.IContentData;

internal class BlockConverter : PropertyConverter<PropertyBlock, BlockData, IContentData>
{
    private readonly IContentTypeRepository _epiContentTypeRepository;
    private readonly IPropertyDefinitionRepository _epiPropertyDefinitionRepository;
    private readonly ContentTypeMapper _contentTypeMapper;
    private readonly IBlockPropertyFactory _epiBlockPropertyFactory;

    public BlockConverter(IContentTypeRepository epiContentTypeRepository,
        IPropertyDefinitionRepository epiPropertyDefinitionRepository,
        ContentTypeMapper contentTypeMapper,
        IBlockPropertyFactory epiBlockPropertyFactory)
    {
        _epiContentTypeRepository = epiContentTypeRepository;
        _epiPropertyDefinitionRepository = epiPropertyDefinitionRepository;
        _contentTypeMapper = contentTypeMapper;
        _epiBlockPropertyFactory = epiBlockPropertyFactory;
    }

    public override BlockData ToInternal(IContentData publicValue, PropertyMappingContext context)
    {
        BlockData internalBlock = null;
        // An existing block on the property is filled in place. When there is none, a new block is
        // created from the type loaded by the property's content type ID.
        if (context.CurrentProperty is IPropertyBlock p)
        {
            internalBlock = p.Block ?? _epiBlockPropertyFactory.Create(_epiContentTypeRepository.Load(p.ContentTypeID).GUID);
        }
        else
        {
            // Other properties get their block type from the BlockPropertyDefinitionType of their
            // property definition.
            var propDef = _epiPropertyDefinitionRepository.Load(context.CurrentProperty.PropertyDefinitionID);
            var blockPropDef = propDef.Type as BlockPropertyDefinitionType;
#pragma warning disable CA1062 // Validate arguments of public methods
            internalBlock = _epiBlockPropertyFactory.Create(blockPropDef.BlockType.GUID);
#pragma warning restore CA1062 // Validate arguments of public methods
        }

        foreach (var epiProperty in internalBlock.Property)
        {
            // A property that is missing from the public value is cleared rather than left alone,
            // so a reused block keeps no old value that the public data left out.
            if (!publicValue.Properties.TryGetValue(epiProperty.Name, out object propertyValue))
            {
                context.PropertyDataMapper.ClearProperty(epiProperty);
                continue;
            }

            // The with-expression gives the nested mapping its own context: a property named Title
            // inside a block keyed hero gets the key "hero.Title".
            context.PropertyDataMapper
                .MapToInternal(propertyValue, epiProperty, context with
                {
                    Key = context.Key + "." + epiProperty.Name,
                    CurrentProperty = epiProperty,
                });
        }

        return internalBlock;
    }

    public override IContentData ToPublic(BlockData block, PropertyMappingContext mappingContext)
    {
        var epiBlockType = _epiContentTypeRepository.Load(block.ContentTypeID);
        var publicBlock = new ContentData(_contentTypeMapper.MapToPublic(epiBlockType));
        // Null properties are skipped, so the public block lists only the properties that have
        // values.
        foreach (var p in block.Property.Where(p => !p.IsNull))
        {
            publicBlock.Properties.Add(p.Name, mappingContext.PropertyDataMapper.MapToPublic(p, mappingContext.CurrentLanguage));
        }

        return publicBlock;
    }
}
