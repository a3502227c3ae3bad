// Stands in for the EPiServer host: the content type store and its property definitions, kept in memory.
using EPiServer.Core;
using EPiServer.Data;
using EPiServer.Security;

namespace EPiServer.DataAbstraction;

/// <summary>Loads, lists, saves and deletes content types.</summary>
public interface IContentTypeRepository
{
    IEnumerable<ContentType> List();
    ContentType? Load(int id);
    ContentType? Load(string name);
    void Save(ContentType contentType);
    void Save(IEnumerable<ContentType> contentTypes, ContentTypeSaveOptions options);
    void Delete(ContentType contentType);
}

/// <summary>Saves and loads single property definitions.</summary>
public interface IPropertyDefinitionRepository
{
    PropertyDefinition? Load(int id);
    void Save(PropertyDefinition propertyDefinition);
}

/// <summary>
/// Content types by ID. A save assigns ID, GUID (when none is given), stamps and version, and IDs for new
/// property definitions; it stores a copy, so a loaded type changes only through another save.
/// </summary>
public class ContentTypeRepository : IContentTypeRepository, ICachedRepository, ITransactionalStore
{
    private readonly Dictionary<int, ContentType> _types = [];
    private readonly PrincipalAccessor _principal;
    private int _lastID, _lastDefinitionID;

    internal ContentTypeRepository(PrincipalAccessor principal) => _principal = principal;

    /// <summary>Tells whether content of a type ID exists; set by the content store.</summary>
    internal Func<int, bool> HasContent { get; set; } = _ => false;

    public IEnumerable<ContentType> List() => _types.Values.ToList();

    public ContentType? Load(int id) => _types.GetValueOrDefault(id);

    public ContentType? Load(string name) =>
        _types.Values.FirstOrDefault(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

    internal ContentType? Load(Guid guid) => _types.Values.FirstOrDefault(t => t.GUID == guid);

    public void Save(ContentType contentType) =>
        Save([contentType], new ContentTypeSaveOptions { AllowedUpgrades = VersionComponent.Major, AllowedDowngrades = VersionComponent.Major });

    /// <summary>
    /// Saves all or none. Changing the type or kind of a stored property definition is a major change,
    /// refused unless the options allow major upgrades.
    /// </summary>
    public void Save(IEnumerable<ContentType> contentTypes, ContentTypeSaveOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        var list = contentTypes.ToList();
        foreach (var type in list)
        {
            if (string.IsNullOrWhiteSpace(type.Name)) throw new DataAbstractionException("A content type must have a name.");
            if (_types.Values.Any(t => t.ID != type.ID && t.Name.Equals(type.Name, StringComparison.OrdinalIgnoreCase)))
                throw new DataAbstractionException($"A content type named '{type.Name}' already exists.");
            if (IsMajorChange(type) && options.AllowedUpgrades < VersionComponent.Major)
                throw new VersionValidationException($"The version transition is not allowed with the provided content type save options. A property of '{type.Name}' changes its type.");
        }

        var now = DateTime.UtcNow;
        foreach (var type in list)
        {
            var major = IsMajorChange(type);
            if (type.ID == 0)
            {
                type.ID = ++_lastID;
                type.Created = now;
                type.Version = new Version(1, 0);
                if (type.GUID == Guid.Empty) type.GUID = Guid.NewGuid();
            }
            else if (options.AutoIncrementVersion)
            {
                var version = type.Version ?? new Version(1, 0);
                type.Version = major ? new Version(version.Major + 1, 0) : new Version(version.Major, version.Minor + 1);
            }
            type.Saved = now;
            type.SavedBy = _principal.UserName;
            foreach (var definition in type.PropertyDefinitions)
            {
                if (definition.ID == 0) definition.ID = ++_lastDefinitionID;
                definition.ContentTypeID = type.ID;
            }
            _types[type.ID] = type.CreateWritableClone();
        }
    }

    /// <summary>Refused while content of the type exists, or while another type has a property of this block type.</summary>
    public void Delete(ContentType contentType)
    {
        ArgumentNullException.ThrowIfNull(contentType);
        if (HasContent(contentType.ID))
            throw new DataAbstractionException($"Instances of type '{contentType.Name}' exist, so the type cannot be deleted.");
        if (_types.Values.Any(t => t.ID != contentType.ID && t.PropertyDefinitions.Any(d => d.Type is BlockPropertyDefinitionType b && b.BlockType.ID == contentType.ID)))
            throw new DataAbstractionException($"Unable to delete '{contentType.Name}'. It is in use on other content types.");
        _types.Remove(contentType.ID);
    }

    /// <summary>Copies the types, as a definition save changes a stored type in place.</summary>
    Action ITransactionalStore.Snapshot()
    {
        var types = _types.Values.Select(t => t.CreateWritableClone()).ToList();
        var (lastID, lastDefinitionID) = (_lastID, _lastDefinitionID);
        return () =>
        {
            _types.Clear();
            foreach (var type in types) _types[type.ID] = type;
            (_lastID, _lastDefinitionID) = (lastID, lastDefinitionID);
        };
    }

    /// <summary>Nothing is cached apart from the store itself.</summary>
    public void ClearCache() { }

    internal void SaveDefinition(PropertyDefinition definition)
    {
        var type = _types.GetValueOrDefault(definition.ContentTypeID)
            ?? throw new DataAbstractionException($"No content type with the ID {definition.ContentTypeID} exists.");
        if (definition.ID == 0) definition.ID = ++_lastDefinitionID;
        var index = type.PropertyDefinitions.FindIndex(d => d.ID == definition.ID);
        if (index < 0) type.PropertyDefinitions.Add(definition.CreateWritableClone());
        else type.PropertyDefinitions[index] = definition.CreateWritableClone();
    }

    internal ContentType Seed(string name, Guid guid, ContentTypeBase contentTypeBase, Type? modelType)
    {
        var type = new ContentType { Name = name, GUID = guid, Base = contentTypeBase, ModelType = modelType };
        Save(type);
        return type;
    }

    private bool IsMajorChange(ContentType type)
    {
        var stored = _types.GetValueOrDefault(type.ID);
        return stored is not null && type.PropertyDefinitions.Any(d =>
            stored.PropertyDefinitions.Find(s => s.ID == d.ID && d.ID > 0) is { } s &&
            (s.Type?.ID != d.Type?.ID || (s.Kind ?? PropertyDefinitionKind.Value) != (d.Kind ?? PropertyDefinitionKind.Value)));
    }
}

internal sealed class PropertyDefinitionRepository(ContentTypeRepository contentTypes) : IPropertyDefinitionRepository, ICachedRepository
{
    public PropertyDefinition? Load(int id) =>
        contentTypes.List().SelectMany(t => t.PropertyDefinitions).FirstOrDefault(d => d.ID == id);

    public void Save(PropertyDefinition propertyDefinition) => contentTypes.SaveDefinition(propertyDefinition);

    public void ClearCache() { }
}
