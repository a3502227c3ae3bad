/*
 * Holds the fields of the in-process content type repository. They cover the EPiServer content
 * type repository and property definitions, property and validation settings, availability, the
 * current principal, context and cache providers, a transaction scope and the dynamic data store
 * factory, plus three mappers of its own. Every field is readonly, so each is assigned once and
 * then shared by the class's methods.
 */
namespace Dalnonix.Cms.Preview1.Content;

using EPiServer.Core.PropertySettings;
using EPiServer.Data.Cache;
using EPiServer.Data.Dynamic;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Cache;
using EPiServer.Security;
using EPiServer.Validation;
using Dalnonix.Cms.Preview1.Content.ModelMapping;

/// <summary>
/// The state of <see cref="InProcessContentTypeRepository"/>, as its constructor assigns it.
/// </summary>
internal sealed partial class InProcessContentTypeRepository
{
    /// <summary>
    /// Keys longer than this can name no content type.
    /// </summary>
    private const int KeyMaxLength = 255;

    /// <summary>
    /// Typed as the EPiServer ContentTypeRepository class itself rather than an interface.
    /// </summary>
    private readonly ContentTypeRepository _epiRepository;
    /// <summary>
    /// These three mapper types come from the ModelMapping namespace, not from EPiServer.
    /// </summary>
    private readonly ContentTypeMapper _contentTypeMapper;
    private readonly ContentBaseTypeMapper _contentBaseTypeMapper;
    private readonly ValidationSettingsMapper _validationSettingsMapper;
    private readonly TransactionScope _transactionScope;
    private readonly IPropertyValidationSettingsRepository _propertyValidationSettingsRepository;
    private readonly ContentTypeAvailabilityService _availabilityService;
    private readonly IAvailableSettingsRepository _availableSettingsRepository;
    private readonly IPrincipalAccessor _principalAccessor;
    private readonly ContextCache _contextCache;
    private readonly IPropertyDefinitionRepository _propertyDefinitionRepository;
    private readonly IPropertySettingsRepository _propertySettingsRepository;
    private readonly CacheProvider _cacheProvider;
    private readonly DynamicDataStoreFactory _ddsFactory;
}
