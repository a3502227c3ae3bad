using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Preview1.Content;

/// <summary>
/// Reads and writes property groups.
/// </summary>
public interface IPropertyGroupRepository
{
    Task<IPropertyGroup?> GetAsync(string key, GetPropertyGroupOptions options, CancellationToken cancellationToken = default);

    Task<bool> ExistsAsync(string key, CancellationToken cancellationToken = default);

    /// <summary>Lists every group in one page.</summary>
    Task<IPagedEnumerable<IPropertyGroup>> ListAsync(ListPropertyGroupOptions options, CancellationToken cancellationToken = default);

    Task<IPropertyGroup> CreateAsync(PropertyGroup group, CreatePropertyGroupOptions options, CancellationToken cancellationToken = default);

    Task<IPropertyGroup> UpdateAsync(PropertyGroup group, UpdatePropertyGroupOptions options, CancellationToken cancellationToken = default);

    /// <summary>Deletes the group; null when none has the key.</summary>
    Task<IPropertyGroup?> DeleteAsync(string key, DeletePropertyGroupOptions options, CancellationToken cancellationToken = default);
}
