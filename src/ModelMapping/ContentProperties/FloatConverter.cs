/*
 * Passes nullable double values straight through between the float property and the public model,
 * and null clears the stored number.
 */
using EPiServer.Core;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties;

internal class FloatConverter : PropertyConverter<PropertyFloatNumber, double?, double?>
{
    public override double? GetInternalValue(PropertyFloatNumber propertyData, PropertyMappingContext context)
    {
        return propertyData.FloatNumber;
    }

    public override void SetInternalValue(PropertyFloatNumber propertyData, double? internalValue)
    {
        propertyData.FloatNumber = internalValue;
    }

    public override double? ToInternal(double? publicValue, PropertyMappingContext mappingContext)
    {
        // A boxed int from the public side fails the base cast check for double? and raises a
        // model error before this is reached.
        return publicValue;
    }

    public override double? ToPublic(double? internalValue, PropertyMappingContext mappingContext)
    {
        return internalValue;
    }
}
