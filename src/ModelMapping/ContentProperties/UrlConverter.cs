/*
 * Converts URL properties between the CMS Url type and System.Uri. The string form passes through
 * ContentLinkMapper, so links the mapper recognizes switch between internal and public formats.
 * Unrecognized links are carried across as they are: a new Url wrapping the Uri inward, and the
 * Url's own Uri outward.
 */
namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties
{
    using System;
    using Url = EPiServer.Url;
    using EPiServer.SpecializedProperties;

    internal class UrlConverter : PropertyConverter<PropertyUrl, Url, Uri>
    {
        public override Url GetInternalValue(PropertyUrl propertyData, PropertyMappingContext context) => propertyData.Url;

        public override void SetInternalValue(PropertyUrl propertyData, Url internalValue) => propertyData.Url = internalValue;

        public override Url ToInternal(Uri publicValue, PropertyMappingContext mappingContext)
        {
            if (ContentLinkMapper.TryMapToInternal(publicValue.ToString(), out var internalUrl))
            {
                return new Url(internalUrl);
            }

            return new Url(publicValue);
        }

        public override Uri ToPublic(Url internalProperty, PropertyMappingContext mappingContext)
        {
            if (ContentLinkMapper.TryMapToPublic(internalProperty.ToString(), out var href))
            {
                // RelativeOrAbsolute accepts mapped hrefs that are relative paths as well as full
                // addresses.
                return new Uri(href, UriKind.RelativeOrAbsolute);
            }
            return internalProperty.Uri;
        }
    }
}
