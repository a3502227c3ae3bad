/*
 * Converts rich-text properties between the CMS XhtmlString and a public HTML string, rewriting
 * embedded links on the way. Inbound, the HTML is read as a stream of fragments. In each element,
 * attributes the injected ILinkAttributeMatch treats as links are HTML-decoded and passed to
 * ContentLinkMapper. Recognized values are replaced with their internal form before every fragment
 * is written back in order. Outbound, the stored fragments are concatenated, with URL fragments
 * the mapper recognizes swapped for their public href.
 */
namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties
{
    using System.IO;
    using System.Text;
    using EPiServer.Core;
    using EPiServer.Core.Html.StringParsing;
    using EPiServer.HtmlParsing;
    using EPiServer.SpecializedProperties;

    internal class XhtmlStringConverter : PropertyConverter<PropertyXhtmlString, XhtmlString, string>
    {
        private readonly ILinkAttributeMatch _linkAttributeMatch;

        public XhtmlStringConverter(ILinkAttributeMatch linkAttributeMatch)
        {
            _linkAttributeMatch = linkAttributeMatch;
        }

        public override XhtmlString GetInternalValue(PropertyXhtmlString propertyData, PropertyMappingContext context) => propertyData.XhtmlString;

        public override void SetInternalValue(PropertyXhtmlString propertyData, XhtmlString internalValue) => propertyData.XhtmlString = internalValue;

        public override XhtmlString ToInternal(string publicValue, PropertyMappingContext mappingContext)
        {
            using var writer = new StringWriter();

            // Every fragment is written out whether or not it changed, so text, comments and
            // unmatched markup keep their original order.
            foreach (var htmlFragment in new HtmlStreamReader(publicValue))
            {
                if (htmlFragment is ElementFragment fragment)
                {
                    foreach (var attributeFragment in fragment.Attributes)
                    {
                        if (_linkAttributeMatch.IsLinkAttribute(fragment, attributeFragment))
                        {
                            // Attribute values are HTML-decoded before mapping so that encoded
                            // characters such as &amp; do not stop a link from matching.
                            if (ContentLinkMapper.TryMapToInternal(FragmentHandlerHelper.HtmlDecodeAttributeValue(attributeFragment.UnquotedValue),
                                    out var mappedLink))
                            {
                                // Only attributes the mapper recognizes are rewritten, while other
                                // link values stay as they were in the input.
                                attributeFragment.UnquotedValue = mappedLink;
                            }
                        }
                    }
                }

                // Writing happens after the attribute loop, so the output carries any rewritten
                // values.
                htmlFragment.ToWriter(writer);
            }

            return new XhtmlString(writer.ToString());

        }

        public override string ToPublic(XhtmlString internalProperty, PropertyMappingContext mappingContext)
        {
            var stringBuilder = new StringBuilder();
            foreach (var fragment in internalProperty.Fragments)
            {
                // Non-URL fragments, and URL fragments the mapper does not recognize, are appended
                // in their stored InternalFormat unchanged.
                if (fragment is UrlFragment && ContentLinkMapper.TryMapToPublic(fragment.InternalFormat, out var href))
                {
                    stringBuilder.Append(href);
                }
                else
                {
                    stringBuilder.Append(fragment.InternalFormat);
                }
            }

            return stringBuilder.ToString();
        }
    }
}
