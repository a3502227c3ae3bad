/*
 * Converts one link between the CMS LinkItem and a public content-data object with optional url,
 * title, text and target properties. Inbound, each present non-null property is cast and validated
 * under a key ending in its name. The url is passed through ContentLinkMapper so links it
 * recognizes are stored in internal form. Outbound, the url mapping is reversed, and only
 * non-empty values become properties, so absent fields stay absent.
 */
namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties
{
    using System;
    using Dalnonix.Cms.Preview1.Content.Models;
    using EPiServer.SpecializedProperties;

    internal class LinkItemConverter : PropertyConverter<PropertyLinkItem, LinkItem, IContentData>
    {
        public override LinkItem ToInternal(IContentData contentData, PropertyMappingContext context)
        {
            var linkItem = new LinkItem();

            // A missing key or a null value leaves Href unset rather than failing.
            if (contentData.Properties.TryGetValue("url", out var url) && url != null)
            {
                try
                {
                    var modifiedContext = context;
                    modifiedContext.Key = context.Key + ".url";

                    // The value must cast to a Uri before it is turned back into a string. The
                    // mapped internal form is stored when ContentLinkMapper recognizes the href,
                    // otherwise the href as given.
                    var href = CastAndValidate<Uri>(modifiedContext, url).ToString();
                    linkItem.Href = ContentLinkMapper.TryMapToInternal(href, out var mappedHref) ? mappedHref : href;
                }
                catch (UriFormatException exception)
                {
                    // A malformed URI surfaces as InvalidModelException carrying the original
                    // message and the field key, e.g. "links[0].url".
                    throw new InvalidModelException(exception.Message, context.Key + ".url");
                }
            }

            if (contentData.Properties.TryGetValue("title", out var title) && title != null)
            {
                var modifiedContext = context;
                modifiedContext.Key = context.Key + ".title";
                linkItem.Title = CastAndValidate<string>(modifiedContext, title);
            }


            if (contentData.Properties.TryGetValue("text", out var text) && text != null)
            {
                var modifiedContext = context;
                modifiedContext.Key = context.Key + ".text";
                linkItem.Text = CastAndValidate<string>(modifiedContext, text);
            }

            if (contentData.Properties.TryGetValue("target", out var target) && target != null)
            {
                var modifiedContext = context;
                modifiedContext.Key = context.Key + ".target";
                linkItem.Target = CastAndValidate<string>(modifiedContext, target);
            }

            return linkItem;
        }

        public override IContentData ToPublic(LinkItem linkItem, PropertyMappingContext mappingContext)
        {
            // Hrefs the mapper does not recognize, such as external addresses, are passed on
            // unchanged.
            if (!ContentLinkMapper.TryMapToPublic(linkItem.Href, out var href))
            {
                href = linkItem.Href;
            }

            var contentData = new ContentData(SystemComponentTypes.LinkComponent);

            if (!string.IsNullOrEmpty(href))
            {
                // RelativeOrAbsolute lets relative hrefs such as site paths become a Uri without
                // throwing.
                contentData.Properties["url"] = new Uri(href, UriKind.RelativeOrAbsolute);
            }

            if (!string.IsNullOrEmpty(linkItem.Title))
            {
                contentData.Properties["title"] = linkItem.Title;
            }

            if (!string.IsNullOrEmpty(linkItem.Text))
            {
                contentData.Properties["text"] = linkItem.Text;
            }

            if (!string.IsNullOrEmpty(linkItem.Target))
            {
                contentData.Properties["target"] = linkItem.Target;
            }

            return contentData;
        }
    }
}
