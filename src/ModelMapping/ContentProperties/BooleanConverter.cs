/*
 * Passes nullable booleans through unchanged in both directions, reading and writing them through
 * the property's Boolean member. A null stays null instead of becoming false.
 */
using EPiServer.Core;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties;

internal class BooleanConverter : PropertyConverter<PropertyBoolean, bool?, bool?>
{
    public override bool? GetInternalValue(PropertyBoolean propertyData, PropertyMappingContext context)
    {
        return propertyData.Boolean;
    }

    public override void SetInternalValue(PropertyBoolean propertyData, bool? internalValue)
    {
        propertyData.Boolean = internalValue;
    }

    public override bool? ToInternal(bool? publicValue, PropertyMappingContext mappingContext)
    {
        return publicValue;
    }

    public override bool? ToPublic(bool? internalValue, PropertyMappingContext mappingContext)
    {
        return internalValue;
    }
}
