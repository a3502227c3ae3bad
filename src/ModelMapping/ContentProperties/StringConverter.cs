/*
 * Handles PropertyString values whose public and internal forms are both strings. ToInternal and
 * ToPublic return their input unchanged, and reading and writing go through the property's
 * PublicString.
 */
namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties
{
    using EPiServer.Core;

    internal class StringConverter : PropertyConverter<PropertyString, string, string>
    {
        public override string GetInternalValue(PropertyString propertyData, PropertyMappingContext context) => propertyData.PublicString;

        public override string ToInternal(string publicValue, PropertyMappingContext mappingContext) => publicValue;

        public override void SetInternalValue(PropertyString propertyData, string internalValue) => propertyData.PublicString = internalValue;

        public override string ToPublic(string internalValue, PropertyMappingContext mappingContext) => internalValue;
    }
}
