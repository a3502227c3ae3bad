using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Preview1.Content;

/// <summary>
/// Reads the property formats a property definition may name.
/// </summary>
public interface IPropertyFormatRepository
{
    Task<IPropertyFormat?> GetAsync(string key, GetPropertyFormatOptions options, CancellationToken cancellationToken = default);

    Task<IPagedEnumerable<IPropertyFormat>> ListAsync(ListPropertyFormatOptions options, CancellationToken cancellationToken = default);
}
