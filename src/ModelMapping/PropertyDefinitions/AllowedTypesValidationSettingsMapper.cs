/*
 * Translates allowed-type and restricted-type validation between the public content type model and
 * the CMS. AllowedTypesValidationSettingsMapper converts type names in both directions. It swaps
 * the CMS block base name for the public component base name and passes every other name to
 * ContentTypeMapper. It also turns CLR model types taken from attributes into public names, using
 * a lazily built index of registered content types. Four property-specific mappers use it to read
 * and write allowed-type settings and attributes for content, content reference and their list
 * forms, and a fifth maps item date ranges for date-time list properties.
 */
using System.ComponentModel.DataAnnotations;

using EPiServer.DataAbstraction;
using EPiServer.DataAbstraction.RuntimeModel;
using EPiServer.DataAnnotations;
using EPiServer.Validation;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.PropertyDefinitions;

// The public repository shares this name in an enclosing namespace, so the host's is named here.
using IContentTypeRepository = EPiServer.DataAbstraction.IContentTypeRepository;

/// <summary>
/// The static members convert by name alone. The instance overload of MapToPublic also needs the
/// content type repository and the base resolver, so the property mappers receive one instance
/// through their constructors.
/// </summary>
internal class AllowedTypesValidationSettingsMapper
{
    /// <summary>
    /// Both names are computed once per process. The name converters compare input against them
    /// case-insensitively, so input that differs only in case still matches.
    /// </summary>
    private static readonly string BlockTypeBase = ContentTypeBase.Block.ToString();
    private static readonly string ComponentBaseType = Models.ContentBaseType.Component.ToString();
    private readonly ContentBaseTypeMapper _contentBaseTypeMapper;
    private readonly IContentTypeBaseResolver _epiContentTypeBaseResolver;
    /// <summary>
    /// Index from CLR model type to registered content type. It is built at first use and then
    /// reused for the life of this instance.
    /// </summary>
    private readonly Lazy<Dictionary<Type, ContentType>> _serverModelContentTypes;

    public AllowedTypesValidationSettingsMapper(
        IContentTypeRepository epiContentTypeRepository,
        ContentBaseTypeMapper contentBaseTypeMapper,
        IContentTypeBaseResolver epiContentTypeBaseResolver)
    {
        // The repository is not queried until the first type lookup. Content types without a model
        // type are dropped, and ToDictionary throws ArgumentException if two content types report
        // the same model type.
        _serverModelContentTypes = new Lazy<Dictionary<Type, ContentType>>(
            () => epiContentTypeRepository
                .List()
                .Where(x => x.ModelType is not null)
                .ToDictionary(x => x.ModelType!));

        _contentBaseTypeMapper = contentBaseTypeMapper ?? throw new ArgumentNullException(nameof(contentBaseTypeMapper));
        _epiContentTypeBaseResolver = epiContentTypeBaseResolver ?? throw new ArgumentNullException(nameof(epiContentTypeBaseResolver));
    }

    /// <summary>
    /// A null sequence yields an empty array instead of throwing. Each name keeps its position, and
    /// the result is materialized so callers get a fixed list.
    /// </summary>
    public static IList<string> MapToPublic(IEnumerable<string> contentTypes)
        => contentTypes?.Select(MapToPublic).ToArray() ?? Array.Empty<string>();

    /// <summary>
    /// For example, input equal to the block base name in any casing returns the component base
    /// name, with no call to ContentTypeMapper. All other names go through ContentTypeMapper.
    /// </summary>
    public static string MapToPublic(string contentType)
    {
        if (StringComparer.OrdinalIgnoreCase.Equals(BlockTypeBase, contentType))
        {
            return ComponentBaseType;
        }
        return ContentTypeMapper.MapKeyToPublic(contentType);
    }

    /// <summary>
    /// Unlike the public overload, a null sequence is passed straight to Select, which throws
    /// ArgumentNullException.
    /// </summary>
    public static List<string> MapToInternal(IEnumerable<string> contentTypes)
        => contentTypes.Select(MapToInternal).ToList();

    /// <summary>
    /// Mirror of the public conversion, so the component base name maps back to the block base name
    /// and a round trip restores it.
    /// </summary>
    public static string MapToInternal(string contentType)
    {
        if (StringComparer.OrdinalIgnoreCase.Equals(ComponentBaseType, contentType))
        {
            return BlockTypeBase;
        }
        return ContentTypeMapper.MapKeyToInternal(contentType);
    }

    /// <summary>
    /// Iterator method: nothing runs, including the lazy repository query, until the caller
    /// enumerates the result. The attribute mappers below force this with ToList. Each input type
    /// is tried three ways in order: exact registered model type, then resolvable content base
    /// type, then all registered types assignable to it.
    /// </summary>
    public IEnumerable<string> MapToPublic(Type[] serverModelTypes)
    {
        // Only the exact single-element case is skipped. IContentData listed alongside other types
        // goes through the loop below.
        if (serverModelTypes.Length == 1 && serverModelTypes[0] == typeof(EPiServer.Core.IContentData))
        {
            // CMS 12 sets this type when model type not found
            yield break;
        }

        foreach (var modelType in serverModelTypes)
        {
            // A type registered as a content model yields its content type name, converted through
            // the static name mapping.
            if (_serverModelContentTypes.Value.TryGetValue(modelType, out var epiContentType))
            {
                yield return MapToPublic(epiContentType.Name);
                continue;
            }

            // Types that are not registered themselves but resolve to a CMS base type yield the
            // public base type name instead.
            var contentTypeBase = _epiContentTypeBaseResolver.Resolve(modelType);
            if (contentTypeBase != ContentTypeBase.Undefined)
            {
                var contentBaseType = _contentBaseTypeMapper.MapToPublic(contentTypeBase);
                yield return contentBaseType.ToString();
                continue;
            }

            // CMS does not support adding derived types as allowed types,
            // but this mapper should return types which can be exposed out of CMS delivery API.
            // Since we have a custom route value type, the allowed types are exposed as the
            // custom route value. Add also derived types base on custom route value type.
            foreach (var derivedEpiContentType in _serverModelContentTypes.Value.Values)
            {
                // Matches the type itself and any subclass or implementer. For example, an
                // interface implemented by two registered model types yields both of their names.
                // Names are not de-duplicated across input types.
                if (modelType.IsAssignableFrom(derivedEpiContentType.ModelType))
                {
                    yield return MapToPublic(derivedEpiContentType.Name);
                }
            }
        }
    }
}

/// <summary>
/// Maps allowed and restricted item types for content list properties. The type lists live on the
/// list's item definition rather than on the property.
/// </summary>
internal class ContentListPropertyValidationSettingsMapper
    : ListPropertyValidationSettingsMapper<Models.PropertyDefinitions.ContentListItem, Models.PropertyDefinitions.IContentListItem>
{
    private readonly AllowedTypesValidationSettingsMapper _allowedTypesMapper;

    public ContentListPropertyValidationSettingsMapper(AllowedTypesValidationSettingsMapper allowedTypesMapper)
    {
        _allowedTypesMapper = allowedTypesMapper ?? throw new ArgumentNullException(nameof(allowedTypesMapper));
    }

    /// <summary>
    /// Yields a single settings object when either list has entries, and nothing when both are
    /// empty. Both lists are always copied, so an empty restricted list travels with a non-empty
    /// allowed one.
    /// </summary>
    protected override IEnumerable<IPropertyValidationSettings> MapToInternal(Models.PropertyDefinitions.IListProperty<Models.PropertyDefinitions.IContentListItem> property)
    {
        if (property.Items.AllowedTypes.Any()
            || property.Items.RestrictedTypes.Any())
        {
            yield return new AllowedTypesValidationSettings
            {
                AllowedTypes = AllowedTypesValidationSettingsMapper.MapToInternal(property.Items.AllowedTypes),
                RestrictedTypes = AllowedTypesValidationSettingsMapper.MapToInternal(property.Items.RestrictedTypes),
            };
        }
    }

    /// <summary>
    /// Any settings kind other than AllowedTypesValidationSettings is ignored, and the property
    /// keeps its current lists.
    /// </summary>
    protected override void MapToPublic(Models.PropertyDefinitions.ListProperty<Models.PropertyDefinitions.ContentListItem, Models.PropertyDefinitions.IContentListItem> property, IPropertyValidationSettings validationSetting)
    {
        if (validationSetting is AllowedTypesValidationSettings validationSettings)
        {
            property.Items.AllowedTypes = AllowedTypesValidationSettingsMapper.MapToPublic(validationSettings.AllowedTypes);
            property.Items.RestrictedTypes = AllowedTypesValidationSettingsMapper.MapToPublic(validationSettings.RestrictedTypes);
        }
    }

    /// <summary>
    /// Attribute types are CLR types, so the instance mapper is used. ToList runs its deferred
    /// lookup here, and the property gets a fixed list.
    /// </summary>
    protected override void MapToPublic(Models.PropertyDefinitions.ListProperty<Models.PropertyDefinitions.ContentListItem, Models.PropertyDefinitions.IContentListItem> property, ValidationAttribute serverModelAttribute)
    {
        if (serverModelAttribute is AllowedTypesAttribute attribute)
        {
            property.Items.AllowedTypes = _allowedTypesMapper.MapToPublic(attribute.AllowedTypes).ToList();
            property.Items.RestrictedTypes = _allowedTypesMapper.MapToPublic(attribute.RestrictedTypes).ToList();
        }
    }
}

/// <summary>
/// Same mapping as the list form, but the type lists sit directly on a single content property.
/// </summary>
internal class ContentPropertyValidationSettingsMapper
    : PropertyValidationSettingsMapper<Models.PropertyDefinitions.ContentProperty, Models.PropertyDefinitions.IContentProperty>
{
    private readonly AllowedTypesValidationSettingsMapper _allowedTypesMapper;

    public ContentPropertyValidationSettingsMapper(AllowedTypesValidationSettingsMapper allowedTypesMapper)
    {
        _allowedTypesMapper = allowedTypesMapper ?? throw new ArgumentNullException(nameof(allowedTypesMapper));
    }

    /// <summary>
    /// No setting is produced when both lists are empty, so the CMS receives nothing to store.
    /// </summary>
    protected override IEnumerable<IPropertyValidationSettings> MapToInternal(
        Models.PropertyDefinitions.IContentProperty property)
    {
        if (property.AllowedTypes.Any()
            || property.RestrictedTypes.Any())
        {
            yield return new AllowedTypesValidationSettings()
            {
                AllowedTypes = AllowedTypesValidationSettingsMapper.MapToInternal(property.AllowedTypes),
                RestrictedTypes = AllowedTypesValidationSettingsMapper.MapToInternal(property.RestrictedTypes),
            };
        }
    }

    /// <summary>
    /// Only allowed-type settings are read; others leave the property unchanged.
    /// </summary>
    protected override void MapToPublic(
        Models.PropertyDefinitions.ContentProperty property,
        IPropertyValidationSettings validationSetting)
    {
        if (validationSetting is AllowedTypesValidationSettings validationSettings)
        {
            property.AllowedTypes = AllowedTypesValidationSettingsMapper.MapToPublic(validationSettings.AllowedTypes);
            property.RestrictedTypes = AllowedTypesValidationSettingsMapper.MapToPublic(validationSettings.RestrictedTypes);
        }
    }

    /// <summary>
    /// Converts the CLR types on an AllowedTypesAttribute into public names through the
    /// repository-backed lookup.
    /// </summary>
    protected override void MapToPublic(
        Models.PropertyDefinitions.ContentProperty property,
        ValidationAttribute serverModelAttribute)
    {
        if (serverModelAttribute is AllowedTypesAttribute attribute)
        {
            property.AllowedTypes = _allowedTypesMapper.MapToPublic(attribute.AllowedTypes).ToList();
            property.RestrictedTypes = _allowedTypesMapper.MapToPublic(attribute.RestrictedTypes).ToList();
        }
    }
}

/// <summary>
/// Content reference list counterpart; the type lists are read from and written to the item
/// definition.
/// </summary>
internal class ContentReferenceListPropertyValidationSettingsMapper
    : ListPropertyValidationSettingsMapper<Models.PropertyDefinitions.ContentReferenceListItem, Models.PropertyDefinitions.IContentReferenceListItem>
{
    private readonly AllowedTypesValidationSettingsMapper _allowedTypesMapper;

    public ContentReferenceListPropertyValidationSettingsMapper(AllowedTypesValidationSettingsMapper allowedTypesMapper)
    {
        _allowedTypesMapper = allowedTypesMapper ?? throw new ArgumentNullException(nameof(allowedTypesMapper));
    }

    /// <summary>
    /// Yields one allowed-types setting only if the item definition restricts types in either
    /// direction.
    /// </summary>
    protected override IEnumerable<IPropertyValidationSettings> MapToInternal(
        Models.PropertyDefinitions.IListProperty<Models.PropertyDefinitions.IContentReferenceListItem> property)
    {
        if (property.Items.AllowedTypes.Any()
            || property.Items.RestrictedTypes.Any())
        {
            yield return new AllowedTypesValidationSettings()
            {
                AllowedTypes = AllowedTypesValidationSettingsMapper.MapToInternal(property.Items.AllowedTypes),
                RestrictedTypes = AllowedTypesValidationSettingsMapper.MapToInternal(property.Items.RestrictedTypes),
            };
        }
    }

    /// <summary>
    /// Settings of other kinds are skipped without error.
    /// </summary>
    protected override void MapToPublic(
        Models.PropertyDefinitions.ListProperty<Models.PropertyDefinitions.ContentReferenceListItem, Models.PropertyDefinitions.IContentReferenceListItem> property,
        IPropertyValidationSettings validationSetting)
    {
        if (validationSetting is AllowedTypesValidationSettings validationSettings)
        {
            property.Items.AllowedTypes = AllowedTypesValidationSettingsMapper.MapToPublic(validationSettings.AllowedTypes);
            property.Items.RestrictedTypes = AllowedTypesValidationSettingsMapper.MapToPublic(validationSettings.RestrictedTypes);
        }
    }

    /// <summary>
    /// ToList materializes the type lookup, so the item definition holds a fixed list.
    /// </summary>
    protected override void MapToPublic(Models.PropertyDefinitions.ListProperty<Models.PropertyDefinitions.ContentReferenceListItem, Models.PropertyDefinitions.IContentReferenceListItem> property, ValidationAttribute serverModelAttribute)
    {
        if (serverModelAttribute is AllowedTypesAttribute attribute)
        {
            property.Items.AllowedTypes = _allowedTypesMapper.MapToPublic(attribute.AllowedTypes).ToList();
            property.Items.RestrictedTypes = _allowedTypesMapper.MapToPublic(attribute.RestrictedTypes).ToList();
        }
    }
}

/// <summary>
/// Single content reference counterpart, with the lists directly on the property.
/// </summary>
internal class ContentReferencePropertyValidationSettingsMapper
    : PropertyValidationSettingsMapper<Models.PropertyDefinitions.ContentReferenceProperty, Models.PropertyDefinitions.IContentReferenceProperty>
{
    private readonly AllowedTypesValidationSettingsMapper _allowedTypesMapper;

    public ContentReferencePropertyValidationSettingsMapper(AllowedTypesValidationSettingsMapper allowedTypesMapper)
    {
        _allowedTypesMapper = allowedTypesMapper ?? throw new ArgumentNullException(nameof(allowedTypesMapper));
    }

    /// <summary>
    /// Empty allowed and restricted lists produce no setting at all.
    /// </summary>
    protected override IEnumerable<IPropertyValidationSettings> MapToInternal(
        Models.PropertyDefinitions.IContentReferenceProperty property)
    {
        if (property.AllowedTypes.Any()
            || property.RestrictedTypes.Any())
        {
            yield return new AllowedTypesValidationSettings()
            {
                AllowedTypes = AllowedTypesValidationSettingsMapper.MapToInternal(property.AllowedTypes),
                RestrictedTypes = AllowedTypesValidationSettingsMapper.MapToInternal(property.RestrictedTypes),
            };
        }
    }

    /// <summary>
    /// Non-matching settings kinds leave the property untouched.
    /// </summary>
    protected override void MapToPublic(Models.PropertyDefinitions.ContentReferenceProperty property, IPropertyValidationSettings validationSetting)
    {
        if (validationSetting is AllowedTypesValidationSettings validationSettings)
        {
            property.AllowedTypes = AllowedTypesValidationSettingsMapper.MapToPublic(validationSettings.AllowedTypes);
            property.RestrictedTypes = AllowedTypesValidationSettingsMapper.MapToPublic(validationSettings.RestrictedTypes);
        }
    }

    /// <summary>
    /// Attribute types are resolved into public names using the shared instance mapper.
    /// </summary>
    protected override void MapToPublic(Models.PropertyDefinitions.ContentReferenceProperty property, ValidationAttribute serverModelAttribute)
    {
        if (serverModelAttribute is AllowedTypesAttribute attribute)
        {
            property.AllowedTypes = _allowedTypesMapper.MapToPublic(attribute.AllowedTypes).ToList();
            property.RestrictedTypes = _allowedTypesMapper.MapToPublic(attribute.RestrictedTypes).ToList();
        }
    }
}

/// <summary>
/// Maps minimum and maximum item dates for date-time list properties.
/// </summary>
internal class DateTimeListPropertyValidationSettingsMapper
    : ListPropertyValidationSettingsMapper<Models.PropertyDefinitions.DateTimeListItem, Models.PropertyDefinitions.IDateTimeListItem>
{
    protected override IEnumerable<IPropertyValidationSettings> MapToInternal(
        Models.PropertyDefinitions.IListProperty<Models.PropertyDefinitions.IDateTimeListItem> property)
    {
        // No bounds means no setting. A single bound is enough to emit one, with the other left
        // null.
        if (property.Items.Maximum is null && property.Items.Minimum is null)
        {
            yield break;
        }

        // Offsets are normalized to UTC. For example, a minimum of 10:00 at offset +02:00 is
        // stored as 08:00 UTC.
        yield return new ItemRangeDateValidationSettings
        {
            Maximum = property.Items.Maximum?.UtcDateTime,
            Minimum = property.Items.Minimum?.UtcDateTime,
        };
    }

    protected override void MapToPublic(
        Models.PropertyDefinitions.ListProperty<Models.PropertyDefinitions.DateTimeListItem, Models.PropertyDefinitions.IDateTimeListItem> property,
        IPropertyValidationSettings validationSetting)
    {
        // Only item range date settings apply. Both bounds are overwritten, including with null,
        // when such a setting is found.
        if (validationSetting is ItemRangeDateValidationSettings validationSettings)
        {
            property.Items.Minimum = validationSettings.Minimum;
            property.Items.Maximum = validationSettings.Maximum;
        }
    }

    protected override void MapToPublic(
        Models.PropertyDefinitions.ListProperty<Models.PropertyDefinitions.DateTimeListItem, Models.PropertyDefinitions.IDateTimeListItem> property,
        ValidationAttribute serverModelAttribute)
    {
        // An item range attribute whose operand type is not DateTime is ignored, leaving the
        // bounds as they were.
        if (serverModelAttribute is ItemRangeAttribute attribute)
        {
            // The attribute bounds are converted by the date-time property mapper, honouring the
            // attribute's invariant-culture flag.
            if (attribute.OperandType == typeof(DateTime))
            {
                property.Items.Minimum = DateTimePropertyValidationSettingsMapper.ToDateTimeOffset(
                    attribute.Minimum, attribute.ConvertValueInInvariantCulture);
                property.Items.Maximum = DateTimePropertyValidationSettingsMapper.ToDateTimeOffset(
                    attribute.Maximum, attribute.ConvertValueInInvariantCulture);
            }
        }
    }
}
