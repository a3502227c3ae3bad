/*
 * Converts between a CMS link collection property and a public list of content-data items. Each
 * single link is handed to the injected LinkItemConverter. Reading takes the property's Links and
 * maps every item to public form in order. Writing builds a new LinkItemCollection item by item,
 * giving each item an indexed key.
 */
namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties
{
    using System.Collections.Generic;
    using System.Linq;
    using Dalnonix.Cms.Preview1.Content.Models;
    using EPiServer.SpecializedProperties;

    internal class LinkCollectionConverter : PropertyConverter<PropertyLinkCollection, LinkItemCollection, IList<IContentData>>
    {
        private readonly LinkItemConverter _linkItemConverter;

        public LinkCollectionConverter(LinkItemConverter linkItemConverter)
        {
            _linkItemConverter = linkItemConverter;
        }

        public override LinkItemCollection GetInternalValue(PropertyLinkCollection propertyData, PropertyMappingContext context)
            => propertyData.Links;

        public override void SetInternalValue(PropertyLinkCollection propertyData, LinkItemCollection internalValue) => propertyData.Links = internalValue;

        public override LinkItemCollection ToInternal(IList<IContentData> links, PropertyMappingContext context)
        {
            var collection = new LinkItemCollection();
            for (var index = 0; index < links.Count; ++index)
            {
                var link = links[index];
                var itemContext = context;
                // The item key is the collection key plus the index, e.g. key "links" at index 2
                // gives "links[2]". The item converter extends it with field names such as ".url",
                // so validation errors point at the exact element.
                itemContext.Key = $"{context.Key}[{index}]";
                collection.Add(_linkItemConverter.ToInternal(link, itemContext));
            }
            return collection;
        }

        /// <summary>
        /// Items keep their order, and every item is mapped with the same unmodified context.
        /// </summary>
        public override IList<IContentData> ToPublic(LinkItemCollection links, PropertyMappingContext mappingContext) => new List<IContentData>(links.Select(link => _linkItemConverter.ToPublic(link, mappingContext)));
    }
}
