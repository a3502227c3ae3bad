/*
 * Converts JSON properties by going through the host's own property value converter, using the
 * LongString field of a PropertyDataRecord as the carrier. The public side is the raw JSON string,
 * which is passed through unchanged.
 */
using EPiServer.Core;
using EPiServer.DataAccess.Internal;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties;

internal class JsonStringConverter : PropertyConverter<PropertyJson, object, string>
{
    private readonly PropertyValueConverterFactory _propertyValueConverterFactory;

    public JsonStringConverter(PropertyValueConverterFactory propertyValueConverterFactory)
    {
        _propertyValueConverterFactory = propertyValueConverterFactory;
    }

    public override void SetInternalValue(PropertyJson propertyData, object internalValue)
    {
        // The host converter for the property's runtime type parses the string into the property,
        // so the string form must be valid for that converter.
        _propertyValueConverterFactory.Get(propertyData.GetType()).SetValue(
            propertyData,
            new PropertyDataRecord { LongString = (string)internalValue },
            new PropertyValueConverterContext());
    }

    public override string ToInternal(string publicValue, PropertyMappingContext mappingContext)
    {
        return publicValue;
    }

    public override string ToPublic(object internalValue, PropertyMappingContext mappingContext)
    {
        // The internalValue argument is ignored. The text is re-serialized from the property in
        // the mapping context, which therefore must be a PropertyJson.
        var property = (PropertyJson)mappingContext.CurrentProperty;
        return _propertyValueConverterFactory.Get(property.GetType()).GetValue(
            property,
            new PropertyValueConverterContext()).LongString;
    }
}
