/*
 * Maps PropertyNumber values as nullable integers without conversion. ToInternal and ToPublic
 * return their input unchanged, so a null number stays null when read from or written to the
 * property's Number.
 */
#nullable enable
namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties
{
    using EPiServer.Core;

    internal class NumberConverter : PropertyConverter<PropertyNumber, int?, int?>
    {
        public override int? GetInternalValue(PropertyNumber propertyData, PropertyMappingContext context) => propertyData.Number;

        public override void SetInternalValue(PropertyNumber propertyData, int? internalValue) => propertyData.Number = internalValue;

        public override int? ToInternal(int? publicValue, PropertyMappingContext mappingContext) => publicValue;

        public override int? ToPublic(int? internalValue, PropertyMappingContext mappingContext) => internalValue;
    }
}
