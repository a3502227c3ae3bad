/*
 * Converts content types between the host CMS model and the public ContentType model, in both
 * directions. The conversion covers keys, allowed child types, properties, features, media
 * extensions and permissions. Names that clash with SystemComponentTypes.PublicComponents get the
 * "Custom:" prefix on the way out, and the prefix is stripped on the way back. Hidden system types
 * are dropped when reading and rejected when writing. Property details go to
 * ContentTypePropertyMapper and base types to ContentBaseTypeMapper. MapToInternal does not write
 * availability, so callers must call MapToInternalAvailability separately.
 */
using System.Reflection;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAbstraction.RuntimeModel;
using EPiServer.Security;
using EPiServer.Web.Routing;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;
using ContentType = EPiServer.DataAbstraction.ContentType;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping;

// The public repository shares this name in an enclosing namespace, so the host's is named here.
using IContentTypeRepository = EPiServer.DataAbstraction.IContentTypeRepository;

internal sealed class ContentTypeMapper
{
    /// <summary>
    /// Returned unchanged for every block type, so all block types share this one collection
    /// instead of a computed list.
    /// </summary>
    private static readonly ICollection<ContentTypeFeature> ComponentFeatures = new[]
    {
        ContentTypeFeature.Display
    };

    /// <summary>
    /// Each flag set on an ACL entry becomes one permission, in this order. Create is renamed to
    /// CreateContent and the others keep their enum names.
    /// </summary>
    private static readonly AccessLevel[] AccessLevels = new[]
    {
        AccessLevel.Create,
        AccessLevel.Delete,
        AccessLevel.Edit,
        AccessLevel.Publish,
        AccessLevel.Read
    };

    private readonly IContentTypeRepository _contentTypeRepository;
    private readonly IContentTypeBaseResolver _epiContentTypeBaseResolver;
    private readonly ContentTypeAvailabilityService _availabilityService;
    private readonly ContentTypePropertyMapper _propertyMapper;
    private readonly ContentBaseTypeMapper _contentBaseTypeMapper;

    public ContentTypeMapper(
        IContentTypeRepository contentTypeRepository,
        IContentTypeBaseResolver epiContentTypeBaseResolver,
        ContentTypeAvailabilityService availabilityService,
        ContentTypePropertyMapper propertyMapper,
        ContentBaseTypeMapper contentBaseTypeMapper)
    {
        // Every dependency is required, so a missing one fails here at construction rather than at
        // first use.
        _contentTypeRepository = contentTypeRepository ?? throw new ArgumentNullException(nameof(contentTypeRepository));
        _epiContentTypeBaseResolver = epiContentTypeBaseResolver ?? throw new ArgumentNullException(nameof(epiContentTypeBaseResolver));
        _availabilityService = availabilityService ?? throw new ArgumentNullException(nameof(availabilityService));
        _propertyMapper = propertyMapper ?? throw new ArgumentNullException(nameof(propertyMapper));
        _contentBaseTypeMapper = contentBaseTypeMapper ?? throw new ArgumentNullException(nameof(contentBaseTypeMapper));
    }

    /// <summary>
    /// Internal so other mapping code can recognise prefixed keys.
    /// </summary>
    internal const string DuplicatePrefix = "Custom:";

    private const string WildcardSymbol = "*";

    /// <summary>
    /// Callers copy this array with a spread, so each wildcard result is a new list and the shared
    /// array is never handed out.
    /// </summary>
    private static readonly string[] WildcardArray = { WildcardSymbol };

    /// <summary>
    /// This is to handle a duplicate keys problem from address content type (EpiServer internal content type) and AddressModel class (system content type).
    /// To handle a clash, we need to change the content type key from 'Address' to 'Custom:Address'
    /// When content mapping happens we are going to exclude this duplicate prefix to get a correct content type Id
    /// </summary>
    public static string MapKeyToPublic(string internalKey)
    {
        // Example: if "Address" is a PublicComponents key it becomes "Custom:Address". Any other
        // name is returned unchanged.
        if (SystemComponentTypes.PublicComponents.ContainsKey(internalKey))
            return DuplicatePrefix + internalKey;

        return internalKey;
    }
    /// <summary>
    /// This is to handle a duplicate keys problem from address content type (EpiServer internal content type) and AddressModel class (system content type).
    /// To handle a clash, we need to change the content type key from 'Address' to 'Custom:Address'
    /// When content mapping happens we are going to exclude this duplicate prefix to get a correct content type Id
    /// </summary>
    public static string MapKeyToInternal(string publicKey)
    {
        // The prefix match ignores case, so "custom:Address" also maps to "Address". "Custom:Foo",
        // where Foo is not a component, is returned whole and looked up literally.
        if (publicKey.StartsWith(DuplicatePrefix, StringComparison.OrdinalIgnoreCase))
        {
            var internalKey = publicKey[DuplicatePrefix.Length..];
            if (SystemComponentTypes.PublicComponents.ContainsKey(internalKey))
            {
                return internalKey;
            }
        }

        return publicKey;
    }

    public string MapToPublic(int contentTypeID)
    {
        var contentType = _contentTypeRepository.Load(contentTypeID);

        // An unknown or hidden type yields an empty string here, unlike MapToInternal(string),
        // which throws.
        if (contentType is null || SystemContentTypes.Hidden.Contains(contentType.GUID))
        {
            return string.Empty;
        }

        return MapKeyToPublic(contentType.Name);
    }

    public int MapToInternal(string key)
    {
        // A null or empty key maps to 0 without a lookup.
        if(key is null || key.Length <= 0)
        {
            return 0;
        }
        
        var contentType = _contentTypeRepository.LoadByKey(MapKeyToInternal(key));

        // Hidden types throw the same "unable to find" error as missing ones, so callers cannot
        // tell the two apart.
        if (contentType is null || SystemContentTypes.Hidden.Contains(contentType.GUID))
        {
            throw new InvalidContentTypeException(
                $"Unable to find a content type '{key}'. Please ensure that the provided content type key matches an existing content type."
            );
        }

        return contentType.ID;
    }

    public IContentType MapToPublic(ContentType internalType)
    {
        // Nulls become empty strings or DateTimeOffset.MinValue. Block types get both Property and
        // Instance usage, while every other base gets only Instance.
        var publicType = new Models.ContentType(MapKeyToPublic(internalType.Name), _contentBaseTypeMapper.MapToPublic(internalType.Base))
        {
            DisplayName = internalType.DisplayName ?? string.Empty,
            Description = internalType.Description ?? string.Empty,
            Source = GetContentTypeSource(internalType),
            SortOrder = internalType.SortOrder,
            Features = GetFeatures(internalType),
            Created = internalType.Created?.ToTimeStamp() ?? DateTimeOffset.MinValue,
            LastModified = internalType.Saved?.ToTimeStamp() ?? DateTimeOffset.MinValue,
            LastModifiedBy = internalType.SavedBy ?? string.Empty,
            MayContainTypes = MapToPublicAvailability(_availabilityService.GetSetting(internalType.Name)),
            MediaFileExtensions = GetMediaFileExtensions(internalType, internalType.ModelType),
            Usage = internalType.Base == ContentTypeBase.Block
                ?
                [
                    ContentTypeUsage.Property,
                    ContentTypeUsage.Instance
                ]
                :
                [
                    ContentTypeUsage.Instance
                ],
            Permissions = MapPermissions(internalType)
        };

        // Only "serverModel" types pass their CLR model to the property mapper. A system type with
        // a ModelType still reports "system", because GetContentTypeSource checks system GUIDs
        // first.
        var hasServerModel = publicType.Source == "serverModel";

        foreach (var epiProperty in internalType.PropertyDefinitions)
        {
            var mappedProperty = _propertyMapper.MapToPublic(epiProperty, hasServerModel ? internalType.ModelType : null);

            // The property mapper returns null for definitions that have no public form, and those
            // are left out.
            if (mappedProperty is null)
            {
                continue;
            }

            publicType.Properties.Add(epiProperty.Name, mappedProperty);
        }

        // The result is read-only, so all properties must be added before this line.
        return publicType.AsReadOnly();
    }

    internal List<string> MapToPublicAvailability(AvailableSetting? availableSetting)
    {
        // A type with no stored setting is reported as allowing everything: ["*"].
        if(availableSetting is null)
        {
            return [.. WildcardArray];
        }

        // All, or Undefined with no names, gives ["*"], and None gives an empty list. Specific,
        // and Undefined with names, fall through to the name loop.
        switch (availableSetting.Availability)
        {
            case Availability.All:
                return [.. WildcardArray];
            case Availability.Undefined when availableSetting.AllowedContentTypeNames.Count == 0:
                return [.. WildcardArray];
            case Availability.None:
                return [];
        }

        var mayContainTypes = new List<string>();
        
        foreach (var contentTypeName in availableSetting.AllowedContentTypeNames)
        {
            // Not all models in the system are content types so we can't assume all allowed names
            // are of a content type.
            var contentType = _contentTypeRepository.Load(contentTypeName);

            // Unknown or hidden names are dropped silently. If every name is dropped the list is
            // empty, which MapToInternalAvailability reads back as None.
            if (contentType is null || SystemContentTypes.Hidden.Contains(contentType.GUID))
            {
                continue;
            }

            mayContainTypes.Add(MapKeyToPublic(contentType.Name));
        }

        return mayContainTypes;
    }

    public ContentType MapToInternal(Models.ContentType publicContentType, ContentType? existing = null)
    {
        // A new type gets a fresh GUID, the unprefixed key as its name and the mapped base. An
        // existing type keeps its name and base, and only the fields below are overwritten.
        if (existing is null)
        {
            existing = new ContentType()
            {
                GUID = Guid.NewGuid(),
                Name = MapKeyToInternal(publicContentType.Key),
                Base = _contentBaseTypeMapper.MapToInternal(publicContentType.BaseType)
            };
        }

        // Empty strings are stored as null, the reverse of MapToPublic turning null into an empty
        // string.
        existing.DisplayName = publicContentType.DisplayName.EmptyToNull();
        existing.Description = publicContentType.Description.EmptyToNull();
        existing.SortOrder = publicContentType.SortOrder;
        existing.SupportedMediaExtensions = publicContentType.MediaFileExtensions;

        // Properties are synced last, once the type's identity is settled.
        MapPropertiesToInternal(publicContentType, existing);

        return existing;
    }

    public AvailableSetting? MapToInternalAvailability(Models.ContentType publicType)
    {
        // Example: [] gives None and ["*"] gives All. ["*", "Page"] gives Specific, where "*" is
        // then looked up as an ordinary key.
        AvailableSetting availableSetting = publicType.MayContainTypes switch
        {
            { Count: 0 } => new AvailableSetting { Availability = Availability.None },
            { Count: 1 } when publicType.MayContainTypes.Single() == WildcardSymbol => new AvailableSetting { Availability = Availability.All },
            _ => new AvailableSetting { Availability = Availability.Specific }
        };

        if (availableSetting.Availability == Availability.Specific)
        {
            foreach (var mapKey in publicType.MayContainTypes!)
            {
                // Pages can contain Pages, so allow a reference always to catch the current type.
                if (StringComparer.OrdinalIgnoreCase.Equals(mapKey, publicType.Key))
                {
                    // The type's own key is added without a lookup, so a type can list itself
                    // before it exists in the repository.
                    availableSetting.AllowedContentTypeNames.Add(MapKeyToInternal(mapKey));
                    continue;
                }

                // Public component keys are not loaded. They fall through to the "not supported"
                // error below rather than "could not be found".
                var contentType = !SystemComponentTypes.PublicComponents.ContainsKey(mapKey)
                    ? _contentTypeRepository.LoadByKey(MapKeyToInternal(mapKey))
                    : null;
                
                // A key that does not resolve, and is not a component, is reported as missing.
                if (contentType is null && !SystemComponentTypes.PublicComponents.ContainsKey(mapKey))
                {
                    throw new InvalidModelException($"'{nameof(Models.ContentType.MayContainTypes)}' contains a content type with key '{mapKey}' that could not be found.", nameof(Models.ContentType.MayContainTypes))
                    {
                        Model = publicType
                    };
                }

                // Filter out system hidden types
                if (SystemComponentTypes.PublicComponents.ContainsKey(mapKey) || SystemContentTypes.Hidden.Contains(contentType!.GUID))
                {
                    throw new InvalidModelException($"'{nameof(Models.ContentType.MayContainTypes)}' contains a content type with key '{mapKey}' that is not supported.", nameof(Models.ContentType.MayContainTypes))
                    {
                        Model = publicType
                    };
                }

                // The repository's stored name is kept, not the key as the caller wrote it.
                availableSetting.AllowedContentTypeNames.Add(contentType.Name);
            }
        }

        return availableSetting;
    }

    private void MapPropertiesToInternal(Models.ContentType publicType, ContentType internalType)
    {
        // Definitions absent from the new property set are removed only when the type already has
        // an ID; a new type has nothing stored to prune.
        if (internalType.ID > 0)
        {
            // Delete properties not in the new definition
            foreach (var epiProperty in internalType.PropertyDefinitions.Where(p => !publicType.Properties.ContainsKey(p.Name)).ToList())
            {
                internalType.PropertyDefinitions.Remove(epiProperty);
            }
        }

        foreach (var (key, propertyDefinition) in publicType.Properties)
        {
            // The name match ignores case, so key "title" updates an existing "Title" instead of
            // adding a second definition.
            var existingProperty = internalType.PropertyDefinitions.FirstOrDefault(p =>
                string.Equals(p.Name, key, StringComparison.OrdinalIgnoreCase));

            if (existingProperty is null)
            {
                // For a type not yet saved, ContentTypeID is 0 here.
                existingProperty = new PropertyDefinition()
                {
                    Name = key,
                    ContentTypeID = internalType.ID
                };

                internalType.PropertyDefinitions.Add(existingProperty);
            }

            _propertyMapper.MapToInternal(propertyDefinition, existingProperty);
        }
    }

    private ICollection<ContentTypeFeature> GetFeatures(ContentType internalType)
    {
        // Block types get only Display; their CLR type is not inspected.
        if (internalType.Base == ContentTypeBase.Block)
        {
            return ComponentFeatures;
        }

        // Without a model type, the CLR type comes from the base resolver. Example: a type
        // implementing ILocalizable and IVersionable yields Localization, Versioning and
        // PublishPeriod.
        var type = internalType.ModelType ?? _epiContentTypeBaseResolver.Resolve(internalType.Base);

        var features = new List<ContentTypeFeature>();

        if (typeof(ILocalizable).IsAssignableFrom(type))
        {
            features.Add(ContentTypeFeature.Localization);
        }

        if (typeof(IVersionable).IsAssignableFrom(type))
        {
            features.Add(ContentTypeFeature.Versioning);
            features.Add(ContentTypeFeature.PublishPeriod);
        }

        if (typeof(IRoutable).IsAssignableFrom(type))
        {
            features.Add(ContentTypeFeature.Routing);
        }

        if (typeof(IContentMedia).IsAssignableFrom(type))
        {
            features.Add(ContentTypeFeature.Binary);
        }

        return features;
    }

    internal static string GetContentTypeSource(ContentType internalType)
    {
        // System GUIDs win over the model type. A type that is neither system nor modelled gets an
        // empty source.
        if (SystemContentTypes.All.Contains(internalType.GUID))
        {
            return "system";
        }
        
        if (internalType.ModelType is not null)
        {
            return "serverModel";
        }

        return string.Empty;
    }

    private static IList<string> GetMediaFileExtensions(ContentType internalType, Type? serverModelType)
    {
        // Stored extensions take priority. Example: with none stored and model attributes listing
        // ".jpg" and "JPG", the result is just ["jpg"], because the dots are trimmed and
        // duplicates are removed ignoring case.
        var extensions = internalType.SupportedMediaExtensions.ToList();

        // When no extensions are stored for the content type, fall back to
        // the media descriptor attributes of the server model.
        if (extensions.Count == 0 && serverModelType is not null)
        {
            return serverModelType.GetCustomAttributes<EPiServer.Framework.DataAnnotations.MediaDescriptorAttribute>()
                .SelectMany(x => x.Extensions)
                .Select(x => x.TrimStart('.'))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        return extensions;
    }

    private PermissionCollection MapPermissions(ContentType internalType)
    {
        var permissions = new PermissionCollection();

        // A type without an ACL maps to an empty permission collection.
        if (internalType.ACL is null)
        {
            return permissions;
        }

        foreach (var entry in internalType.ACL.Entries)
        {
            var access = entry.Access;
            
            // NoAccess and NotSet entries contribute no identity at all.
            if (access is AccessLevel.NoAccess or AccessLevel.NotSet)
                continue;

            // Example: an entry with Edit|Read maps to its identity with permissions ["Edit",
            // "Read"]. An entry with Create|Read maps to [CreateContent, "Read"].
            permissions.Add(
                AccessControlEntryMapper.ToPermissionIdentity(entry),
                AccessLevels
                    .Where(flag => entry.Access.HasFlag(flag))
                    .Select(accessLevel => accessLevel == AccessLevel.Create
                        ? ContentTypePermission.CreateContent
                        : (ResourcePermission)accessLevel.ToString())
                    .ToArray()
            );
        }

        return permissions;
    }
}
