/*
 * Exposes content types stored in an EPiServer ContentTypeRepository through the public content
 * type model, and mixes in a fixed set of read-only system component types that exist only in
 * SystemComponentTypes.PublicComponents. Reads load EPiServer types, filter out hidden ones and
 * map them to the public model with the content type mapper. Create and update validate the model
 * and map it to an EPiServer type. They save it inside the transaction scope, then write property
 * settings, validation settings and availability, clearing the related caches if any of these
 * fail. The result is then re-read through GetAsync. Update and delete refuse system types and
 * types defined by typed models.
 */
namespace Dalnonix.Cms.Preview1.Content;

using EPiServer;
using EPiServer.Core.PropertySettings;
using EPiServer.Data;
using EPiServer.Data.Cache;
using EPiServer.Data.Dynamic;
using EPiServer.DataAbstraction;
using EPiServer.Framework;
using EPiServer.Framework.Cache;
using EPiServer.Security;
using EPiServer.Validation;
using Dalnonix.Cms.Preview1.Content.ModelMapping;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Problems;
using Dalnonix.Cms;
using Dalnonix.Cms.Preview1;
using System.Linq;
using ContentType = EPiServer.DataAbstraction.ContentType;

/// <summary>
/// Implements the <see cref="IContentTypeRepository"/> to manage <see cref="IContentType"/> instances within the current
/// Dalnonix CMS instance.
/// </summary>
internal sealed partial class InProcessContentTypeRepository : IContentTypeRepository
{
    /// <summary>
    /// Initializes a new instance of the <see cref="InProcessContentTypeRepository"/> class.
    /// </summary>
    public InProcessContentTypeRepository(
        ContentTypeRepository epiRepository,
        ContentTypeMapper contentTypeMapper,
        ContentBaseTypeMapper contentBaseTypeMapper,
        ValidationSettingsMapper validationSettingsMapper,
        TransactionScope transactionScope,
        IPropertyValidationSettingsRepository propertyValidationSettingsRepository,
        ContentTypeAvailabilityService availabilityService,
        IAvailableSettingsRepository availableSettingsRepository,
        IPrincipalAccessor principalAccessor,
        ContextCache contextCache,
        IPropertyDefinitionRepository propertyDefinitionRepository,
        IPropertySettingsRepository propertySettingsRepository,
        CacheProvider cacheProvider,
        DynamicDataStoreFactory ddsFactory)
    {
        // Every dependency is required, so a missing registration fails here at construction
        // rather than later inside a read or a transaction.
        _epiRepository = epiRepository ?? throw new ArgumentNullException(nameof(epiRepository));
        _contentTypeMapper = contentTypeMapper ?? throw new ArgumentNullException(nameof(contentTypeMapper));
        _contentBaseTypeMapper = contentBaseTypeMapper ?? throw new ArgumentNullException(nameof(contentBaseTypeMapper));
        _validationSettingsMapper = validationSettingsMapper ?? throw new ArgumentNullException(nameof(validationSettingsMapper));
        _transactionScope = transactionScope ?? throw new ArgumentNullException(nameof(transactionScope));
        _propertyValidationSettingsRepository = propertyValidationSettingsRepository ?? throw new ArgumentNullException(nameof(propertyValidationSettingsRepository));
        _availabilityService = availabilityService ?? throw new ArgumentNullException(nameof(availabilityService));
        _availableSettingsRepository = availableSettingsRepository ?? throw new ArgumentNullException(nameof(availableSettingsRepository));
        _principalAccessor = principalAccessor ?? throw new ArgumentNullException(nameof(principalAccessor));
        _contextCache = contextCache ?? throw new ArgumentNullException(nameof(contextCache));
        _propertyDefinitionRepository = propertyDefinitionRepository ?? throw new ArgumentNullException(nameof(propertyDefinitionRepository));
        _propertySettingsRepository = propertySettingsRepository ?? throw new ArgumentNullException(nameof(propertySettingsRepository));
        _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
        _ddsFactory = ddsFactory ?? throw new ArgumentNullException(nameof(ddsFactory));
    }

    /// <inheritdoc/>
    public Task<IPagedEnumerable<IContentType>> ListAsync(ListContentTypeOptions options, CancellationToken cancellationToken = default)
    {
        // Rejects invalid list options before any repository access.
        Guard.VerifyListOptions(options, nameof(options));

        List<ContentType> epiContentTypes;
        // Without a container type every stored content type is a candidate; with one, only the
        // types allowed inside that container for the current principal are.
        if (options.ForContainerType is null)
        {
            epiContentTypes = [.. _epiRepository.List()];
        }
        else
        {
            ContentType? forType = _epiRepository.LoadByKey(options.ForContainerType);
            var forTypeName = forType?.Name;
            if (forTypeName is null)
            {
                // An unknown container key or a type without a name yields an empty page rather
                // than an error.
                return Task.FromResult(PagedEnumerable.Empty<IContentType>());
            }

            // Availability is evaluated for the current principal, so two users can get different
            // lists for the same container.
            epiContentTypes = [.. _availabilityService.ListAvailable(forTypeName, _principalAccessor.Principal)];
            if (epiContentTypes.Count == 0)
            {
                return Task.FromResult(PagedEnumerable.Empty<IContentType>());
            }
        }

        // Hidden types should not be exposed
        epiContentTypes.RemoveAll(x => SystemContentTypes.Hidden.Contains(x.GUID));

        // System component types are only offered in the unfiltered listing, never as types
        // available inside a container.
        bool includeComponentTypes = options.ForContainerType is null;
        // A source list made only of "*" entries means no filtering; any other entry switches
        // source filtering on.
        if (options.Sources.Any(x => !"*".Equals(x, StringComparison.Ordinal)))
        {
            // Once sources are filtered, component types stay included only if "system" is one of
            // the requested sources, compared case-insensitively.
            includeComponentTypes &= options.Sources.Contains("system", StringComparer.OrdinalIgnoreCase);

            // "DEFAULT" is translated to the empty string, the source value of types with no
            // explicit source. For example, sources ["default", "x"] keep types whose source is ""
            // or "x".
            var sourceFilter = options.Sources.Select(x => StringComparer.OrdinalIgnoreCase.Equals(x, "DEFAULT") ? "" : x)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            epiContentTypes.RemoveAll(x => !sourceFilter.Contains(ContentTypeMapper.GetContentTypeSource(x)));
        }

        // Paging is applied to the filtered EPiServer types only; system components are appended
        // afterwards.
        var epiContentTypesPage = epiContentTypes.ToList().SlicePage(options);
        IPagedEnumerable<IContentType> publicContentTypesPage = epiContentTypesPage
            .Select(x => _contentTypeMapper.MapToPublic(x));

        // Components fill the room left when the total EPiServer count is below the page size.
        // With PageSize 10 and 7 stored types, at most 3 components are taken.
        if (includeComponentTypes && epiContentTypesPage.TotalItemCount < options.PageSize)
        {
            var systemComponents = SystemComponentTypes.PublicComponents.Values
                .Take(options.PageSize - epiContentTypesPage.TotalItemCount)
                .ToArray();
            // A total of -1 marks an unknown count and is kept as is; otherwise the appended
            // components are added to it.
            var totalItemCount = publicContentTypesPage.TotalItemCount == -1
                ? publicContentTypesPage.TotalItemCount
                : publicContentTypesPage.TotalItemCount + systemComponents.Length;

            // Union drops items that are already on the page; page index and size are carried over
            // unchanged.
            publicContentTypesPage = PagedEnumerable.Create<IContentType>(
                    publicContentTypesPage.Items.Union(systemComponents),
                    publicContentTypesPage.PageIndex,
                    publicContentTypesPage.PageSize,
                    totalItemCount);
        }

        return Task.FromResult<IPagedEnumerable<IContentType>>(publicContentTypesPage);
    }

    /// <inheritdoc/>
    public Task<IContentType?> GetAsync(
        string key,
        GetContentTypeOptions options,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(options);

        // Empty keys and keys longer than KeyMaxLength cannot exist, so null is returned without
        // querying the repository.
        if (key.Length > KeyMaxLength || key.Length == 0) return Task.FromResult<IContentType?>(null);

        ContentType? epiContentType = _epiRepository.LoadByKey(key);
        if (epiContentType is null)
        {
            // Keys not stored in EPiServer are looked up among the system component types before
            // giving up.
            if (SystemComponentTypes.PublicComponents.TryGetValue(key, out var publicComponent))
            {
                return Task.FromResult<IContentType?>(publicComponent);
            }

            return Task.FromResult<IContentType?>(null);
        }

        return Task.FromResult<IContentType?>(_contentTypeMapper.MapToPublic(epiContentType));
    }

    /// <inheritdoc/>
    public Task<bool> ExistsAsync(string key, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);

        if (key.Length > KeyMaxLength || key.Length == 0) return Task.FromResult(false);

        // The in-memory component lookup runs first, so the repository is only queried for keys
        // that are not system components.
        bool exists = SystemComponentTypes.PublicComponents.ContainsKey(key) ||
            _epiRepository.LoadByKey(key) is not null;
        return Task.FromResult(exists);
    }

    /// <inheritdoc/>
    public async Task<IContentType> CreateAsync(
        Models.ContentType contentType,
        CreateContentTypeOptions options,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(contentType);
        ArgumentNullException.ThrowIfNull(options);

        // Properties must not contain null values; this runs before Validate so that Validate
        // never sees a null property.
        Guard.ThrowIfNullValues(contentType.Properties, nameof(contentType));
        contentType.Validate();

        // A key is taken if it names a system component or a stored type, the same two sources
        // that GetAsync reads.
        if (SystemComponentTypes.PublicComponents.ContainsKey(contentType.Key) || _epiRepository.LoadByKey(contentType.Key) is not null)
        {
            throw new ConflictingResourceException($"A content type with the key '{contentType.Key}' already exists.");
        }

        // Passing null as the existing type makes the mapper build a new EPiServer type.
        ContentType epiContentType = _contentTypeMapper.MapToInternal(contentType, null);
        AvailableSetting epiAvailability = _contentTypeMapper.MapToInternalAvailability(contentType);

        // The content type and all its settings are written in one transaction scope, so a failure
        // in any step rolls back the others.
        _transactionScope.Execute(() =>
        {
            // Creation never ignores data loss warnings.
            _epiRepository.Save(
                [epiContentType],
                ContentTypeSaveOptionsFactory.CreateOptions(ignoreDataLossWarnings: false));

            // Settings are written after the save because they attach to the saved type's property
            // definitions and Saved timestamp.
            WithContentTypeCacheRollback(() =>
            {
                UpdateSettings(contentType, epiContentType);
                UpdateValidationSettings(contentType, epiContentType, null);
                UpdateAvailabilitySettings(epiContentType, epiAvailability);
            });
        });

        // The created type is read back through GetAsync so the caller gets the model as it is now
        // stored; the key was just saved, so a result is expected.
        return (await GetAsync(contentType.Key, GetContentTypeOptions.Default, cancellationToken))!;
    }

    /// <summary>
    /// Runs the settings writes. On any exception it clears the content type, property definition
    /// and property settings store caches, which could otherwise keep values from the rolled-back
    /// attempt, then rethrows so the enclosing transaction still fails.
    /// </summary>
    private void WithContentTypeCacheRollback(Action a)
    {
        try
        {
            a();
        }
        catch
        {
            (_epiRepository as ICachedRepository)?.ClearCache();
            (_propertyDefinitionRepository as ICachedRepository)?.ClearCache();
            _cacheProvider.ClearStore(_ddsFactory.GetStoreNameForType(typeof(PropertySettingsContainer)));
            throw;
        }
    }

    /// <inheritdoc/>
    public async Task<IContentType> UpdateAsync(
        Models.ContentType contentType,
        UpdateContentTypeOptions options,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(contentType);
        ArgumentNullException.ThrowIfNull(options);

        Guard.ThrowIfNullValues(contentType.Properties, nameof(contentType));
        // System components are rejected before validation because they cannot be changed at all.
        ThrowForSystemComponent(contentType.Key);
        contentType.Validate();

        // A writable clone is needed because types loaded from the repository are read-only; null
        // means the key is unknown.
        ContentType? epiContentType = _epiRepository.LoadByKey(contentType.Key)?.CreateWritableClone() as ContentType;
        // A missing type is only an error when AllowCreate is off; otherwise the update creates
        // it.
        if (epiContentType is null && !options.AllowCreate)
        {
            throw new ResourceNotFoundException($"No content type with the key '{contentType.Key}' could be found.");
        }

        // Both checks skip when no type exists, so creating through update is not blocked by them.
        ThrowForRestrictedType(contentType.Key, epiContentType);
        ThrowIfBaseTypeHasChanged(contentType, epiContentType);

        // The type as it was before mapping is kept for UpdateValidationSettings, which uses it to
        // clear validation settings of properties that no longer carry any. It is null when the
        // update creates the type.
        ContentType? existingContentType = epiContentType;
        epiContentType = _contentTypeMapper.MapToInternal(contentType, epiContentType);
        AvailableSetting epiAvailability = _contentTypeMapper.MapToInternalAvailability(contentType);

        _transactionScope.Execute(() =>
        {
            try
            {
                // The caller decides whether data loss warnings block the save.
                _epiRepository.Save(
                        [epiContentType],
                        ContentTypeSaveOptionsFactory.CreateOptions(options.IgnoreDataLossWarnings));
            }
            catch (EPiServer.DataAbstraction.VersionValidationException ex)
            {
                // EPiServer's version validation failure is turned into a BreakingChangesException
                // that tells the caller which option lets the change through.
                throw new BreakingChangesException(
                    $"The changes to '{contentType.Key}' are considered breaking and could potentially result in" +
                    " data loss. Use the 'ignoreDataLossWarnings' option to apply the changes anyway.",
                    ex);
            }

            WithContentTypeCacheRollback(() =>
            {
                UpdateSettings(contentType, epiContentType);
                UpdateValidationSettings(contentType, epiContentType, existingContentType);
                UpdateAvailabilitySettings(epiContentType, epiAvailability);
            });
        });

        // Re-read as in CreateAsync, so the returned model shows the stored state after the
        // update.
        return (await GetAsync(contentType.Key, GetContentTypeOptions.Default, cancellationToken))!;
    }

    /// <inheritdoc/>
    public Task<IContentType?> DeleteAsync(
        string key,
        DeleteContentTypeOptions options,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(options);

        // An empty key returns null without a lookup.
        if (key?.Length == 0) return Task.FromResult<IContentType?>(null);
        ThrowForSystemComponent(key);

        ContentType? epiContentType = _epiRepository.LoadByKey(key);
        // Deleting an unknown key returns null instead of throwing.
        if (epiContentType is null) return Task.FromResult<IContentType?>(null);

        ThrowForRestrictedType(key, epiContentType);

        // The public model is built before deletion so it can still be returned once the type is
        // gone.
        IContentType publicContentType = _contentTypeMapper.MapToPublic(epiContentType);
        try
        {
            _epiRepository.Delete(epiContentType);
        }
        catch (DataAbstractionException ex) when (
            ex.Message.StartsWith("Instances of type ", StringComparison.InvariantCulture) ||
            ex.Message.EndsWith("It is in use on other content types.", StringComparison.InvariantCulture))
        {
            throw new ConflictingDependencyException(
                $"Unable to delete content type '{key}' as content instances of this type exist.",
                ex);
        }

        return Task.FromResult<IContentType?>(publicContentType);
    }

    /// <summary>
    /// Writes the property settings of each property definition of the saved type from the matching
    /// public property. Settings types the mapper knows are replaced, added or removed to match the
    /// model. Settings types it does not know are left untouched.
    /// </summary>
    private void UpdateSettings(Models.ContentType contentType, ContentType epiContentType)
    {
        foreach (PropertyDefinition epiPropertyDefinition in epiContentType.PropertyDefinitions)
        {
            var publicProperty = contentType.Properties[epiPropertyDefinition.Name];
            // Definitions with no matching public property keep their settings as they are.
            if (publicProperty is null) continue;

            var settings = SettingsMapper.MapToInternal(publicProperty);
            if (settings.Any())
            {
                // Gets the existing settings container, or creates one when the definition has
                // none yet.
                PropertySettingsContainer container = GetPropertySettingsContainerOrCreateNew(
                        epiPropertyDefinition,
                        out var isNew);
                if (isNew)
                {
                    foreach (var setting in settings)
                    {
                        container.AddSettings(setting);
                    }
                }
                else
                {
                    // Each mapped setting replaces the existing setting of the same type, or is
                    // added when that type is absent.
                    foreach (var updatedSetting in settings)
                    {
                        PropertySettingsWrapper? existingSetting = container.GetSetting(
                                updatedSetting.PropertySettings.GetType());
                        if (existingSetting is not null)
                        {
                            existingSetting.PropertySettings = updatedSetting.PropertySettings;
                        }
                        else
                        {
                            container.AddSettings(updatedSetting);
                        }
                    }

                    // Known setting types that the model no longer yields are removed from the
                    // container.
                    foreach (var (_, setting) in container.Settings)
                    {
                        if (!settings.Any(x => x.PropertySettings.GetType() == setting.PropertySettings.GetType()))
                        {
                            RemoveWrapperIfKnownType(container, setting);
                        }
                    }
                }

                _propertySettingsRepository.Save(container);
            }
            else
            {
                // A property whose model yields no settings loses all known setting types, but
                // only if it already has a container; none is created.
                if (_propertySettingsRepository.TryGetContainer(epiPropertyDefinition.SettingsID, out var container))
                {
                    foreach (var (_, setting) in container.Settings)
                    {
                        RemoveWrapperIfKnownType(container, setting);
                    }

                    _propertySettingsRepository.Save(container);
                }
            }
        }
    }

    /// <summary>
    /// Applies validation settings per public property. Properties that yield settings have them
    /// assigned to the matching property definition of the saved type. On update, properties that
    /// yield none have any existing validation settings cleared.
    /// </summary>
    private void UpdateValidationSettings(
        IContentType publicContentType,
        ContentType currentContentType,
        ContentType? previousContentType)
    {
        foreach (var (key, property) in publicContentType.Properties)
        {
            var validationSettings = _validationSettingsMapper.MapToInternal(property).ToList();
            if (validationSettings.Count > 0)
            {
                // Each setting is stamped with the content type's Saved timestamp.
                validationSettings.ForEach(x => x.Saved = currentContentType.Saved);
                // Property names match case-insensitively; every public property is expected to
                // have a definition on the saved type, otherwise First throws.
                PropertyDefinition definition = currentContentType
                        .PropertyDefinitions
                        .First(p => p.Name.Equals(key, StringComparison.OrdinalIgnoreCase));

                try
                {
                    _propertyValidationSettingsRepository.Assign(definition, validationSettings);
                }
                catch (AllowedTypesValidationSettingsException ex)
                {
                    // The exception's key chooses which model field is reported; anything other
                    // than AllowedTypes is reported as RestrictedTypes.
                    var restrictionFromMapping =
                        ex.Key == nameof(IPropertyListItemValidationSettings.AllowedTypes) ? "AllowedTypes" : "RestrictedTypes";

                    // For a list property keyed "tags" this yields
                    // "Properties[tags].Items.AllowedTypes"; for other properties the Items
                    // segment is left out.
                    string modelPath = property is IListProperty
                            ? $"{nameof(publicContentType.Properties)}[{key}].{nameof(IListProperty.Items)}.{restrictionFromMapping}"
                            : $"{nameof(publicContentType.Properties)}[{key}].{restrictionFromMapping}";

                    // The model is attached to the exception together with the path so the caller
                    // can point at the failing field.
                    throw new InvalidModelException(
                        ExtractErrorMessage(restrictionFromMapping, ex),
                        modelPath,
                        ex)
                    { Model = publicContentType };
                }
            }
            else if (previousContentType is not null)
            {
                // Only an update has a previous type; on create there is nothing to clear.
                PropertyDefinition? definition = previousContentType.PropertyDefinitions
                    .FirstOrDefault(p => p.Name.Equals(key, StringComparison.OrdinalIgnoreCase));

                if (definition is not null && _propertyValidationSettingsRepository.List(definition).Any())
                {
                    _propertyValidationSettingsRepository.Clear(definition);
                }
            }
        }
    }

    /// <summary>
    /// Extracting an informative message for exceptions that are common to multiple, but not all, parameters. Which
    /// would otherwise leave users wondering what just happened.
    /// </summary>
    private static string ExtractErrorMessage(string restrictionName, AllowedTypesValidationSettingsException ex)
    {
        // With invalid types ["a", "b"] the message lists them as 'a', 'b'; a null or empty list
        // falls back to the generic message.
        if (ex.InvalidContentTypes?.Count > 0)
        {
            return $"The {restrictionName} field contains one or more invalid content types: '{string.Join("', '", ex.InvalidContentTypes)}'.";
        }

        return $"The {restrictionName} field is invalid.";
    }

    /// <summary>
    /// Registers the availability setting of the content type while a context cache flag is set.
    /// The flag is reset in finally, so it never outlives the call, even when registration fails.
    /// </summary>
    private void UpdateAvailabilitySettings(ContentType epiContentType, AvailableSetting epiAvailability)
    {
        try
        {
            _contextCache["ContentTypeRepository:Saved"] = true;
            _availableSettingsRepository.RegisterSetting(epiContentType, epiAvailability);
            // The content type is saved again only when its Created and Saved timestamps are
            // equal.
            if (epiContentType.Created == epiContentType.Saved) _epiRepository.Save(epiContentType);
        }
        finally
        {
            _contextCache["ContentTypeRepository:Saved"] = null;
        }
    }

    private void ThrowIfBaseTypeHasChanged(Models.ContentType contentType, ContentType? epiContentType)
    {
        // A null type means it is being created, so there is no base type to compare with.
        if (epiContentType is not null && epiContentType.Base != _contentBaseTypeMapper.MapToInternal(contentType.BaseType))
        {
            throw new InvalidContentBaseTypeException(
                $"The content type base type cannot be changed once created. " +
                $"The content type '{contentType.Key}' with base type '{contentType.BaseType}' " +
                $"does not match the existing base type '{_contentBaseTypeMapper.MapToPublic(epiContentType.Base)}'.");
        }
    }

    /// <summary>
    /// Blocks changes to types listed as system types and to types backed by a typed model; a null
    /// type passes, because creation has nothing to protect.
    /// </summary>
    private static void ThrowForRestrictedType(string contentTypeName, ContentType? contentType)
    {
        if (contentType is null) return;

        if (SystemContentTypes.All.Contains(contentType.GUID))
        {
            throw new RestrictedResourceException(
                $"The key '{contentTypeName}' refers to a system content type. System types are read-only and " +
                "cannot be updated or deleted.");
        }

        if (contentType.ModelType is not null)
        {
            throw new RestrictedResourceException(
                $"The key '{contentTypeName}' refers to a content type added using a typed model that can only be " +
                "updated by modifying this model.");
        }
    }

    /// <summary>
    /// Blocks changes to keys that name system component types, which exist only in memory.
    /// </summary>
    private static void ThrowForSystemComponent(string contentTypeName)
    {
        if (SystemComponentTypes.PublicComponents.ContainsKey(contentTypeName))
        {
            throw new RestrictedResourceException(
                $"The key '{contentTypeName}' refers to a system content type. System types are read-only and " +
                "cannot be updated or deleted.");
        }
    }

    /// <summary>
    /// Only settings types known to SettingsMapper are removed, so settings written by other code
    /// stay in the container.
    /// </summary>
    private static void RemoveWrapperIfKnownType(PropertySettingsContainer container, PropertySettingsWrapper wrapper)
    {
        if (SettingsMapper.KnownSettingsTypes.Contains(wrapper.PropertySettings.GetType()))
        {
            container.RemoveSettings(wrapper);
        }
    }

    /// <summary>
    /// Returns the settings container of a property definition and reports through isNew whether it
    /// was created here.
    /// </summary>
    private PropertySettingsContainer GetPropertySettingsContainerOrCreateNew(
        PropertyDefinition propertyDefinition,
        out bool isNew)
    {
        // A definition without a settings id first gets a new one and is saved so that it refers
        // to the container that will be saved under that id.
        if (propertyDefinition.SettingsID == Guid.Empty)
        {
            propertyDefinition.SettingsID = Guid.NewGuid();
            _propertyDefinitionRepository.Save(propertyDefinition);
            isNew = true;
            return new PropertySettingsContainer(propertyDefinition.SettingsID);
        }

        if (_propertySettingsRepository.TryGetContainer(
                propertyDefinition.SettingsID,
                out PropertySettingsContainer? container))
        {
            isNew = false;
            return container;
        }
        else
        {
            // The id is set but no container is stored under it, so a new container reuses the
            // existing id.
            isNew = true;
            return new PropertySettingsContainer(propertyDefinition.SettingsID);
        }
    }
}
