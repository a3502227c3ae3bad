// Stands in for the EPiServer host: registers the host's in-memory services, as the host does before it
// loads an add-on.
using EPiServer;
using EPiServer.Core;
using EPiServer.Core.Html.StringParsing;
using EPiServer.Core.PropertySettings;
using EPiServer.Data;
using EPiServer.Data.Cache;
using EPiServer.Data.Dynamic;
using EPiServer.DataAbstraction;
using EPiServer.DataAbstraction.RuntimeModel;
using EPiServer.DataAccess.Internal;
using EPiServer.Enterprise;
using EPiServer.Framework.Blobs;
using EPiServer.Framework.Cache;
using EPiServer.Framework.TypeScanner;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Validation;
using EPiServer.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Microsoft.Extensions.DependencyInjection;

public static class EPiServerStandInServiceCollectionExtensions
{
    /// <summary>
    /// Adds a fresh in-memory EPiServer host: every host service the add-on's constructors take, as
    /// singletons over one shared state (the data importer is transient), seeded with the system content,
    /// content types and property groups.
    /// </summary>
    public static IServiceCollection AddEPiServerStandIn(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        var principal = new PrincipalAccessor();
        var contentTypes = new ContentTypeRepository(principal);
        var baseResolver = new ContentTypeBaseResolver();
        var definitionTypes = new PropertyDefinitionTypeRepository(contentTypes);
        var tabs = new TabDefinitionRepository();
        var blocks = new BlockPropertyFactory(contentTypes);
        var access = new ContentAccessEvaluator(principal);
        var store = new ContentStore(contentTypes, baseResolver, blocks, access, principal);
        var assetFolderType = HostSeed.Seed(contentTypes, tabs, store);
        var availability = new ContentTypeAvailabilityService(contentTypes);
        var validationSettings = new PropertyValidationSettingsRepository(contentTypes, baseResolver);
        var propertySettings = new PropertySettingsRepository();
        IDatabaseExecutor database = new DatabaseExecutor(contentTypes, availability, validationSettings, propertySettings);
        ServiceAccessor<IDatabaseExecutor> databaseAccessor = () => database;

        services.AddSingleton<IPrincipalAccessor>(principal);
        services.AddSingleton(contentTypes);
        services.AddSingleton<IContentTypeRepository>(contentTypes);
        services.AddSingleton<IContentTypeBaseResolver>(baseResolver);
        services.AddSingleton<IPropertyDefinitionTypeRepository>(definitionTypes);
        services.AddSingleton<IPropertyDefinitionRepository>(new PropertyDefinitionRepository(contentTypes));
        services.AddSingleton<ITabDefinitionRepository>(tabs);
        services.AddSingleton(new GroupDefinitionRepository());
        services.AddSingleton(availability);
        services.AddSingleton<IAvailableSettingsRepository>(availability);
        services.AddSingleton<IPropertyValidationSettingsRepository>(validationSettings);
        services.AddSingleton<IPropertySettingsRepository>(propertySettings);
        services.AddSingleton<ILanguageBranchRepository>(new LanguageBranchRepository());

        services.AddSingleton<IContentRepository>(store);
        services.AddSingleton<IContentVersionRepository>(store);
        services.AddSingleton<IPermanentLinkMapper>(store);
        services.AddSingleton<IParentRestoreRepository>(store);
        services.AddSingleton<IStatusTransitionEvaluator>(store.Transitions);
        services.AddSingleton<IContextValidationService>(store.Validation);
        services.AddSingleton<IContentAccessEvaluator>(access);
        services.AddSingleton<IBlockPropertyFactory>(blocks);
        services.AddSingleton(new ContentAssetHelper(store, assetFolderType.ID));
        services.AddSingleton(new AncestorReferencesLoader(store));
        services.AddSingleton(new ProjectRepository(principal));
        services.AddTransient<IDataImporter>(_ => new DataImporter(contentTypes, tabs, definitionTypes, store));

        services.AddSingleton(database);
        services.AddSingleton(databaseAccessor);
        services.AddSingleton(new ContextCache());
        services.AddSingleton(new CacheProvider());
        services.AddSingleton(new DynamicDataStoreFactory());
        services.AddSingleton<IBlobFactory>(new BlobFactory());
        services.AddSingleton<IVisitorGroupRepository>(new VisitorGroupRepository());
        services.AddSingleton(new PropertyValueConverterFactory());
        services.AddSingleton<ILinkAttributeMatch>(new LinkAttributeMatch());
        services.AddSingleton(new TypeRelater());
        // Loggers resolve to NullLogger, which throws every message away, whereas the host hands
        // out loggers from its configured logging.
        services.AddSingleton(typeof(ILogger<>), typeof(NullLogger<>));
        return services;
    }

    /// <summary>Makes TForward resolve to the singleton registered for TService, as one more TForward registration.</summary>
    public static IServiceCollection Forward<TService, TForward>(this IServiceCollection services)
        where TService : class, TForward
        where TForward : class
    {
        ArgumentNullException.ThrowIfNull(services);
        return services.AddSingleton<TForward>(provider => provider.GetRequiredService<TService>());
    }
}
