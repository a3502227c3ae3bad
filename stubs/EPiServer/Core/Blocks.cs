// Stands in for the EPiServer host: builds blocks and the properties of content types, in memory.
using EPiServer.DataAbstraction;

namespace EPiServer.Core;

/// <summary>Creates blocks of a block type.</summary>
public interface IBlockPropertyFactory
{
    BlockData Create(Guid contentTypeGuid);
}

/// <summary>Builds one property per property definition, of the definition type's class.</summary>
internal sealed class BlockPropertyFactory(ContentTypeRepository contentTypes) : IBlockPropertyFactory
{
    public BlockData Create(Guid contentTypeGuid)
    {
        var type = contentTypes.Load(contentTypeGuid) ?? throw new ArgumentException($"No content type with the GUID '{contentTypeGuid}' exists.", nameof(contentTypeGuid));
        return Create(type);
    }

    internal PropertyDataCollection CreateProperties(ContentType type)
    {
        var properties = new PropertyDataCollection();
        foreach (var definition in type.PropertyDefinitions.OrderBy(d => d.FieldOrder))
        {
            var property = Create(definition);
            property.Name = definition.Name;
            property.PropertyDefinitionID = definition.ID;
            property.IsLanguageSpecific = definition.LanguageSpecific;
            property.IsRequired = definition.Required;
            properties.Add(property);
        }
        return properties;
    }

    private BlockData Create(ContentType type) => new() { ContentTypeID = type.ID, Property = CreateProperties(type) };

    /// <summary>A list definition holds a list of the item class's values; a block definition holds a block.</summary>
    private PropertyData Create(PropertyDefinition definition)
    {
        if (definition.Kind == PropertyDefinitionKind.List)
        {
            var itemType = definition.Type is BlockPropertyDefinitionType ? typeof(BlockData) : New(definition.Type).PropertyValueType;
            return (PropertyData)Activator.CreateInstance(typeof(PropertyCollection<>).MakeGenericType(itemType))!;
        }
        if (definition.Type is BlockPropertyDefinitionType block)
        {
            var blockType = contentTypes.Load(block.BlockType.ID) ?? block.BlockType;
            return new PropertyBlock { ContentTypeID = blockType.ID, Block = Create(blockType), IsModified = false };
        }
        return New(definition.Type);
    }

    private static PropertyData New(PropertyDefinitionType type) => (PropertyData)Activator.CreateInstance(type.DefinitionType)!;
}
