/*
 * Handles list properties in one of two ways, depending on the list's element type. Lists of
 * string, ContentReference, DateTime, double or int are handled by CollectionListConverter and
 * written straight to Value. Lists of any other element type are carried as JSON text through
 * JsonStringConverter. GetInternalValue is inherited, so reading uses the base cast of
 * propertyData.Value.
 */
using EPiServer.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties;

internal class JsonListConverter : PropertyConverter<PropertyList, object, object>
{
    // This list is to limit the list properties that supports JSON serialization to simple types to prevent mistakenly choices.
    private static readonly HashSet<Type> SupportedJsonLists = new()
    {
        typeof(string), typeof(ContentReference), typeof(DateTime), typeof(double), typeof(int)
    };

    private readonly JsonStringConverter _jsonConverter;
    private readonly CollectionListConverter _collectionListConverter;

    public JsonListConverter(JsonStringConverter jsonConverter, CollectionListConverter collectionListConverter)
    {
        _jsonConverter = jsonConverter;
        _collectionListConverter = collectionListConverter;
    }

    public override void SetInternalValue(PropertyList propertyData, object internalValue)
    {
        // Supported lists are written directly, and every other list is given to the JSON
        // converter, which expects a string.
        if (IsSupportedList(propertyData.PropertyValueType))
        {
            propertyData.Value = internalValue;
            return;
        }

        _jsonConverter.SetInternalValue(propertyData, internalValue);
    }

    public override object ToInternal(object list, PropertyMappingContext context)
    {
        if (IsSupportedList(context.CurrentProperty.PropertyValueType))
        {
            return _collectionListConverter.ToInternal(CastAndValidate<IList>(context, list), context);
        }
        // Unsupported lists must arrive from the public side as a JSON string; anything else
        // raises a model error.
        return _jsonConverter.ToInternal(CastAndValidate<string>(context, list), context);
    }

    public override object ToPublic(object internalValue, PropertyMappingContext context)
    {
        if (IsSupportedList(context.CurrentProperty.PropertyValueType))
        {
            return _collectionListConverter.ToPublic(CastAndValidate<IList>(context, internalValue), context);
        }

        // The internal value is not used here, because the JSON converter reads the current
        // property itself.
        return _jsonConverter.ToPublic(string.Empty, context);
    }

    private static bool IsSupportedList(Type propertyValueType)
    {
        // The value type must implement a generic IEnumerable; if it does not, First throws. The
        // first such interface found decides the element type.
        var enumerableType = propertyValueType.GetInterfaces()
            .First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
        return SupportedJsonLists.Contains(enumerableType.GetGenericArguments()[0]);
    }
}
