/*
 * Converts content-area items between the host's ContentAreaItem and the public content component
 * model, in both directions. An item is either an inline block, built from a content type key and
 * a property bag, or a reference to other content resolved through ContentReferenceConverter.
 * ToInternal takes the inline path when ContentType is set and the reference path otherwise, then
 * copies segments, segmentation group and display option onto the item. ToPublic reverses both
 * paths. Block properties are mapped one at a time through the context's PropertyDataMapper, and
 * visitor groups are stored internally as id strings but exposed publicly as names.
 */
using EPiServer.Core;
using EPiServer.Core.Html.StringParsing;
using EPiServer.DataAbstraction;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.SpecializedProperties;
using Dalnonix.Cms.Preview1.Content.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties;

// The public repository shares this name in an enclosing namespace, so the host's is named here.
using IContentTypeRepository = EPiServer.DataAbstraction.IContentTypeRepository;

internal class ContentAreaItemConverter : PropertyConverter<PropertyContentAreaItem, ContentAreaItem, IContentComponent>
{
    /// <summary>
    /// Render setting name that convention based displaying utilizes.
    /// </summary>
    private static readonly string InlineBlockName = "data-inlineblockname";

    /// <summary>
    /// Every item without AllowedRoles is given this same static list instance as its Segments.
    /// </summary>
    private static readonly IList<string> EmptySegments = new List<string>();

    private readonly IVisitorGroupRepository _visitorGroupRepository;
    private readonly ContentTypeMapper _contentTypeMapper;
    private readonly IContentTypeRepository _epiContentTypeRepository;
    private readonly ContentReferenceConverter _contentReferenceConverter;
    private readonly IBlockPropertyFactory _epiBlockPropertyFactory;

    public ContentAreaItemConverter(IVisitorGroupRepository visitorGroupRepository,
        ContentTypeMapper contentTypeMapper,
        IContentTypeRepository epiContentTypeRepository,
        ContentReferenceConverter contentReferenceConverter,
        IBlockPropertyFactory epiBlockPropertyFactory)
    {
        _visitorGroupRepository = visitorGroupRepository;
        _contentTypeMapper = contentTypeMapper;
        _epiContentTypeRepository = epiContentTypeRepository;
        _contentReferenceConverter = contentReferenceConverter;
        _epiBlockPropertyFactory = epiBlockPropertyFactory;
    }

    public override ContentAreaItem GetInternalValue(PropertyContentAreaItem propertyData, PropertyMappingContext context) => propertyData.Item;

    public override void SetInternalValue(PropertyContentAreaItem propertyData, ContentAreaItem internalValue) => propertyData.Item = internalValue;

    /// <summary>
    /// Exactly one source is used: a non-empty ContentType wins, and Reference is only looked at
    /// when ContentType is empty. Both paths end with the shared settings step and the final
    /// emptiness check.
    /// </summary>
    public override ContentAreaItem ToInternal(IContentComponent contentComponent, PropertyMappingContext context)
    {
        var result = new ContentAreaItem();

        if (!string.IsNullOrEmpty(contentComponent.ContentType))
        {
            result.InlineBlock = CreateInlineBlock(contentComponent, context);

            // A Name is only kept for inline blocks; the reference path below rejects it.
            if (!string.IsNullOrEmpty(contentComponent.Name))
            {
                result.RenderSettings ??= new Dictionary<string, object>();
                result.RenderSettings[InlineBlockName] = contentComponent.Name;
            }
        }
        else if (!Content.Models.ContentReference.IsNullOrEmpty(contentComponent.Reference))
        {
            if (!string.IsNullOrEmpty(contentComponent.Name))
            {
                throw new InvalidModelException("It is not supported to assign 'Name' for a referenced content component.", $"{context.Key}.name");
            }

            // Errors from the reference converter are reported under a key such as
            // "items.reference", so they point at the reference field rather than at the whole
            // component.
            var contentLinkContext = context with { Key = $"{context.Key}.reference" };
            var correctedContentReference = _contentReferenceConverter.Validate(contentComponent.Reference, contentLinkContext);

            // When the context's SkipValidation is false, this call throws for content that cannot
            // be found. Otherwise it can return an empty or guid-only reference instead of
            // throwing.
            result.ContentLink = _contentReferenceConverter.MapContentReferenceToInternal(correctedContentReference, contentLinkContext);

            // If we did not find the corresponding content ref and failed validation, we still want to store
            // a guid based content reference
            if (EPiServer.Core.ContentReference.IsNullOrEmpty(result.ContentLink)
                && ContentKey.TryParseToGuid(correctedContentReference.Key, out Guid contentGuid))
            {
                result.ContentGuid = contentGuid;
            }
        }

        // Settings are applied to both inline and referenced items, before the check below.
        AssignAreaItemSettings(contentComponent, result);

        // This is reached when ContentType and Reference are both empty, or when the reference
        // resolved to nothing and its key was not a guid. The inline path always produces a block
        // or throws first.
        if (result.InlineBlock is null && result.ContentGuid == Guid.Empty && EPiServer.Core.ContentReference.IsNullOrEmpty(result.ContentLink))
        {
            throw new InvalidModelException($"A content component must have either 'reference' or 'contentType' and 'properties' set to a non null instance.", context.Key ?? "");
        }

        return result;
    }

    private BlockData CreateInlineBlock(IContentComponent contentComponent, PropertyMappingContext context)
    {
        var blockType = LoadBlockType(contentComponent, context);
        // The block starts out with the type's default property values. When Content is null, it
        // is returned in that state with no properties assigned.
        var block = _epiBlockPropertyFactory.Create(blockType.GUID);

        if (contentComponent.Content is not null)
        {
            // Example: properties { Heading: null, Body: null } are rejected, while { Heading:
            // null, Body: "x" } are accepted and Heading is then cleared.
            if (!contentComponent.Content.Properties.Any(p => p.Value is not null))
            {
                throw new InvalidModelException("A content component must have at least one non null valued property.", context.Key);
            }

            // Nested property errors get keys such as "items.properties.Heading".
            AssignBlockData(contentComponent.Content, context with { Key = context.Key + ".properties" }, block);
        }

        return block;
    }

    private void AssignAreaItemSettings(IContentComponent contentComponent, ContentAreaItem contentAreaItem)
    {
        if (contentComponent.Segments.Any())
        {
            // Each segment name is turned into a visitor group id string. Names with no matching
            // group are stored unchanged.
            contentAreaItem.AllowedRoles = contentComponent.Segments.Select(s => MapVisitorGroupToInternal(s)).ToArray();
        }

        if (!string.IsNullOrEmpty(contentComponent.SegmentationGroup))
        {
            contentAreaItem.ContentGroup = contentComponent.SegmentationGroup;
        }

        if (!string.IsNullOrEmpty(contentComponent.DisplayOption))
        {
            contentAreaItem.RenderSettings ??= new Dictionary<string, object>();
            contentAreaItem.RenderSettings[ContentFragment.ContentDisplayOptionAttributeName] = contentComponent.DisplayOption;
        }
    }

    private EPiServer.DataAbstraction.ContentType LoadBlockType(IContentComponent contentComponent, PropertyMappingContext context)
    {
        // Content types listed as public system components are rejected, even if a host type with
        // the same key exists.
        if (SystemComponentTypes.PublicComponents.ContainsKey(contentComponent.ContentType))
        {
            throw new InvalidPropertyFormatException($"ContentType '{contentComponent.ContentType}' specified for property '{context.Key}' is not allowed for a content component");
        }
        // The public key is translated to the host's key before the lookup. If Load returns null,
        // the error is reported under ".contentType".
        return _epiContentTypeRepository.Load(ContentTypeMapper.MapKeyToInternal(contentComponent.ContentType))
            ?? throw new InvalidModelException($"Unable to find a content type '{contentComponent.ContentType}'. Please ensure that the provided content type key matches an existing content type.", $"{context.Key}.contentType");
    }

    private void AssignBlockData(object publicValue, PropertyMappingContext context, BlockData block)
    {
        var publicContentData = CastAndValidate<Content.Models.IContentData>(context, publicValue);
        // The loop runs over the block type's own properties, so any public property the type does
        // not define is silently ignored. Any defined property that is missing from the public bag
        // is cleared rather than left at its default.
        foreach (var internalProperty in block.Property)
        {
            if (publicContentData.Properties.TryGetValue(internalProperty.Name, out object? publicPropertyValue))
            {
                context.PropertyDataMapper.MapToInternal(publicPropertyValue, internalProperty, context with { Key = $"{context.Key}.{internalProperty.Name}" });
            }
            else
            {
                context.PropertyDataMapper.ClearProperty(internalProperty);
            }
        }
    }

    public override IContentComponent? ToPublic(ContentAreaItem contentAreaItem, PropertyMappingContext mappingContext)
    {
        // A display option stored as something other than a string becomes an empty string, just
        // like a missing one.
        var displayOptions = (contentAreaItem.RenderSettings is not null
                && contentAreaItem.RenderSettings.TryGetValue(ContentFragment.ContentDisplayOptionAttributeName, out object? displayOptionValue))
                ? displayOptionValue as string ?? string.Empty
                : string.Empty;

        // Items with no inline block are reported as references. An unresolved item with only a
        // ContentGuid still produces a key from that guid.
        if (contentAreaItem.InlineBlock is null)
        {
            return new ContentComponent
            {
                DisplayOption = displayOptions,
                SegmentationGroup = contentAreaItem.ContentGroup ?? string.Empty,
                Segments = contentAreaItem.AllowedRoles is null ? EmptySegments : contentAreaItem.AllowedRoles.Select(r => MapVisitorGroupToPublic(r)).ToList(),
                Reference = _contentReferenceConverter.MapContentReferenceToPublic(contentAreaItem.ContentLink, contentAreaItem.ContentGuid == Guid.Empty ? null : contentAreaItem.ContentGuid)
            };
        }
        // The public content type is found through the block's ContentTypeID, because the block
        // carries no public key of its own.
        var contentType = _contentTypeMapper.MapToPublic(_epiContentTypeRepository.Load(contentAreaItem.InlineBlock.ContentTypeID));
        var name = (contentAreaItem.RenderSettings is not null && contentAreaItem.RenderSettings.TryGetValue(InlineBlockName, out object? nameValue))
                ? nameValue as string ?? string.Empty
                : string.Empty;

        var contentData = new Content.Models.ContentData(contentType);
        // Dalnonix creates blank assetpropertities when reading from db. The public model shouldn't map those
        foreach (var property in contentAreaItem.InlineBlock.Property.Where(p => !p.IsNull))
        {
            // Property names are used as the dictionary keys, and values are mapped in the
            // context's current language.
            contentData.Properties.Add(property.Name, mappingContext.PropertyDataMapper.MapToPublic(property, mappingContext.CurrentLanguage));
        }

        return new ContentComponent
        {
            Name = name,
            DisplayOption = displayOptions,
            SegmentationGroup = contentAreaItem.ContentGroup ?? string.Empty,
            Segments = contentAreaItem.AllowedRoles is null ? EmptySegments : contentAreaItem.AllowedRoles.Select(r => MapVisitorGroupToPublic(r)).ToList(),
            Content = contentData,
        };
    }

    private string MapVisitorGroupToPublic(string visitorGroupStringId)
    {
        // Stored roles that are not guids are returned as they are. A guid whose group no longer
        // exists is returned as its id string.
        if (Guid.TryParse(visitorGroupStringId, out var visitorGroupId))
        {
            return _visitorGroupRepository.Load(visitorGroupId)?.Name ?? visitorGroupStringId;
        }
        else
        {
            return visitorGroupStringId;
        }
    }

    private string MapVisitorGroupToInternal(string visitorGroupName)
    {
        // The match ignores case and takes the first group in list order. For example, "returning"
        // finds a group named "Returning" and stores that group's Id.ToString().
        VisitorGroup? matchingGroup = _visitorGroupRepository.List().FirstOrDefault(
            g => g.Name.Equals(visitorGroupName, StringComparison.OrdinalIgnoreCase));

        return matchingGroup?.Id.ToString() ?? visitorGroupName;
    }
}
