/*
 * Manages property groups that are stored as tab definitions, with PropertyGroupMapper converting
 * between tabs and public groups. A separate group definition repository marks keys that belong to
 * group models deployed to the server. Create, update and delete refuse those keys, and update and
 * delete also refuse system tabs. Each write saves through the tab repository and then reads the
 * group back through GetAsync, so callers receive the stored state.
 */
using EPiServer.DataAbstraction;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.ModelMapping;

namespace Dalnonix.Cms.Preview1.Content;

internal sealed class InProcessPropertyGroupRepository
    : IPropertyGroupRepository
{
    private const int KeyMaxLength = 100;
    private readonly ITabDefinitionRepository _epiRepository;
    private readonly PropertyGroupMapper _mapper;
    private readonly GroupDefinitionRepository _epiGroupRepository;

    public InProcessPropertyGroupRepository(
        ITabDefinitionRepository epiRepository,
        PropertyGroupMapper mapper,
        GroupDefinitionRepository epiGroupRepository)
    {
        _epiRepository = epiRepository
            ?? throw new ArgumentNullException(nameof(epiRepository));

        _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));

        _epiGroupRepository = epiGroupRepository ?? throw new ArgumentNullException(nameof(epiGroupRepository));
    }

    public Task<IPropertyGroup?> GetAsync(string key, GetPropertyGroupOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(options);

        // An empty key or a key longer than 100 characters returns null without calling the tab
        // repository.
        if (key.Length is > KeyMaxLength or 0)
        {
            return Task.FromResult<IPropertyGroup?>(null);
        }

        var item = _epiRepository.Load(key);
        return item != null ? Task.FromResult<IPropertyGroup?>(_mapper.MapToPublic(item)) : Task.FromResult<IPropertyGroup?>(null);
    }

    public Task<bool> ExistsAsync(string key, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);

        // No length limit applies here, unlike GetAsync. Only an empty key short-circuits to
        // false.
        if (key.Length > 0 && _epiRepository.Load(key) != null)
        {
            return Task.FromResult(true);
        }

        return Task.FromResult(false);
    }

    public Task<IPagedEnumerable<IPropertyGroup>> ListAsync(ListPropertyGroupOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);

        var groups = _epiRepository.List().Select(_mapper.MapToPublic).ToList();
        // A filter applies only when at least one source is something other than "*". An empty
        // Sources list leaves every group. For example, ["*", "default"] still filters, with the
        // set {"*", ""}: "DEFAULT" maps to the empty source case-insensitively, so groups with an
        // empty Source are kept.
        if (options.Sources.Any(x => !"*".Equals(x, StringComparison.Ordinal)))
        {
            var sourceFilter = options.Sources.Select(x => StringComparer.OrdinalIgnoreCase.Equals(x, "DEFAULT") ? "" : x).ToHashSet(StringComparer.OrdinalIgnoreCase);
            _ = groups.RemoveAll(x => !sourceFilter.Contains(x.Source));
        }

        // Every remaining group is returned as page 0, with the total equal to the list count. The
        // paging values in options are not used.
        return Task.FromResult(groups.Create(0, 10_000, groups.Count)); // global list, no pageing needed here pageSize param is compleatly arbitrary
    }

    public async Task<IPropertyGroup> CreateAsync(PropertyGroup group, CreatePropertyGroupOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(group);
        ArgumentNullException.ThrowIfNull(options);
        ModelValidator.Validate(group);

        // The existence check runs before the model check, so a key found in both stores is
        // reported as a conflict, not as a restriction.
        if (await ExistsAsync(group.Key, cancellationToken))
        {
            throw new ConflictingResourceException($"A property group with the key '{group.Key}' already exists.");
        }

        if (IsTypedGroup(group.Key))
        {
            throw new RestrictedResourceException($"The key '{group.Key}' is used by a group model deployed to the server. This model must be removed before creating a property group using this key.");
        }

        var tab = _mapper.MapToInternal(group); // db-generated id is not used
        _epiRepository.Save(tab);

        // return latest version
        return (await GetAsync(group.Key, GetPropertyGroupOptions.Default, cancellationToken))!;
    }
    public async Task<IPropertyGroup> UpdateAsync(PropertyGroup group, UpdatePropertyGroupOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(group);
        ArgumentNullException.ThrowIfNull(options);
        ModelValidator.Validate(group);

        // The model check runs before the tab is loaded. A model-owned key is therefore rejected
        // even when no tab exists for it.
        if (IsTypedGroup(group.Key))
        {
            throw new RestrictedResourceException($"The key '{group.Key}' refers to a property group registered using a model deployed to the server and can only be updated by modifying this model.");
        }

        var tabDefinition = _epiRepository.Load(group.Key);
        // With AllowCreate, a missing tab passes null to the mapper in place of a clone, so a new
        // tab is built. ThrowIfSystemTab lets null through.
        if (tabDefinition == null && !options.AllowCreate)
        {
            throw new ResourceNotFoundException($"No property group the key '{group.Key}' could be found.");
        }
        ThrowIfSystemTab(tabDefinition);

        // re-use and update existing values or create a new
        var tab = _mapper.MapToInternal(group, tabDefinition?.CreateWritableClone());
        // The save covers both the updated clone and a newly built tab.
        _epiRepository.Save(tab);

        // return latest version
        return (await GetAsync(group.Key, GetPropertyGroupOptions.Default, cancellationToken))!;
    }
    public async Task<IPropertyGroup?> DeleteAsync(string key, DeletePropertyGroupOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(options);

        // An empty key returns null instead of throwing. There is no upper length limit, unlike
        // GetAsync.
        if (key.Length == 0)
        {
            return null;
        }

        var tabDefinition = _epiRepository.Load(key);
        if (tabDefinition == null)
        {
            return null;
        }

        // Because the missing-tab check comes first, a model-owned key with no tab returns null
        // rather than an error.
        if (IsTypedGroup(key))
        {
            throw new RestrictedResourceException($"The key '{key}' refers to a property group registered using a model deployed to the server and can only be deleted by removing this model.");
        }
        ThrowIfSystemTab(tabDefinition);

        // The public form is read before deletion, so the returned value describes the group as it
        // was.
        var item = await GetAsync(key, GetPropertyGroupOptions.Default, cancellationToken);
        _epiRepository.Delete(tabDefinition);
        return item;
    }

    /// <summary>
    /// A key counts as model-owned whenever the group definition repository loads anything for it.
    /// </summary>
    private bool IsTypedGroup(string key) => _epiGroupRepository.Load(key) != null;

    /// <summary>
    /// A null tab passes silently, which is what allows UpdateAsync to create with AllowCreate.
    /// </summary>
    private static void ThrowIfSystemTab(TabDefinition? tabDefinition)
    {
        if (tabDefinition != null && tabDefinition.IsSystemTab)
        {
            throw new RestrictedResourceException($"The key '{tabDefinition.Name}' refers to a system property group. System property groups are read-only and cannot be updated or deleted.");
        }
    }
}
