/*
 * Routes validation mapping for one content type property to the first registered property mapper
 * whose CanMap accepts the property's runtime type. Stored CMS settings, validation attributes on
 * a CLR model property, and the public-to-internal direction each go through the same first-match
 * search. Because the search stops at the first match, mapper order decides which one wins when
 * several accept a type.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;

using EPiServer.Validation;

using Microsoft.Extensions.Logging;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping;

internal class ValidationSettingsMapper
{
    private readonly IPropertyValidationSettingsRepository _epiRepository;
    private readonly List<PropertyDefinitions.PropertyValidationSettingsMapper> _propertyMappers;

    /// <summary>
    /// Leaves both fields unset; intended only for types that override the virtual members.
    /// </summary>
    protected ValidationSettingsMapper() { }

    public ValidationSettingsMapper(
        IPropertyValidationSettingsRepository epiRepository,
        IEnumerable<PropertyDefinitions.PropertyValidationSettingsMapper> propertyMappers)
    {
        _epiRepository = epiRepository ?? throw new ArgumentNullException(nameof(epiRepository));
        // The mappers are copied into a list, which fixes the search order for every call.
        _propertyMappers = propertyMappers?.ToList() ?? throw new ArgumentNullException(nameof(propertyMappers));
    }

    public virtual void MapToPublic(
        Models.PropertyDefinitions.ContentTypeProperty contentTypeProperty,
        EPiServer.DataAbstraction.PropertyDefinition propertyDefinition)
    {
        // Settings are listed from the repository before a mapper is sought, even when no mapper
        // matches.
        var validationSettings = _epiRepository.List(propertyDefinition);

        // Only the first accepting mapper runs. If none accepts, the property is left as it was.
        foreach (var mapper in _propertyMappers)
        {
            if (mapper.CanMap(contentTypeProperty.GetType()))
            {
                mapper.MapToPublic(contentTypeProperty, validationSettings);
                return;
            }
        }
    }

    public virtual void MapToPublic(
        Models.PropertyDefinitions.ContentTypeProperty contentTypeProperty,
        Type modelType,
        string propertyName)
    {
        // Only public instance properties are considered. A missing property maps nothing, and
        // GetProperty throws AmbiguousMatchException if two such properties share the name.
        var property = modelType.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);
        if (property is null) return;

        // Collects every ValidationAttribute subclass on the property; each mapper picks out the
        // kinds it understands.
        var attributes = property.GetCustomAttributes<ValidationAttribute>();

        foreach (var mapper in _propertyMappers)
        {
            if (mapper.CanMap(contentTypeProperty.GetType()))
            {
                mapper.MapToPublic(contentTypeProperty, attributes);
                return;
            }
        }
    }

    public IEnumerable<EPiServer.Validation.IPropertyValidationSettings> MapToInternal(
        Models.PropertyDefinitions.IContentTypeProperty contentTypeProperty)
    {
        // First accepting mapper wins. An unmatched property type yields an empty sequence rather
        // than null.
        foreach (var mapper in _propertyMappers)
        {
            if (mapper.CanMap(contentTypeProperty.GetType()))
            {
                return mapper.MapToInternal(contentTypeProperty);
            }
        }

        return Enumerable.Empty<EPiServer.Validation.IPropertyValidationSettings>();
    }
}

internal static partial class ValidationSettingsMapperLoggerExtensions
{
    /// <summary>
    /// Source-generated warning message; it names the validation type and the property it could not
    /// be mapped to.
    /// </summary>
    [LoggerMessage(
        EventId = -1,
        Level = LogLevel.Warning,
        Message = "Custom validation of type '{ValidationType}' is defined for property '{PropertyName}' which cant be mapped to content type property.")]
    public static partial void UnknownCustomValidation(
        this ILogger<ValidationSettingsMapper> logger,
        Type validationType,
        string propertyName);
}
