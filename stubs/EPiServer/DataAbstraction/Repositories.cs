// Stands in for the EPiServer host: property types, property groups, availability and languages, kept in memory.
using System.Globalization;
using System.Security.Principal;
using EPiServer.Core;
using EPiServer.Data;
using EPiServer.Security;
using EPiServer.SpecializedProperties;

namespace EPiServer.DataAbstraction;

/// <summary>The kinds of property the host knows.</summary>
public interface IPropertyDefinitionTypeRepository
{
    PropertyDefinitionType? Load(Type definitionType);
    IEnumerable<PropertyDefinitionType> List();
}

/// <summary>
/// The host's property classes, plus one block property type for each block content type. The page type
/// class is kept only for old properties, so it is hidden.
/// </summary>
internal sealed class PropertyDefinitionTypeRepository : IPropertyDefinitionTypeRepository
{
    private static readonly Type[] Classes =
    [
        typeof(PropertyBoolean), typeof(PropertyNumber), typeof(PropertyFloatNumber), typeof(PropertyPageType),
        typeof(PropertyDate), typeof(PropertyString), typeof(PropertyLongString), typeof(PropertyContentReference),
        typeof(PropertyCategory), typeof(PropertyLinkCollection), typeof(PropertyXhtmlString), typeof(PropertyUrl),
        typeof(PropertyBlob), typeof(PropertyContentArea), typeof(PropertyContentAreaItem), typeof(PropertyLinkItem),
        typeof(PropertyDropDownList), typeof(PropertyCheckBoxList), typeof(PropertyStringList), typeof(PropertyIntegerList),
        typeof(PropertyDoubleList), typeof(PropertyDateList), typeof(PropertyContentReferenceList),
    ];

    private static readonly Type[] HiddenClasses = [typeof(PropertyPageType)];

    private readonly List<PropertyDefinitionType> _types;
    private readonly Dictionary<int, BlockPropertyDefinitionType> _blockTypes = [];
    private readonly ContentTypeRepository _contentTypes;

    public PropertyDefinitionTypeRepository(ContentTypeRepository contentTypes)
    {
        _contentTypes = contentTypes;
        _types = Classes.Select((type, index) => new PropertyDefinitionType
        {
            ID = index + 1,
            Name = type.Name["Property".Length..],
            DisplayName = type.Name["Property".Length..],
            Hidden = HiddenClasses.Contains(type),
            DataType = ((PropertyData)Activator.CreateInstance(type)!).Type,
            DefinitionType = type,
        }).ToList();
    }

    public PropertyDefinitionType? Load(Type definitionType) => _types.Find(t => t.DefinitionType == definitionType);

    public IEnumerable<PropertyDefinitionType> List() => _types.Concat(BlockTypes()).ToList();

    private IEnumerable<PropertyDefinitionType> BlockTypes()
    {
        foreach (var blockType in _contentTypes.List().Where(t => t.Base == ContentTypeBase.Block))
        {
            if (!_blockTypes.TryGetValue(blockType.ID, out var type))
            {
                _blockTypes[blockType.ID] = type = new BlockPropertyDefinitionType
                {
                    ID = 1000 + blockType.ID,
                    DataType = PropertyDataType.Block,
                    DefinitionType = typeof(PropertyBlock),
                };
            }
            type.Name = type.DisplayName = blockType.Name;
            type.BlockType = blockType;
            yield return type;
        }
    }
}

/// <summary>Property groups.</summary>
public interface ITabDefinitionRepository
{
    TabDefinition? Load(string name);
    IEnumerable<TabDefinition> List();
    void Save(TabDefinition tabDefinition);
    void Delete(TabDefinition tabDefinition);
}

/// <summary>Property groups by ID, found by name ignoring case, listed by sort index.</summary>
internal sealed class TabDefinitionRepository : ITabDefinitionRepository
{
    private readonly Dictionary<int, TabDefinition> _tabs = [];
    private int _lastID;

    public TabDefinition? Load(string name) =>
        _tabs.Values.FirstOrDefault(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

    public IEnumerable<TabDefinition> List() => _tabs.Values.OrderBy(t => t.SortIndex).ThenBy(t => t.ID).ToList();

    public void Save(TabDefinition tabDefinition)
    {
        if (tabDefinition.ID == 0) tabDefinition.ID = ++_lastID;
        _tabs[tabDefinition.ID] = tabDefinition.CreateWritableClone();
    }

    public void Delete(TabDefinition tabDefinition) => _tabs.Remove(tabDefinition.ID);

    internal void Seed(string name, int sortIndex) =>
        Save(new TabDefinition { Name = name, DisplayName = name, SortIndex = sortIndex, IsSystemTab = true });
}

/// <summary>Property groups defined in code; the stand-in host has none.</summary>
public class GroupDefinitionRepository
{
    private readonly Dictionary<string, GroupDefinition> _groups = new(StringComparer.OrdinalIgnoreCase);

    public GroupDefinition? Load(string name) => _groups.GetValueOrDefault(name);
}

/// <summary>Registers which content types may be created below a type.</summary>
public interface IAvailableSettingsRepository
{
    void RegisterSetting(ContentType contentType, AvailableSetting setting);
}

/// <summary>
/// Availability settings by content type name. Without a setting, or with All, every type the user may
/// create is available.
/// </summary>
public class ContentTypeAvailabilityService : IAvailableSettingsRepository, ITransactionalStore
{
    private readonly Dictionary<string, AvailableSetting> _settings = new(StringComparer.OrdinalIgnoreCase);
    private readonly ContentTypeRepository _contentTypes;

    internal ContentTypeAvailabilityService(ContentTypeRepository contentTypes) => _contentTypes = contentTypes;

    public AvailableSetting? GetSetting(string contentTypeName) => _settings.GetValueOrDefault(contentTypeName)?.Copy();

    public void RegisterSetting(ContentType contentType, AvailableSetting setting) => _settings[contentType.Name] = setting.Copy();

    Action ITransactionalStore.Snapshot() => DatabaseExecutor.Snapshot(_settings);

    public IEnumerable<ContentType> ListAvailable(string contentTypeName, IPrincipal user)
    {
        var setting = GetSetting(contentTypeName);
        var creatable = _contentTypes.List()
            .Where(t => t.ACL is null || ContentAccessEvaluator.Grants(t.ACL.Entries, user, AccessLevel.Create));
        if (setting is null || setting.Availability == Availability.All ||
            setting.Availability == Availability.Undefined && setting.AllowedContentTypeNames.Count == 0)
        {
            return creatable.ToList();
        }

        return creatable.Where(t => setting.Availability != Availability.None &&
            setting.AllowedContentTypeNames.Contains(t.Name, StringComparer.OrdinalIgnoreCase)).ToList();
    }
}

/// <summary>Languages content can be created in.</summary>
public interface ILanguageBranchRepository
{
    LanguageBranch? Load(CultureInfo culture);
    void Save(LanguageBranch languageBranch);
}

internal sealed class LanguageBranchRepository : ILanguageBranchRepository
{
    private readonly Dictionary<string, LanguageBranch> _branches = new(StringComparer.OrdinalIgnoreCase);

    public LanguageBranch? Load(CultureInfo culture) => _branches.GetValueOrDefault(culture.Name);

    public void Save(LanguageBranch languageBranch) => _branches[languageBranch.Culture.Name] = languageBranch;
}
