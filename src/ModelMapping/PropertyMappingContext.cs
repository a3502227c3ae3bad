/*
 * Carries the key path, language, validation flag and mapper through conversions.
 */
namespace Dalnonix.Cms.Preview1.Content.ModelMapping;

internal record struct PropertyMappingContext(
string? Key,
string? CurrentLanguage,
bool SkipValidation,
EPiServer.Core.PropertyData CurrentProperty,
PropertyDataMapper PropertyDataMapper);
