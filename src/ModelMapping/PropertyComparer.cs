/*
 * Decides whether a public property value equals the stored internal value by dispatching on the
 * public value's runtime type and recursing through lists and components. Nested values go back
 * through IsEqual, so a list of components is compared item by item, property by property.
 */
using System;
using System.Collections;
using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping;

internal class PropertyComparer {
/// <summary>
/// Two nulls are equal and one null is not. The primitive arms use Equals(object), so the internal
/// value must box to the same type: int 5 against long 5 gives false. Any unlisted public type
/// throws NotSupportedException.
/// </summary>
public static bool IsEqual(object publicValue, object internalValue) {
if (publicValue == null || internalValue == null) {
return publicValue == null && internalValue == null;
}

return publicValue switch {
    string stringValue => stringValue.Equals(internalValue as string, StringComparison.Ordinal),
    int intValue => intValue.Equals(internalValue),
    double doubleValue => doubleValue.Equals(internalValue),
    DateTimeOffset dateTimeOffsetValue => dateTimeOffsetValue.Equals(internalValue),
    bool booleanValue => booleanValue.Equals(internalValue),
    Uri urlValue => urlValue.Equals(internalValue),
    ContentReference contentLinkValue => ContentReferenceComparer.Default.Equals(contentLinkValue,
                                                                                 internalValue as ContentReference),
    IContentData contentValue => IsComponentEqual(contentValue, internalValue as IContentData),
    IList listValue => IsListEqual(listValue, internalValue as IList),
    _ => throw new NotSupportedException(
                     $"Property of type '{publicValue.GetType()}' is not supported as content property.")
};
}
/// <summary>
/// Order matters because lists must match in length and at each index, so [1,2] and [2,1] differ.
/// </summary>
private static bool IsListEqual(IList publicList, IList internalList) {
if (null == internalList || publicList.Count != internalList.Count) {
return false;
}

// Compare each item in the list
for (var i = 0; i < publicList.Count; i++) {
    if (!IsEqual(publicList[i], internalList[i])) {
        return false;
    }
}
return true;
}

/// <summary>
/// Only the public keys are checked and extra internal keys are ignored, so a public component with
/// no properties matches any non-null internal component.
/// </summary>
private static bool IsComponentEqual(IContentData publicComponent, IContentData internalComponent) {

    if (internalComponent == null) {
        return false;
    }

    foreach (var entry in publicComponent.Properties) {
        if (!internalComponent.Properties.TryGetValue(entry.Key, out var internalValue)) {
            return false;
        }

        if (!IsEqual(entry.Value, internalValue)) {
            return false;
        }
    }

    return true;
}
}
