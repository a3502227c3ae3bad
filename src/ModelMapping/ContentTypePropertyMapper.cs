/*
 * Translates property definitions in both directions between a public content-type model and the
 * EPiServer property definitions that persist it. MapToInternal reduces a public property to a
 * PropertyTypeInfo. It resolves that info to a definition type and kind by trying json-list,
 * special, component and standard mappers in that order, taking the first non-null result. It then
 * validates formats, resolves the tab and copies the plain fields. MapToPublic runs the reverse
 * chain, wraps the result as an array when the definition kind is List, and hands settings and
 * validation to the injected mappers. Every repository lookup is synchronous, and invalid public
 * input surfaces as the specific Invalid*Exception types.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using EPiServer.SpecializedProperties;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;
using Dalnonix.Cms.Preview1.InvalidModel;
using ImageDescriptor = Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions.ImageDescriptor;
using PropertyDataType = Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions.PropertyDataType;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping;

/// <summary>
/// Holds no per-call state: each field is set once in the constructor, and the static tables are
/// read-only, so one instance can map any number of properties.
/// </summary>
internal class ContentTypePropertyMapper
{
    /// <summary>
    /// Resolves a public group name to a tab in MapToInternal.
    /// </summary>
    private readonly ITabDefinitionRepository _tabDefinitionRepository;

    /// <summary>
    /// Source of every internal definition type, loaded either by CLR property type or by scanning
    /// List() for a matching name.
    /// </summary>
    private readonly IPropertyDefinitionTypeRepository _propertyDefinitionTypeRepository;
    /// <summary>
    /// Used only by ValidateFormat to check that a named format exists and fits the property's data
    /// type.
    /// </summary>
    private readonly IPropertyFormatRepository _propertyFormatRepository;

    private readonly SettingsMapper _settingsMapper;
    private readonly ValidationSettingsMapper _validationSettingsMapper;

    /// <summary>
    /// Assigned when a public property has no group, and the only group name, compared
    /// case-insensitively, that may lack a matching tab.
    /// </summary>
    private const string DefaultPropertyGroup = "Information";

    /// <summary>
    /// Shared, immutable lookup options passed on every format query in ValidateFormat;
    /// AllowDeleted is switched on.
    /// </summary>
    private static readonly GetPropertyFormatOptions ValidatePropertyFormatOptions = new()
    {
        AllowDeleted = true
    };

    /// <summary>
    /// Definition types that map to public types without a format. Any other type reaching
    /// MapToPublicStandardType gets its Name as Format, so MapToInternal can later find it again by
    /// name.
    /// </summary>
    private static readonly HashSet<Type> StandardTypes =
    [
        typeof(PropertyBoolean),
        typeof(PropertyLongString),
        typeof(PropertyNumber),
        typeof(PropertyFloatNumber),
        typeof(PropertyDate),
        typeof(PropertyContentReference),
        typeof(PropertyBlob),
        typeof(PropertyUrl),
        typeof(PropertyContentAreaItem),
    ];

    /// <summary>
    /// Each dependency is required; a null argument throws ArgumentNullException naming it.
    /// </summary>
    public ContentTypePropertyMapper(
        IPropertyDefinitionTypeRepository propertyDefinitionTypeRepository,
        ITabDefinitionRepository tabDefinitionRepository,
        IPropertyFormatRepository propertyFormatRepository,
        ValidationSettingsMapper validationSettingsMapper,
        SettingsMapper settingsMapper)
    {
        _propertyDefinitionTypeRepository = propertyDefinitionTypeRepository ?? throw new ArgumentNullException(nameof(propertyDefinitionTypeRepository));
        _tabDefinitionRepository = tabDefinitionRepository ?? throw new ArgumentNullException(nameof(tabDefinitionRepository));
        _propertyFormatRepository = propertyFormatRepository ?? throw new ArgumentNullException(nameof(propertyFormatRepository));
        _settingsMapper = settingsMapper ?? throw new ArgumentNullException(nameof(settingsMapper));
        _validationSettingsMapper = validationSettingsMapper ?? throw new ArgumentNullException(nameof(validationSettingsMapper));
    }

    /// <summary>
    /// Overwrites the type, kind, tab, captions, flags and sort order of internalProperty, and also
    /// writes the default group back onto publicProperty when its group is empty.
    /// </summary>
    public void MapToInternal(ContentTypeProperty publicProperty, PropertyDefinition internalProperty)
    {
        // Flattens list, component and plain properties into one shape so every mapper below reads
        // the same fields.
        var typeInfo = GetTypeInfo(publicProperty);

        (var type, var kind) = MapToInternalType(typeInfo);
        // The type can be null when the repository has no definition for a CLR type; it is
        // assigned as returned.
        internalProperty.Type = type;
        internalProperty.Kind = kind;

        // Type mapping runs first, so an unknown type is reported before a bad format. ItemFormat
        // is checked against ItemType, and a non-list property has no item format, so that second
        // check does nothing.
        ValidateFormat(typeInfo.Format, typeInfo.Type);
        ValidateFormat(typeInfo.ItemFormat, typeInfo.ItemType);

        // Empty means null or "".
        if (string.IsNullOrEmpty(publicProperty.Group))
        {
            publicProperty.Group = DefaultPropertyGroup;
        }

        // Load can return null. That is tolerated only for the default group, so "information" in
        // any casing passes even with no such tab and leaves Tab null.
        internalProperty.Tab = _tabDefinitionRepository.Load(publicProperty.Group);
        if (internalProperty.Tab is null && !StringComparer.OrdinalIgnoreCase.Equals(publicProperty.Group, DefaultPropertyGroup))
        {
            throw new InvalidPropertyGroupException($"The property group '{publicProperty.Group}' does not match an existing group.");
        }

        internalProperty.EditCaption = publicProperty.DisplayName.EmptyToNull();
        internalProperty.HelpText = publicProperty.Description.EmptyToNull();
        internalProperty.LanguageSpecific = publicProperty.Localized;
        internalProperty.Required = publicProperty.Required;
        internalProperty.FieldOrder = publicProperty.SortOrder;

        // Only binary properties carry an image descriptor. For any other property the existing
        // ImageDescriptor on the definition is left as it was.
        if (publicProperty is BinaryProperty binaryProperty)
        {
            internalProperty.ImageDescriptor = MapToInternalImageDescriptor(binaryProperty.ImageDescriptor);
        }
    }

    /// <summary>
    /// Converts the generalized type info into a specific internal type.
    /// </summary>
    private InternalPropertyTypeInfo MapToInternalType(PropertyTypeInfo typeInfo) =>
        MapToInternalJsonListType(typeInfo)
        ?? MapToInternalSpecialType(typeInfo)
        ?? MapToInternalComponentType(typeInfo)
        ?? MapToInternalStandardType(typeInfo);

    /// <summary>
    /// A null or empty format is skipped. Otherwise the format must exist and its DataType must
    /// equal the property's: for example "html" registered for String, used on an Integer property,
    /// throws InvalidPropertyFormatException naming both types.
    /// </summary>
    private void ValidateFormat(string? format, PropertyDataType dataType)
    {
        if (!string.IsNullOrEmpty(format))
        {
            // Blocks on the asynchronous repository call so the mapper can stay synchronous.
            var propertyFormat = _propertyFormatRepository.GetAsync(format, ValidatePropertyFormatOptions).GetAwaiter().GetResult()
                ?? throw new InvalidPropertyFormatException($"The property format '{format}' does not match an existing format.");

            if (propertyFormat.DataType != dataType)
            {
                throw new InvalidPropertyFormatException($"The property format '{format}' cannot be used on properties of type '{dataType}'. It is only valid for properties of type '{propertyFormat.DataType}'.");
            }
        }
    }

    /// <summary>
    /// Copies width, height and the pregenerated flag. A null public descriptor yields null, which
    /// then clears the definition's descriptor.
    /// </summary>
    private static EPiServer.DataAbstraction.ImageDescriptor? MapToInternalImageDescriptor(Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions.ImageDescriptor? publicImageDescriptor)
    {
        if (publicImageDescriptor is null)
        {
            return null;
        }

        return new()
        {
            Width = publicImageDescriptor.Width,
            Height = publicImageDescriptor.Height,
            Pregenerated = publicImageDescriptor.Pregenerated,
        };
    }

    /// <summary>
    /// A list property contributes its item type, item format and, only when its items are
    /// component items, the item content type. Any other property leaves the item fields empty and
    /// contributes a content type only when it is a component property.
    /// </summary>
    private static PropertyTypeInfo GetTypeInfo(ContentTypeProperty property) =>
        property is IListProperty listProperty
            ? new(property.Type, property.Format, listProperty.Items.Type, listProperty.Items.Format, null, listProperty.Items is IComponentListItem itemComponent ? itemComponent.ContentType : null)
            : new(property.Type, property.Format, default, null, property is IComponentProperty componentProperty ? componentProperty.ContentType : null);

    /// <summary>
    /// Applies only when Format is "json" in any casing. An item type without a list counterpart
    /// returns null and falls through. For example, an Array of Boolean with format "json" passes
    /// the special and component mappers and ends as a List of PropertyBoolean.
    /// </summary>
    private InternalPropertyTypeInfo? MapToInternalJsonListType(PropertyTypeInfo typeInfo)
    {
        if (!StringComparer.OrdinalIgnoreCase.Equals(typeInfo.Format, "json"))
        {
            return null;
        }

        var systemListPropertyType = typeInfo.ItemType switch
        {
            PropertyDataType.String => _propertyDefinitionTypeRepository.Load(typeof(PropertyStringList)),
            PropertyDataType.Integer => _propertyDefinitionTypeRepository.Load(typeof(PropertyIntegerList)),
            PropertyDataType.Float => _propertyDefinitionTypeRepository.Load(typeof(PropertyDoubleList)),
            PropertyDataType.DateTime => _propertyDefinitionTypeRepository.Load(typeof(PropertyDateList)),
            PropertyDataType.ContentReference => _propertyDefinitionTypeRepository.Load(typeof(PropertyContentReferenceList)),
            _ => null,
        };

        // A null from Load also falls through to the later mappers instead of producing a null
        // type.
        if (systemListPropertyType is not null)
        {
            return new(systemListPropertyType, PropertyDefinitionKind.Value);
        }
        return null;
    }

    /// <summary>
    /// Any non-empty format other than the two names below returns null. The content-area case is
    /// reached only without a format, so an Array of Content with a format instead reaches the
    /// standard mapper and becomes a List of PropertyContentAreaItem unless that format names a
    /// type.
    /// </summary>
    private InternalPropertyTypeInfo? MapToInternalSpecialType(PropertyTypeInfo typeInfo)
    {
        if (typeInfo.Format is { Length: > 0 })
        {
            if (StringComparer.OrdinalIgnoreCase.Equals(typeInfo.Format, "categorization"))
            {
                return new(_propertyDefinitionTypeRepository.Load(typeof(PropertyCategory))!, PropertyDefinitionKind.Value);
            }
            else if (StringComparer.OrdinalIgnoreCase.Equals(typeInfo.Format, "LinkCollection"))
            {
                return new(_propertyDefinitionTypeRepository.Load(typeof(PropertyLinkCollection))!, PropertyDefinitionKind.Value);
            }
        }
        else if (typeInfo.Type == PropertyDataType.Array && typeInfo.ItemType == PropertyDataType.Content)
        {
            return new(_propertyDefinitionTypeRepository.Load(typeof(PropertyContentArea))!, PropertyDefinitionKind.Value);
        }
        return null;
    }

    /// <summary>
    /// Arrays become List kind built from the item type and item format; everything else is a
    /// single Value of its own type and format.
    /// </summary>
    private InternalPropertyTypeInfo MapToInternalStandardType(PropertyTypeInfo typeInfo) =>
        typeInfo.Type == PropertyDataType.Array
            ? new(MapToPropertyDefinitionType(typeInfo.ItemType, typeInfo.ItemFormat), PropertyDefinitionKind.List)
            : new(MapToPropertyDefinitionType(typeInfo.Type, typeInfo.Format), PropertyDefinitionKind.Value);

    /// <summary>
    /// A single component maps to Value and an array of components to List. Both take the block
    /// definition named by the relevant content type.
    /// </summary>
    private InternalPropertyTypeInfo? MapToInternalComponentType(PropertyTypeInfo typeInfo)
    {
        if (typeInfo.Type == PropertyDataType.Component)
        {
            return new(LoadComponentDefinitionType(typeInfo.ContentType), PropertyDefinitionKind.Value);
        }
        else if (typeInfo.Type == PropertyDataType.Array && typeInfo.ItemType == PropertyDataType.Component)
        {
            return new(LoadComponentDefinitionType(typeInfo.ItemContentType), PropertyDefinitionKind.List);
        }
        return null;
    }

    /// <summary>
    /// A format naming a known definition type wins over the data type: String with "shortString"
    /// becomes PropertyString, not PropertyLongString. An unmatched format falls back to the data
    /// type. A type with no case here, such as Array nested in Array or Component, throws
    /// InvalidModelException.
    /// </summary>
    private PropertyDefinitionType MapToPropertyDefinitionType(PropertyDataType dataType, string? format)
    {
        if (!string.IsNullOrEmpty(format) &&
            LoadPropertyDefinitionTypeByName(format) is PropertyDefinitionType propertyDefinitionType)
        {
            return propertyDefinitionType;
        }

        return dataType switch
        {
            PropertyDataType.String => _propertyDefinitionTypeRepository.Load(typeof(PropertyLongString)),
            PropertyDataType.Boolean => _propertyDefinitionTypeRepository.Load(typeof(PropertyBoolean)),
            PropertyDataType.Integer => _propertyDefinitionTypeRepository.Load(typeof(PropertyNumber)),
            PropertyDataType.Float => _propertyDefinitionTypeRepository.Load(typeof(PropertyFloatNumber)),
            PropertyDataType.DateTime => _propertyDefinitionTypeRepository.Load(typeof(PropertyDate)),
            PropertyDataType.ContentReference => _propertyDefinitionTypeRepository.Load(typeof(PropertyContentReference)),
            PropertyDataType.Content => _propertyDefinitionTypeRepository.Load(typeof(PropertyContentAreaItem)),
            PropertyDataType.Binary => _propertyDefinitionTypeRepository.Load(typeof(PropertyBlob)),
            PropertyDataType.Url => _propertyDefinitionTypeRepository.Load(typeof(PropertyUrl)),
            _ => throw new InvalidModelException($"The property type '{dataType}' is not a known type.", nameof(ContentTypeProperty.Type)),
        };
    }

    /// <summary>
    /// The content type is required and must resolve by name. It is accepted only when it is a
    /// block definition type or a key of SystemComponentTypes.PublicComponents; otherwise
    /// InvalidContentTypeException is thrown.
    /// </summary>
    private PropertyDefinitionType LoadComponentDefinitionType(string? contentType)
    {
        if (string.IsNullOrEmpty(contentType))
        {
            throw new InvalidModelException($"A component property must include a content type.");
        }

        var propertyDefinitionType = LoadPropertyDefinitionTypeByName(contentType)
            ?? throw new InvalidContentTypeException($"The content type '{contentType}' does not match an existing content type.");

        if (propertyDefinitionType is BlockPropertyDefinitionType || SystemComponentTypes.PublicComponents.ContainsKey(contentType))
        {
            return propertyDefinitionType;
        }

        throw new InvalidContentTypeException($"The content type '{contentType}' cannot be used as a component property content type.");
    }

    /// <summary>
    /// Lower-cases once, so the five aliases match in any casing; "shortString" and "selectOne"
    /// produced by MapToPublicSpecialType resolve back here. Any other name scans every definition
    /// type and takes the first whose Name matches case-insensitively, or null.
    /// </summary>
    private PropertyDefinitionType? LoadPropertyDefinitionTypeByName(string name) =>
        name.ToLowerInvariant() switch
        {
            "link" => _propertyDefinitionTypeRepository.Load(typeof(PropertyLinkItem)),
            "html" => _propertyDefinitionTypeRepository.Load(typeof(PropertyXhtmlString)),
            "shortstring" => _propertyDefinitionTypeRepository.Load(typeof(PropertyString)),
            "selectone" => _propertyDefinitionTypeRepository.Load(typeof(PropertyDropDownList)),
            "selectmany" => _propertyDefinitionTypeRepository.Load(typeof(PropertyCheckBoxList)),
            _ => _propertyDefinitionTypeRepository.List().FirstOrDefault(x => StringComparer.OrdinalIgnoreCase.Equals(x.Name, name)),
        };

    /// <summary>
    /// Converts an internal <see cref="PropertyDefinition" /> to a content type property equivalent.
    /// </summary>
    public ContentTypeProperty MapToPublic(PropertyDefinition internalProperty, Type? serverModelType)
    {
        // Kind decides whether the mapped type is wrapped as an array of items.
        var typeInfo = MapToPublicType(internalProperty.Type, internalProperty.Kind);

        // When the factory creates no property for the type info, the method returns null to its
        // caller.
        var publicProperty = ContentTypePropertyFactory.CreateContentTypeProperty(typeInfo);
        if (publicProperty is null)
        {
            return null!;
        }
        // Empty formats become null, mirroring how MapToInternal treats null and empty alike.
        publicProperty.Format = string.IsNullOrEmpty(typeInfo.Format) ? null : typeInfo.Format;
        if (publicProperty is ListProperty listProperty)
        {
            listProperty.Items.Format = string.IsNullOrEmpty(typeInfo.ItemFormat) ? null : typeInfo.ItemFormat;
        }

        // Null internal texts become empty strings, the inverse of MapToInternal storing empty
        // input through EmptyToNull.
        publicProperty.Description = internalProperty.HelpText ?? string.Empty;
        publicProperty.DisplayName = internalProperty.EditCaption ?? string.Empty;
        publicProperty.Localized = internalProperty.LanguageSpecific;
        publicProperty.Required = internalProperty.Required;
        publicProperty.Group = internalProperty.Tab?.Name ?? string.Empty;
        publicProperty.SortOrder = internalProperty.FieldOrder;

        // Settings always come from the definition. Validation comes from the server model type
        // and the property name when a model type is given, and from the definition otherwise.
        _settingsMapper.MapToPublic(publicProperty, internalProperty);
        if (serverModelType is null)
        {
            _validationSettingsMapper.MapToPublic(publicProperty, internalProperty);
        }
        else
        {
            _validationSettingsMapper.MapToPublic(publicProperty, serverModelType, internalProperty.Name);
        }

        if (publicProperty is BinaryProperty binaryProperty)
        {
            binaryProperty.ImageDescriptor = MapToPublicImageDescriptor(internalProperty, serverModelType);
        }

        return publicProperty;
    }

    /// <summary>
    /// Attempts to convert an internal <see cref="PropertyDefinitionType"/> to the equivalent <see cref="PropertyTypeInfo" /> to use in the public model definitions.
    /// Types with no trivial mapping keep their data type with <see cref="PropertyTypeInfo.Format"/> set to the property type name.
    /// </summary>
    internal static PropertyTypeInfo MapToPublicType(PropertyDefinitionType propertyDefinitionType, PropertyDefinitionKind? kind = null)
    {
        // Order matters. Special types must precede the standard mapper, which would otherwise map
        // PropertyContentArea and PropertyCategory by data type alone. Json must precede it, or
        // Json lists would become plain Strings. Component must precede it so PropertyLinkItem
        // becomes a "link" component instead of String.
        var info =
            MapToPublicSpecialType(propertyDefinitionType)
            ?? MapToPublicJsonType(propertyDefinitionType)
            ?? MapToPublicComponentType(propertyDefinitionType)
            ?? MapToPublicStandardType(propertyDefinitionType);

        // A List kind over a non-array moves type, content type and format into the item fields
        // and drops the outer format. For example, PropertyString with List becomes Array with
        // ItemType String and ItemFormat "shortString". A type that is already an array, such as a
        // content area, ignores the kind.
        if (kind is not null && kind == PropertyDefinitionKind.List && info.Type != PropertyDataType.Array)
        {
            return new()
            {
                Type = PropertyDataType.Array,
                ItemType = info.Type,
                ItemContentType = info.ContentType,
                ItemFormat = info.Format,
            };
        }

        return info;
    }

    /// <summary>
    /// Subclasses of PropertyUrl map to Url, but only PropertyBlob itself maps to Binary. Within
    /// LongString, content area items become Content and link items become Component. Any unlisted
    /// EPiServer data type throws InvalidOperationException.
    /// </summary>
    internal static PropertyDataType MapToPublicDataType(PropertyDefinitionType pdt) =>
        pdt.DataType switch
        {
            EPiServer.Core.PropertyDataType.Boolean => PropertyDataType.Boolean,
            EPiServer.Core.PropertyDataType.Number => PropertyDataType.Integer,
            EPiServer.Core.PropertyDataType.FloatNumber => PropertyDataType.Float,
            EPiServer.Core.PropertyDataType.Date => PropertyDataType.DateTime,
            EPiServer.Core.PropertyDataType.PageType or EPiServer.Core.PropertyDataType.Json => PropertyDataType.String,
            EPiServer.Core.PropertyDataType.String => pdt.DefinitionType switch
            {
                Type type when type.IsAssignableTo(typeof(PropertyUrl)) => PropertyDataType.Url,
                Type type when type == typeof(PropertyBlob) => PropertyDataType.Binary,
                _ => PropertyDataType.String,
            },
            EPiServer.Core.PropertyDataType.LongString => pdt.DefinitionType switch
            {
                Type type when type == typeof(PropertyContentAreaItem) => PropertyDataType.Content,
                Type type when type == typeof(PropertyLinkItem) => PropertyDataType.Component,
                _ => PropertyDataType.String,
            },
            EPiServer.Core.PropertyDataType.PageReference or EPiServer.Core.PropertyDataType.ContentReference => PropertyDataType.ContentReference,
            EPiServer.Core.PropertyDataType.Block => PropertyDataType.Component,
            EPiServer.Core.PropertyDataType.Category => PropertyDataType.Array,
            EPiServer.Core.PropertyDataType.LinkCollection => PropertyDataType.Array,
            _ => throw new InvalidOperationException($"The {nameof(PropertyDefinitionType)} DataType had an unknown value '{pdt.DataType}'."),
        };

    /// <summary>
    /// For example, a custom definition type named "Rating" with Number data type yields Integer
    /// with Format "Rating", which MapToPropertyDefinitionType resolves back by name.
    /// </summary>
    private static PropertyTypeInfo MapToPublicStandardType(PropertyDefinitionType pdt)
    {
        var dataType = MapToPublicDataType(pdt);

        if (StandardTypes.Contains(pdt.DefinitionType))
        {
            return new(dataType);
        }

        return new()
        {
            Type = dataType,
            Format = pdt.Name,
        };
    }

    /// <summary>
    /// Map the known "system" property types such as "PropertyString".
    /// </summary>
    private static PropertyTypeInfo? MapToPublicSpecialType(PropertyDefinitionType pdt)
    {
        // The formats returned here match the aliases in LoadPropertyDefinitionTypeByName and
        // MapToInternalSpecialType. PropertyCategory's "categorization" returns as
        // PropertyCategory, and a link collection returns only when its Name equals
        // "LinkCollection" in some casing.
        if (pdt.DefinitionType == typeof(PropertyString))
        {
            return new(PropertyDataType.String, "shortString");
        }
        else if (pdt.DefinitionType == typeof(PropertyXhtmlString))
        {
            return new(PropertyDataType.String, "html");
        }
        else if (pdt.DefinitionType == typeof(PropertyContentArea))
        {
            return new(PropertyDataType.Array) { ItemType = PropertyDataType.Content };
        }
        else if (pdt.DefinitionType == typeof(PropertyDropDownList))
        {
            return new(PropertyDataType.String, "selectOne");
        }
        else if (pdt.DefinitionType == typeof(PropertyCheckBoxList))
        {
            return new(PropertyDataType.String, "selectMany");
        }
        else if (pdt.DefinitionType == typeof(PropertyCategory))
        {
            return new(PropertyDataType.Array) { ItemType = PropertyDataType.Integer, Format = "categorization" };
        }
        else if (pdt.DefinitionType == typeof(PropertyLinkCollection))
        {
            return new(PropertyDataType.Array) { ItemType = PropertyDataType.Component, ItemContentType = "link", Format = pdt.Name };
        }
        return null;
    }

    /// <summary>
    /// Maps the JSON lists, which are strings with a "json" format suffix.
    /// </summary>
    private static PropertyTypeInfo? MapToPublicJsonType(PropertyDefinitionType pdt)
    {
        // Each known list type becomes an Array in "json" format, which MapToInternalJsonListType
        // maps back. Any other Json type becomes a String whose format is its Name, to be found
        // again by name.
        if (pdt.DataType == EPiServer.Core.PropertyDataType.Json)
        {
            if (pdt.DefinitionType == typeof(PropertyStringList))
            {
                return new(PropertyDataType.Array) { ItemType = PropertyDataType.String, Format = "json" };
            }
            else if (pdt.DefinitionType == typeof(PropertyIntegerList))
            {
                return new(PropertyDataType.Array) { ItemType = PropertyDataType.Integer, Format = "json" };
            }
            else if (pdt.DefinitionType == typeof(PropertyDateList))
            {
                return new(PropertyDataType.Array) { ItemType = PropertyDataType.DateTime, Format = "json" };
            }
            else if (pdt.DefinitionType == typeof(PropertyDoubleList))
            {
                return new(PropertyDataType.Array) { ItemType = PropertyDataType.Float, Format = "json" };
            }
            else if (pdt.DefinitionType == typeof(PropertyContentReferenceList))
            {
                return new(PropertyDataType.Array) { ItemType = PropertyDataType.ContentReference, Format = "json" };
            }
            return new(PropertyDataType.String) { Format = pdt.Name };
        }
        return null;
    }

    /// <summary>
    /// Block types publish their BlockType name as content type, which LoadComponentDefinitionType
    /// resolves by scanning definition names.
    /// </summary>
    private static PropertyTypeInfo? MapToPublicComponentType(PropertyDefinitionType pdt)
    {
        if (pdt.DefinitionType == typeof(PropertyLinkItem))
        {
            return new(PropertyDataType.Component) { ContentType = "link" };
        }
        else if (pdt is BlockPropertyDefinitionType blockPropertyDefinitionType)
        {
            return new(PropertyDataType.Component) { ContentType = blockPropertyDefinitionType.BlockType.Name };
        }
        return null;
    }

    /// <summary>
    /// When a server model type is given, only its attribute counts and any stored descriptor is
    /// ignored. Without one, the descriptor stored on the definition is used.
    /// </summary>
    private static ImageDescriptor? MapToPublicImageDescriptor(PropertyDefinition propertyDefinition, Type? serverModelType)
    {
        if (serverModelType is null)
        {
            if (propertyDefinition.ImageDescriptor is EPiServer.DataAbstraction.ImageDescriptor imageDescriptor)
            {
                return new(imageDescriptor.Width, imageDescriptor.Height) { Pregenerated = imageDescriptor.Pregenerated };
            }
        }
        else if (TryGetImageDescriptor(serverModelType, propertyDefinition.Name, out var attribute))
        {
            return new(attribute.Width, attribute.Height) { Pregenerated = attribute.Pregenerated };
        }

        return null;
    }

    /// <summary>
    /// Looks only at a public instance property with that name. It returns false when no such
    /// property exists or it lacks the attribute, leaving imageDescriptor null.
    /// </summary>
    internal static bool TryGetImageDescriptor(Type modelType, string propertyName, [MaybeNullWhen(false)] out ImageDescriptorAttribute imageDescriptor)
    {
        var propertyInfo = modelType.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);
        imageDescriptor = propertyInfo?.GetCustomAttribute<ImageDescriptorAttribute>();

        return imageDescriptor is not null;
    }

    /// <summary>
    /// Deconstructed directly in MapToInternal. Type is nullable because repository loads can
    /// return null, and the chain's ?? checks the whole value, not this field.
    /// </summary>
    internal record struct InternalPropertyTypeInfo(PropertyDefinitionType? Type, PropertyDefinitionKind? Kind = null);
}
