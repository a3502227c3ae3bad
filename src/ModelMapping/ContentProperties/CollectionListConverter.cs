/*
 * Converts collection properties item by item, asking the context's property data mapper for a
 * converter per item type. Going in, the item type comes from the property's value type, and each
 * item is converted under an indexed key into a typed list. Going out, the first item picks both
 * the converter and the element type of the new list.
 */
using System.Collections;

using EPiServer.Core;

using Dalnonix.Cms.Preview1.Content.Models;
using IContentData = Dalnonix.Cms.Preview1.Content.Models.IContentData;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties;

internal class CollectionListConverter : PropertyConverter<PropertyCollection, IList, IList>
{
    public override IList GetInternalValue(PropertyCollection propertyData, PropertyMappingContext context)
    {
        return propertyData.ListValues;
    }

    public override IList ToInternal(IList list, PropertyMappingContext context)
    {
        // When no IList<T> is found, the public list is returned as is and its items are not
        // converted.
        var type = GetGenericCollectionType(context.CurrentProperty.PropertyValueType);
        if (type is null)
        {
            return list;
        }
        return MapToInternalList(context, type, list);
    }

    public override IList ToPublic(IList listValues, PropertyMappingContext mappingContext)
    {
        var converter = mappingContext.PropertyDataMapper.ResolveValueConverter(listValues[0].GetType());
        var internalList = listValues.OfType<object>().Select(o => converter.ToPublic(o, mappingContext)).ToArray();
        var itemListType = internalList.First().GetType();
        // An item type that implements IContentData widens to List<IContentData>, so the list is
        // typed by the public interface. Other types keep the first converted item's exact type.
        var collectionItemType = itemListType.IsAssignableTo(typeof(IContentData)) ? typeof(IContentData) : itemListType;
        var list = Activator.CreateInstance(typeof(List<>).MakeGenericType(collectionItemType)) as IList;

        foreach (var item in internalList)
        {
            list.Add(item);
        }
        return list;
    }

    /// <summary>
    /// Walks the type and then its base classes until it reaches a constructed IList&lt;T&gt; and
    /// returns T, or returns null when the chain runs out.
    /// </summary>
    private static Type GetGenericCollectionType(Type listType)
    {
        while (listType != null && (!listType.IsGenericType || listType.GetGenericTypeDefinition() != typeof(IList<>)))
        {
            listType = listType.BaseType;
        }

        if (listType is null || !listType.IsGenericType)
        {
            return null;
        }

        var itemType = listType.GetGenericArguments().First();
        return itemType;
    }

    private IList MapToInternalList(PropertyMappingContext context, Type itemType, object publicValue)
    {
        var internalList = Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType)) as IList;

        var publicListValue = CastAndValidate<IList>(context, publicValue);
        // The converter is resolved once for the declared item type and reused for every item.
        var collectionItemConverter = context.PropertyDataMapper.ResolveValueConverter(itemType);
        for (int i = 0; i < publicListValue.Count; i++)
        {
            var subcontext = context with { Key = $"{context.Key}[{i}]" };
            // A null item is rejected under its own key, such as tags[2], which names its
            // position.
            var itemValue = publicListValue[i] ?? throw new InvalidModelException("Null entries are not allowed in list properties", subcontext.Key);
            internalList.Add(collectionItemConverter.ToInternal(itemValue, subcontext));
        };
        return internalList;
    }
}
