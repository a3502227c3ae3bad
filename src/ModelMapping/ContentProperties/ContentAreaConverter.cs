/*
 * Converts content area properties between the host's ContentArea and a public list of components.
 * Each item is handed to the content area item converter. The area object itself comes from a
 * replaceable factory.
 */
using EPiServer.Core;
using EPiServer.SpecializedProperties;

using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties;

internal class ContentAreaConverter : PropertyConverter<PropertyContentArea, ContentArea, IList<IContentComponent>>
{
    private readonly ContentAreaItemConverter _contentAreaItemConverter;

    public ContentAreaConverter(ContentAreaItemConverter contentAreaItemConverter)
    {
        _contentAreaItemConverter = contentAreaItemConverter;
        ContentAreaFactory = () => new ContentArea();
    }

    /// <summary>
    /// The internal setter lets another ContentArea source be plugged in. The constructor defaults
    /// it to a new empty area.
    /// </summary>
    internal Func<ContentArea> ContentAreaFactory { get; set; }

    public override ContentArea GetInternalValue(PropertyContentArea propertyData, PropertyMappingContext context)
    {
        return propertyData.PublicContentArea;
    }

    public override void SetInternalValue(PropertyContentArea propertyData, ContentArea internalValue)
    {
        propertyData.PublicContentArea = internalValue;
    }

    public override ContentArea ToInternal(IList<IContentComponent> publicValue, PropertyMappingContext context)
    {
        var contentArea = ContentAreaFactory();
        for (var i = 0; i < publicValue.Count; i++)
        {
            // Each item gets an indexed key such as area[0] or area[1], so errors point at that
            // item, and items keep their public order.
            contentArea.Items.Add(_contentAreaItemConverter.ToInternal(publicValue[i], context with { Key = $"{context.Key}[{i}]" }));
        }
        return contentArea;
    }

    public override IList<IContentComponent> ToPublic(ContentArea contentArea, PropertyMappingContext mappingContext)
    {
        // Going out, every item shares the parent context unchanged, with no indexed keys.
        return new List<IContentComponent>(contentArea.Items.Select(i => _contentAreaItemConverter.ToPublic(i, mappingContext)));
    }
}
