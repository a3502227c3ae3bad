/*
 * Converts CMS PropertyData to public values and back by delegating to converters chosen by
 * PropertyConverterResolver, and hands itself to those converters through PropertyMappingContext.
 * When writing, null and empty values clear the target property instead of being converted.
 */
using System;
using System.Linq;
using EPiServer.Core;
using EPiServer.SpecializedProperties;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties;
using ContentReference = Dalnonix.Cms.Preview1.Content.Models.ContentReference;
using IContentData = Dalnonix.Cms.Preview1.Content.Models.IContentData;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping;

internal sealed class PropertyDataMapper {
private readonly PropertyConverterResolver _propertyConverterResolver;

public PropertyDataMapper(PropertyConverterResolver propertyConverterResolver) {
_propertyConverterResolver = propertyConverterResolver;
}

public object? MapToPublic(PropertyData property, string? currentLanguage) {

    if (property.IsNull) {
        return null;
    }

    // The key is prefixed with the property name, so property "title" gives the key
    // "properties.title". Validation is skipped when reading.
    var context = new PropertyMappingContext("properties." + property.Name, currentLanguage, true, property, this);
    var converter = Resolve(property);

    return converter.ToPublic(property, context);
}

public void MapToInternal(object publicValue, PropertyData internalProperty, PropertyMappingContext context) {

    if (publicValue is null || IsEmpty(publicValue)) {
        ClearProperty(internalProperty);

        return;
    }

    try {
        var converter = Resolve(internalProperty);

        converter.ToInternal(publicValue, internalProperty, context);
    }
    catch (Exception exception) when (exception is not InvalidModelException) {
        throw new InvalidModelException(exception.Message, context.Key, exception);
    }
}

public IPropertyConverter ResolveValueConverter(Type valueType) {
return _propertyConverterResolver.ResolveValueConverter(valueType);
}

public IPropertyConverter Resolve(PropertyData property) {
return _propertyConverterResolver.Resolve(property);
}

/// <summary>
/// A component counts as empty when it has no properties or all of its values are null. A
/// ContentReference is judged by its own IsEmpty.
/// </summary>
private bool IsEmpty(object publicValue) {

    return publicValue switch {
        ContentReference reference => reference.IsEmpty(),
        IContentData component => !(component.Properties.Any(entry => entry.Value != null)),
        _ => false
    };
}

/// <summary>
/// Block properties are cleared by recursing into each inner property, so only leaf properties are
/// cleared and flagged as modified.
/// </summary>
public void ClearProperty(PropertyData property) {
    if (property is IPropertyBlock block) {
        foreach (var innerProperty in block.Property) {
            ClearProperty(innerProperty);
        }
    }
    else {
        property.Clear();
        property.IsModified = true;
    }
}
}
