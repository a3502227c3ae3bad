/*
 * Handles PropertyLongString values whose public and internal forms are both strings. ToInternal
 * and ToPublic return their input unchanged, and reading and writing go through the property's
 * PublicLongString.
 */
namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties
{
    using EPiServer.Core;

    internal class LongStringConverter : PropertyConverter<PropertyLongString, string, string>
    {
        public override string GetInternalValue(PropertyLongString propertyData, PropertyMappingContext context) => propertyData.PublicLongString;

        public override string ToInternal(string publicValue, PropertyMappingContext mappingContext) => publicValue;

        public override void SetInternalValue(PropertyLongString propertyData, string internalValue) => propertyData.PublicLongString = internalValue;

        public override string ToPublic(string internalValue, PropertyMappingContext mappingContext) => internalValue;
    }
}
