/*
 * Describes a property's data type and format, plus the item type, format and referenced content
 * types for arrays.
 */
namespace Dalnonix.Cms.Preview1.Content.Models
{
    internal record struct PropertyTypeInfo(PropertyDefinitions.PropertyDataType Type = default,
        string? Format = null,
        PropertyDefinitions.PropertyDataType ItemType = default,
        string? ItemFormat = null,
        string? ContentType = null,
        string? ItemContentType = null);
}
