// Stands in for the EPiServer host: settings containers of property definitions, stored in memory.
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using EPiServer.Data;

namespace EPiServer.Core.PropertySettings;

/// <summary>A kind of setting for a property definition.</summary>
public interface IPropertySettings
{
    IPropertySettings GetDefaultValues();
}

public abstract class PropertySettingsBase : IPropertySettings
{
    public abstract IPropertySettings GetDefaultValues();
}

/// <summary>Holds one setting.</summary>
public class PropertySettingsWrapper
{
    public IPropertySettings PropertySettings { get; set; } = null!;
}

/// <summary>The settings of one property definition, at most one of each setting class.</summary>
public class PropertySettingsContainer(Guid id)
{
    public Guid Id { get; } = id;
    public IDictionary<string, PropertySettingsWrapper> Settings { get; } = new Dictionary<string, PropertySettingsWrapper>();

    public void AddSettings(PropertySettingsWrapper wrapper) => Settings[Key(wrapper.PropertySettings.GetType())] = wrapper;

    public PropertySettingsWrapper? GetSetting(Type settingsType) => Settings.TryGetValue(Key(settingsType), out var w) ? w : null;

    public void RemoveSettings(PropertySettingsWrapper wrapper) => Settings.Remove(Key(wrapper.PropertySettings.GetType()));

    /// <summary>A copy whose settings are copied through their stored (JSON) form, as a data store keeps them.</summary>
    internal PropertySettingsContainer Copy()
    {
        var copy = new PropertySettingsContainer(Id);
        foreach (var settings in Settings.Values.Select(w => w.PropertySettings))
        {
            var type = settings.GetType();
            copy.AddSettings(new PropertySettingsWrapper { PropertySettings = (IPropertySettings)JsonSerializer.Deserialize(JsonSerializer.Serialize(settings, type), type)! });
        }
        return copy;
    }

    private static string Key(Type type) => type.FullName ?? type.Name;
}

/// <summary>Settings containers by ID.</summary>
public interface IPropertySettingsRepository
{
    bool TryGetContainer(Guid id, [NotNullWhen(true)] out PropertySettingsContainer? container);
    void Save(PropertySettingsContainer container);
}

/// <summary>Stores copies, so a container and its settings change only when it is saved.</summary>
internal sealed class PropertySettingsRepository : IPropertySettingsRepository, ITransactionalStore
{
    private readonly Dictionary<Guid, PropertySettingsContainer> _containers = [];

    public bool TryGetContainer(Guid id, [NotNullWhen(true)] out PropertySettingsContainer? container)
    {
        container = _containers.GetValueOrDefault(id)?.Copy();
        return container is not null;
    }

    public void Save(PropertySettingsContainer container) => _containers[container.Id] = container.Copy();

    public Action Snapshot() => DatabaseExecutor.Snapshot(_containers);
}
