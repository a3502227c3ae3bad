/*
 * Fallback converter that copies a property's value as is. It reads through SaveData and writes
 * through LoadData, with no change in either direction.
 */
using EPiServer.Core;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties;

internal class DefaultPropertyConverter : PropertyConverter<PropertyData, object, object>
{
    public override object GetInternalValue(PropertyData propertyData, PropertyMappingContext context)
    {
        // The stored form is taken from SaveData with the property's parent, and that value is
        // also what ToPublic returns.
        return propertyData.SaveData(propertyData.Parent);
    }

    public override object ToInternal(object publicValue, PropertyMappingContext mappingContext)
    {
        // Because the public type is object, the base cast check accepts any non-null value.
        return publicValue;
    }

    public override void SetInternalValue(PropertyData propertyData, object internalValue)
    {
        propertyData.LoadData(internalValue);
    }

    public override object ToPublic(object internalValue, PropertyMappingContext mappingContext)
    {
        return internalValue;
    }
}
