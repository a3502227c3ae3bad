/*
 * Registers the services the preview content layer needs in the host's DI container: in-process
 * repositories, model mappers, EPiServer adapters, validation settings mappers, manifest section
 * handlers, package handlers and property value converters. Every registration is guarded, either
 * by a TryAdd form or by an explicit check, so a service the host registered earlier is kept and
 * calling the method again adds nothing twice. Most services are singletons, and the two package
 * handlers are transient. Validation settings mappers and property converters are added as several
 * implementations of one shared service type, so they can be resolved together as an enumeration.
 */
using System.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Dalnonix.Cms.Preview1.Content;
using Manifests = Dalnonix.Cms.Preview1.Content.Manifests;
using ModelMapping = Dalnonix.Cms.Preview1.Content.ModelMapping;
using Models = Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.DependencyInjection;

/// <summary>
/// Extensions to add dalnonix cms services
/// </summary>
public static class DalnonixCmsOnEPiServerServiceCollectionExtensions
{
    /// <summary>
    /// Adds services required for Dalnonix Cms functionality
    /// </summary>
    /// <param name="services"><see cref="IServiceCollection"/> instance the DI container for the web application</param>
    /// <returns><see cref="IServiceCollection"/> instance</returns>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static IServiceCollection AddDalnonixCmsContentOnEPiServerPreview1(this IServiceCollection services)
    {
        // Rejects a null collection before anything is registered.
        ArgumentNullException.ThrowIfNull(services);

        // Common stuff
        services.TryAddSingleton<IPropertyGroupRepository, InProcessPropertyGroupRepository>();
        // TryAddSingleton pairs each interface with its in-process implementation only when no
        // registration for that interface exists yet, so a host can substitute its own repository
        // by registering it before this call.
        services.TryAddSingleton<IContentTypeRepository, InProcessContentTypeRepository>();
        services.TryAddSingleton<IPropertyFormatRepository, InProcessPropertyFormatRepository>();

        services.TryAddSingleton<IContentRepository, InProcessContentRepository>();
        services.TryAddSingleton<Models.Json.IContentTypeResolver, InProcessContentTypeResolver>();
        services.TryAddSingleton<Models.Json.IContentSerializer, Models.Json.ContentSerializer>();
        services.TryAddSingleton<IWorkspaceRepository, InProcessWorkspaceRepository>();
        services.TryAddSingleton<IWorkspaceItemRepository, InProcessWorkspaceItemRepository>();
        // As a singleton, every service that depends on TransactionScope receives the same
        // instance for the container's lifetime.
        services.TryAddSingleton<TransactionScope>();

        // The mappers are registered only under their class types, so they can only be resolved by
        // class, and replacing one means registering that same class first.
        services.TryAddSingleton<ModelMapping.ContentTypeMapper>();
        services.TryAddSingleton<ModelMapping.ContentBaseTypeMapper>();
        services.TryAddSingleton<ModelMapping.ContentTypePropertyMapper>();
        services.TryAddSingleton<ModelMapping.ContentMetadataMapper>();
        services.TryAddSingleton<ModelMapping.ContentItemMapper>();
        services.TryAddSingleton<ModelMapping.ContentReferenceMapper>();
        services.TryAddSingleton<ModelMapping.PropertyGroupMapper>();
        services.TryAddSingleton<ModelMapping.WorkspaceMapper>();
        services.TryAddSingleton<ModelMapping.ValidationSettingsMapper>();

        // EPiServer stuff
        services.TryAddSingleton<EPiContentRepository>();
        services.TryAddSingleton<EPiContentTypeLoader>();
        services.TryAddSingleton<ModelMapping.SettingsMapper>();
        services.TryAddSingleton<ModelMapping.PropertyDataMapper>();

        // Property validation settings mappers
        services.TryAddSingleton<ModelMapping.PropertyDefinitions.AllowedTypesValidationSettingsMapper>();
        // Each mapper here is added as one more implementation of the
        // PropertyValidationSettingsMapper base type, so resolving an enumeration of that type
        // yields all of them in this order. AllowedTypesValidationSettingsMapper above is
        // registered only under its own type and is not part of that enumeration.
        services.TryAddPropertyValidationSettingsMapper<ModelMapping.PropertyDefinitions.ContentPropertyValidationSettingsMapper>();
        services.TryAddPropertyValidationSettingsMapper<ModelMapping.PropertyDefinitions.ContentListPropertyValidationSettingsMapper>();
        services.TryAddPropertyValidationSettingsMapper<ModelMapping.PropertyDefinitions.ContentReferencePropertyValidationSettingsMapper>();
        services.TryAddPropertyValidationSettingsMapper<ModelMapping.PropertyDefinitions.ContentReferenceListPropertyValidationSettingsMapper>();
        services.TryAddPropertyValidationSettingsMapper<ModelMapping.PropertyDefinitions.DateTimePropertyValidationSettingsMapper>();
        services.TryAddPropertyValidationSettingsMapper<ModelMapping.PropertyDefinitions.DateTimeListPropertyValidationSettingsMapper>();
        services.TryAddPropertyValidationSettingsMapper<ModelMapping.PropertyDefinitions.FloatPropertyValidationSettingsMapper>();
        services.TryAddPropertyValidationSettingsMapper<ModelMapping.PropertyDefinitions.FloatListPropertyValidationSettingsMapper>();
        services.TryAddPropertyValidationSettingsMapper<ModelMapping.PropertyDefinitions.IntegerPropertyValidationSettingsMapper>();
        services.TryAddPropertyValidationSettingsMapper<ModelMapping.PropertyDefinitions.IntegerListPropertyValidationSettingsMapper>();
        services.TryAddPropertyValidationSettingsMapper<ModelMapping.PropertyDefinitions.StringPropertyValidationSettingsMapper>();
        services.TryAddPropertyValidationSettingsMapper<ModelMapping.PropertyDefinitions.StringListPropertyValidationSettingsMapper>();
        services.TryAddPropertyValidationSettingsMapper<ModelMapping.PropertyDefinitions.ListPropertyValidationSettingsMapper>();

        // Manifest stuff
        services.TryAddSingleton<Manifests.ManifestHandler>();
        // There is one section handler per model type, one for property groups and one for content
        // types, each keyed by the generic handler interface; ManifestHandler itself is registered
        // by its class.
        services.TryAddSingleton<Manifests.IManifestSectionHandler<Models.IPropertyGroup>, Manifests.PropertyGroupManifestSectionHandler>();
        services.TryAddSingleton<Manifests.IManifestSectionHandler<Models.IContentType>, Manifests.ContentTypeManifestSectionHandler>();

        // Package handlers are transient, so each resolution builds a new instance instead of
        // sharing one like the singletons above.
        services.TryAddTransient<IPackageHandler, InProcessPackageHandler>();
        services.TryAddTransient<EpiserverDataPackageHandler>();

        // Property value converters
        services.TryAddConverterConcreteAndEnumerable<ModelMapping.ContentProperties.ContentAreaItemConverter>();
        // These converters are registered both under their own class and as IPropertyConverter, so
        // code can resolve a specific converter directly while it still takes part in the
        // converter enumeration.
        services.TryAddConverterConcreteAndEnumerable<ModelMapping.ContentProperties.ContentReferenceConverter>();
        services.TryAddConverterConcreteAndEnumerable<ModelMapping.ContentProperties.JsonStringConverter>();
        services.TryAddConverterConcreteAndEnumerable<ModelMapping.ContentProperties.JsonListConverter>();
        services.TryAddConverterConcreteAndEnumerable<ModelMapping.ContentProperties.LinkCollectionConverter>();
        services.TryAddConverterConcreteAndEnumerable<ModelMapping.ContentProperties.LinkItemConverter>();

        // Uses the same dual registration as the group above.
        services.TryAddConverterConcreteAndEnumerable<ModelMapping.ContentProperties.CollectionListConverter>();

        // The remaining converters can only be reached through the IPropertyConverter enumeration.
        // TryAddEnumerable skips a pair whose implementation type is already registered for that
        // service, so repeated calls add no duplicates.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ModelMapping.ContentProperties.IPropertyConverter, ModelMapping.ContentProperties.BlobConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ModelMapping.ContentProperties.IPropertyConverter, ModelMapping.ContentProperties.BlockConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ModelMapping.ContentProperties.IPropertyConverter, ModelMapping.ContentProperties.BooleanConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ModelMapping.ContentProperties.IPropertyConverter, ModelMapping.ContentProperties.CategoryConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ModelMapping.ContentProperties.IPropertyConverter, ModelMapping.ContentProperties.ContentAreaConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ModelMapping.ContentProperties.IPropertyConverter, ModelMapping.ContentProperties.DateTimeConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ModelMapping.ContentProperties.IPropertyConverter, ModelMapping.ContentProperties.FloatConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ModelMapping.ContentProperties.IPropertyConverter, ModelMapping.ContentProperties.GuidConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ModelMapping.ContentProperties.IPropertyConverter, ModelMapping.ContentProperties.LongStringConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ModelMapping.ContentProperties.IPropertyConverter, ModelMapping.ContentProperties.NumberConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ModelMapping.ContentProperties.IPropertyConverter, ModelMapping.ContentProperties.PageTypeConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ModelMapping.ContentProperties.IPropertyConverter, ModelMapping.ContentProperties.StringConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ModelMapping.ContentProperties.IPropertyConverter, ModelMapping.ContentProperties.UrlConverter>());
        // The converters listed here are registered before DefaultPropertyConverter, and an
        // enumeration from the container keeps registration order, so the catch-all converter
        // comes after them.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ModelMapping.ContentProperties.IPropertyConverter, ModelMapping.ContentProperties.XhtmlStringConverter>());

        // This one handles the resolution for all unknown types
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ModelMapping.ContentProperties.IPropertyConverter, ModelMapping.ContentProperties.DefaultPropertyConverter>());

        // Property converter resolver
        services.TryAddSingleton<ModelMapping.ContentProperties.PropertyConverterResolver>();

        // Returns the same collection so that further registrations can be chained.
        return services;
    }

    /// <summary>
    /// Registers T under the shared base type rather than under T itself, so this registration does
    /// not make T resolvable by its own class.
    /// </summary>
    static void TryAddPropertyValidationSettingsMapper<T>(this IServiceCollection services)
        where T : ModelMapping.PropertyDefinitions.PropertyValidationSettingsMapper
    {
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ModelMapping.PropertyDefinitions.PropertyValidationSettingsMapper, T>());
    }

    static void TryAddConverterConcreteAndEnumerable<TConverter>(this IServiceCollection services)
        where TConverter : class, ModelMapping.ContentProperties.IPropertyConverter
    {
        // The guard checks only for a registration of the concrete converter type. If the host
        // already registered it, neither the concrete singleton nor the forward is added, and the
        // existing registration is left unchanged.
        if (!services.Any(s => s.ServiceType == typeof(TConverter)))
        {
            // The concrete singleton is added before Forward so that the IPropertyConverter
            // registration made next refers to the class registered here.
            services.AddSingleton<TConverter>();
            services.Forward<TConverter, ModelMapping.ContentProperties.IPropertyConverter>();
        }
    }
}
