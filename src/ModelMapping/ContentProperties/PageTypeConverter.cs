/*
 * Converts a page-type property between its internal integer id and a public string, using
 * ContentTypeMapper in both directions. A null or empty public string maps to a null id, and a
 * null id maps to a null string. Any other value is looked up by the mapper.
 */
#nullable enable
namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties
{
    using EPiServer.Core;

    internal class PageTypeConverter : PropertyConverter<PropertyPageType, int?, string>
    {
        private readonly ContentTypeMapper _contentTypeMapper;

        public PageTypeConverter(ContentTypeMapper contentTypeMapper)
        {
            _contentTypeMapper = contentTypeMapper;
        }

        public override int? GetInternalValue(PropertyPageType propertyData, PropertyMappingContext context) => propertyData.PageTypeID;

        public override void SetInternalValue(PropertyPageType propertyData, int? internalValue) => propertyData.PageTypeID = internalValue;

        /// <summary>
        /// The null-forgiving operator holds because IsNullOrEmpty has already ruled out null.
        /// </summary>
        public override int? ToInternal(string? publicValue, PropertyMappingContext mappingContext) => string.IsNullOrEmpty(publicValue) ? default(int?) : _contentTypeMapper.MapToInternal(publicValue!);

        public override string? ToPublic(int? internalValue, PropertyMappingContext mappingContext) => internalValue == null ? null : _contentTypeMapper.MapToPublic(internalValue.Value);
    }
}
