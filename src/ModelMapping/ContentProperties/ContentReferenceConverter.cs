/*
 * Converts ContentReference properties between the host's ContentReference and the public
 * reference model. The internal mapping and the public mapping are also called directly by
 * ContentAreaItemConverter, which runs Validate first and then MapContentReferenceToInternal, the
 * same order ToInternal uses here. References that cannot be resolved can still be carried by
 * guid, through UnresolvedContentReference or the property's GuidValue, whenever validation is
 * skipped.
 */
using EPiServer.Core;
using Dalnonix.Cms.Preview1.Content.Models;
using System;
using ContentReference = EPiServer.Core.ContentReference;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties;

internal class ContentReferenceConverter : PropertyConverter<PropertyContentReference, ContentReference, Content.Models.ContentReference>
{
    private readonly ContentReferenceMapper _contentReferenceMapper;

    public ContentReferenceConverter(ContentReferenceMapper contentReferenceMapper)
    {
        _contentReferenceMapper = contentReferenceMapper;
    }

    public override ContentReference GetInternalValue(PropertyContentReference propertyData, PropertyMappingContext context)
    {
        return propertyData.ContentLink;
    }

    public override void SetInternalValue(PropertyContentReference propertyData, ContentReference internalValue)
    {
        // An unresolved reference only sets GuidValue and leaves ContentLink untouched, so the
        // guid can be read back by ToPublic through CurrentProperty.
        if (internalValue is UnresolvedContentReference unresolved)
        {
            propertyData.GuidValue = unresolved.ContentGuid;
            return;
        }

        propertyData.ContentLink = internalValue;
    }

    public override ContentReference ToInternal(Content.Models.ContentReference publicValue, PropertyMappingContext context)
    {
        Validate(publicValue, context);
        return MapContentReferenceToInternal(publicValue, context);
    }

    /// <summary>
    /// The only checks are for locale and version; the value is returned unchanged so that callers
    /// can chain on it.
    /// </summary>
    public Content.Models.ContentReference Validate(Content.Models.ContentReference publicValue, PropertyMappingContext context)
    {
        if (publicValue.HasLocale())
        {
            throw new InvalidModelException("It is currently not supported to specify 'Locale' for 'ContentReference' properties.", context.Key);
        }
        if (publicValue.HasVersion())
        {
            throw new InvalidModelException("It is currently not supported to specify 'Version' for 'ContentReference' properties.", context.Key);
        }
        return publicValue;
    }

    public override Content.Models.ContentReference ToPublic(ContentReference internalProperty, PropertyMappingContext mappingContext)
    {
        // The guid is only available when the property being mapped is itself a
        // PropertyContentReference.
        Guid? contentGuid = mappingContext.CurrentProperty is PropertyContentReference contentReferenceProperty
            ? contentReferenceProperty.GuidValue
            : null;

        return MapContentReferenceToPublic(internalProperty, contentGuid);
    }

    internal Content.Models.ContentReference MapContentReferenceToPublic(ContentReference contentLink, Guid? contentGuid)
    {
        // The fallbacks are checked in order: a usable link first, then the explicit guid, then
        // the guid inside an unresolved reference, and finally Empty.
        if (!ContentReference.IsNullOrEmpty(contentLink))
        {
            return _contentReferenceMapper.MapToPublic(contentLink);
        }
        if (contentGuid.HasValue)
        {
            return new Content.Models.ContentReference(ContentKey.FormatAsKey(contentGuid.Value));
        }
        if (contentLink is UnresolvedContentReference unresolved)
        {
            return new Content.Models.ContentReference(ContentKey.FormatAsKey(unresolved.ContentGuid));
        }

        return Content.Models.ContentReference.Empty;
    }

    internal ContentReference MapContentReferenceToInternal(Content.Models.ContentReference contentReference, PropertyMappingContext context)
    {
        var resultContentRef = _contentReferenceMapper.MapToInternal(contentReference.Key);

        if (ContentReference.IsNullOrEmpty(resultContentRef))
        {
            // With validation on, an empty public reference and a missing target both throw, each
            // with its own message.
            if (!context.SkipValidation)
            {
                throw new InvalidModelException(contentReference.IsEmpty()
                    ? "The content reference does not have a value."
                    : $"Referenced content '{contentReference}' does not exist.", context.Key);
            }

            // With validation skipped, a key that parses as a guid becomes an
            // UnresolvedContentReference. Any other key returns the mapper's empty or null result
            // as it is.
            if (ContentKey.TryParseToGuid(contentReference.Key, out Guid contentGuid))
            {
                resultContentRef = new UnresolvedContentReference(contentGuid);
            }
        }

        return resultContentRef;
    }
}
