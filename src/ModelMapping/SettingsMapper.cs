/*
 * Moves editor settings and option-list settings between the CMS property settings store and
 * public content type properties. Reading looks up the settings container by the definition's
 * SettingsID and copies any editor settings and list options onto the public property. Writing
 * yields the settings wrappers a public property needs, without touching the repository. Option
 * lists apply only to string, integer and float properties and their list variants; for the list
 * variants they live on Items.Enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core.PropertySettings;
using EPiServer.DataAbstraction;
using EPiServer.Validation;
using EPiServer.Web.PropertyControls.PropertySettings;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping;

internal sealed class SettingsMapper {
private readonly IPropertySettingsRepository _propertySettingsRepository;

public SettingsMapper(IPropertySettingsRepository propertySettingsRepository) {
_propertySettingsRepository = propertySettingsRepository;
}

/// <summary>
/// Lists three settings types, but only PropertyEditorSettings and MultipleOptionsListSettings are
/// read or written in this class.
/// </summary>
internal static readonly Type[] KnownSettingsTypes = {
typeof(PropertyEditorSettings), typeof(MultipleOptionsListSettings), typeof(AllowedTypesValidationSettings)
};

internal void MapToPublic(ContentTypeProperty contentTypeProperty, PropertyDefinition propertyDefinition) {
ArgumentNullException.ThrowIfNull(contentTypeProperty, nameof(contentTypeProperty));
ArgumentNullException.ThrowIfNull(propertyDefinition, nameof(propertyDefinition));

// When no container exists for the SettingsID, the public property is left untouched.
if (_propertySettingsRepository.TryGetContainer(propertyDefinition.SettingsID, out var propertySettingsContainer)) {

    if (propertySettingsContainer.GetSetting(typeof(PropertyEditorSettings))?.PropertySettings is PropertyEditorSettings wrapper) {
        contentTypeProperty.Editor = wrapper.Editor;
        // Entries are copied key by key, so matching keys are overwritten and other keys already
        // on the property remain.
        foreach (var (key, value) in wrapper.Settings) {
            contentTypeProperty.EditorSettings[key] = value;
        }
    }

    if (propertySettingsContainer.GetSetting(typeof(MultipleOptionsListSettings))?.PropertySettings is MultipleOptionsListSettings enumWrapper) {
        MapToPublicEnumerationSetting(contentTypeProperty, enumWrapper);
    }
}
}
/// <summary>
/// Any other property type is ignored, and its enumeration stays unset.
/// </summary>
private static void MapToPublicEnumerationSetting(ContentTypeProperty contentTypeProperty, MultipleOptionsListSettings enumWrapper) {
switch (contentTypeProperty) {
    case StringProperty stringProperty:
        stringProperty.Enumeration = new EnumerationSettings<string>(enumWrapper.ListOptions);
        break;
    case IntegerProperty intProperty:
        intProperty.Enumeration = new EnumerationSettings<int>(enumWrapper.ListOptions);
        break;
    case FloatProperty floatProperty:
        floatProperty.Enumeration = new EnumerationSettings<double>(enumWrapper.ListOptions);
        break;
    case StringListProperty stringListProperty:
        stringListProperty.Items.Enumeration = new EnumerationSettings<string>(enumWrapper.ListOptions);
        break;
    case IntegerListProperty intListProperty:
        intListProperty.Items.Enumeration = new EnumerationSettings<int>(enumWrapper.ListOptions);
        break;
    case FloatListProperty floatListProperty:
        floatListProperty.Items.Enumeration = new EnumerationSettings<double>(enumWrapper.ListOptions);
        break;
}
}
/// <summary>
/// Lazy iterator that yields zero, one or two wrappers. It yields an editor wrapper when an editor
/// name or any editor setting exists, then an enumeration wrapper only when enumeration values are
/// present. Nothing runs until the result is enumerated.
/// </summary>
internal static IEnumerable<PropertySettingsWrapper> MapToInternal(ContentTypeProperty property) {
if (property.EditorSettings.Any() || !string.IsNullOrEmpty(property.Editor)) {
yield return new PropertySettingsWrapper {
PropertySettings = new PropertyEditorSettings {
Editor = property.Editor,
Settings = property.EditorSettings,
}
};
}

// The property patterns require a count above zero, so an empty or missing enumeration produces no
// wrapper.
switch (property) {
    case StringProperty { Enumeration.Values: {Count: > 0} } stringProperty:
        yield return CreateEnumerationSettingsWrapper(stringProperty.Enumeration);
        break;
    case IntegerProperty { Enumeration.Values: { Count: > 0 } } intProperty:
        yield return CreateEnumerationSettingsWrapper(intProperty.Enumeration);
        break;
    case FloatProperty { Enumeration.Values: { Count: > 0 } } floatProperty:
        yield return CreateEnumerationSettingsWrapper(floatProperty.Enumeration);
        break;
    case StringListProperty { Items.Enumeration.Values: {Count: > 0} } stringListProperty:
        yield return CreateEnumerationSettingsWrapper(stringListProperty.Items.Enumeration);
        break;
    case IntegerListProperty { Items.Enumeration.Values: { Count: > 0 } } intListProperty:
        yield return CreateEnumerationSettingsWrapper(intListProperty.Items.Enumeration);
        break;
    case FloatListProperty { Items.Enumeration.Values: { Count: > 0 } } floatListProperty:
        yield return CreateEnumerationSettingsWrapper(floatListProperty.Items.Enumeration);
        break;
}
}
/// <summary>
/// Builds the option list from StringValues. ToDictionary throws ArgumentException if a key
/// repeats.
/// </summary>
private static PropertySettingsWrapper CreateEnumerationSettingsWrapper<T>(IEnumerationSettings<T> enumerationSettings) {
return new PropertySettingsWrapper {
PropertySettings = new MultipleOptionsListSettings {
ListOptions = enumerationSettings.StringValues.ToDictionary(x => x.Key, x => x.Value)
}
};
}
}
