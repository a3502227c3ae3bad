/*
 * Maps guid properties to and from their string form.
 */
using System;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties;

internal class GuidConverter : PropertyConverter<EPiServer.SpecializedProperties.PropertyGuid, Guid, string>
{
    /// <summary>
    /// A property with no guid is read as Guid.Empty rather than as null.
    /// </summary>
    public override Guid GetInternalValue(EPiServer.SpecializedProperties.PropertyGuid propertyData, PropertyMappingContext context) => propertyData.Guid ?? Guid.Empty;
    public override void SetInternalValue(EPiServer.SpecializedProperties.PropertyGuid propertyData, Guid internalValue) => propertyData.Guid = internalValue;

    /// <summary>
    /// Guid.Parse accepts several formats and throws FormatException on any other text.
    /// </summary>
    public override Guid ToInternal(string publicValue, PropertyMappingContext mappingContext) => Guid.Parse(publicValue);

    /// <summary>
    /// The output always uses the default hyphenated format, so input written with braces comes
    /// back without them.
    /// </summary>
    public override string ToPublic(Guid internalValue, PropertyMappingContext mappingContext) => internalValue.ToString();
}
