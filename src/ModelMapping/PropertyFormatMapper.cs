/*
 * Translates property format names in both directions between the public vocabulary and CMS type
 * names. It also builds a read-only public format from a CMS property definition type.
 */
using EPiServer.DataAbstraction;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping;

internal class PropertyFormatMapper {

public static string MapToInternalName(string publicName) {
    // Matching ignores case, and unknown names pass through unchanged: "HTML" becomes
    // "XhtmlString", while "Url" stays "Url".
    return publicName.ToLowerInvariant() switch {
        "shortstring" => "String",
        "categorization" => "Category",
        "html" => "XhtmlString",
        "selectone" => "DropDownList",
        "selectmany" => "CheckBoxList",
        _ => publicName
    };
}

public static IPropertyFormat MapToPublic(PropertyDefinitionType propertyDefinitionType) {
    // A null display name becomes an empty string, and Hidden is exposed as IsDeleted.
    return new PropertyFormat( MapToPublicName(propertyDefinitionType.Name),
                               ContentTypePropertyMapper.MapToPublicDataType(propertyDefinitionType) )
    {
        DisplayName = propertyDefinitionType.DisplayName ?? "",
        IsDeleted = propertyDefinitionType.Hidden
    }.AsReadOnly();
}

private static string MapToPublicName(string internalName) {
    return internalName.ToLowerInvariant() switch {
        "string" => "shortString",
        "category" => "categorization",
        "xhtmlstring" => "html",
        "dropdownlist" => "selectOne",
        "checkboxlist" => "selectMany",
        _ => internalName
    };
}
}
