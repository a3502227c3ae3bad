// Stands in for the EPiServer host: content validation and the validation settings of property definitions, in memory.
using System.Text.RegularExpressions;
using EPiServer.Core;
using EPiServer.Data;
using EPiServer.DataAbstraction;
using EPiServer.DataAbstraction.RuntimeModel;
using EPiServer.DataAccess;

namespace EPiServer.Validation;

/// <summary>Validates content before a save.</summary>
public interface IContextValidationService
{
    IEnumerable<ValidationError> Validate(IContent content, ContentSaveValidationContext context);
}

/// <summary>The save a validation is made for.</summary>
public class ContentSaveValidationContext(SaveAction saveAction, bool createNewVersion)
{
    public SaveAction SaveAction { get; } = saveAction;
    public bool CreateNewVersion { get; } = createNewVersion;
}

/// <summary>One failed rule.</summary>
public class ValidationError
{
    public string? PropertyName { get; init; }
    public string ErrorMessage { get; init; } = "";
}

/// <summary>Every required property must have a value.</summary>
internal sealed class ContextValidationService : IContextValidationService
{
    /// <summary>
    /// Here only required properties without a value fail, and the context is ignored. The
    /// EPiServer service also runs the validators registered for the content.
    /// </summary>
    public IEnumerable<ValidationError> Validate(IContent content, ContentSaveValidationContext context) =>
        content.Property
            .Where(p => p.IsRequired && p.IsNull)
            .Select(p => new ValidationError { PropertyName = p.Name, ErrorMessage = $"The property '{p.Name}' is required." })
            .ToList();
}

/// <summary>The validation settings of property definitions.</summary>
public interface IPropertyValidationSettingsRepository
{
    void Assign(PropertyDefinition propertyDefinition, IEnumerable<IPropertyValidationSettings> settings);
    IEnumerable<IPropertyValidationSettings> List(PropertyDefinition propertyDefinition);
    void Clear(PropertyDefinition propertyDefinition);
}

/// <summary>
/// Keeps the settings per definition ID. Names in allowed-types settings must name a content type or a
/// content type base.
/// </summary>
internal sealed class PropertyValidationSettingsRepository(ContentTypeRepository contentTypes, IContentTypeBaseResolver baseResolver)
    : IPropertyValidationSettingsRepository, ITransactionalStore
{
    private readonly Dictionary<int, List<IPropertyValidationSettings>> _settings = [];

    public void Assign(PropertyDefinition propertyDefinition, IEnumerable<IPropertyValidationSettings> settings)
    {
        var list = settings.ToList();
        foreach (var allowed in list.OfType<AllowedTypesValidationSettings>())
        {
            Verify(nameof(allowed.AllowedTypes), allowed.AllowedTypes);
            Verify(nameof(allowed.RestrictedTypes), allowed.RestrictedTypes);
        }
        _settings[propertyDefinition.ID] = list;
    }

    public IEnumerable<IPropertyValidationSettings> List(PropertyDefinition propertyDefinition) =>
        _settings.TryGetValue(propertyDefinition.ID, out var list) ? list.ToList() : [];

    public void Clear(PropertyDefinition propertyDefinition) => _settings.Remove(propertyDefinition.ID);

    public Action Snapshot() => DatabaseExecutor.Snapshot(_settings);

    private void Verify(string key, IEnumerable<string> names)
    {
        var invalid = names.Where(n => contentTypes.Load(n) is null && baseResolver.Resolve((ContentTypeBase)n) is null).ToList();
        if (invalid.Count > 0) throw new AllowedTypesValidationSettingsException(key, invalid);
    }
}

/// <summary>Raised when allowed-types settings name content types that do not exist.</summary>
public class AllowedTypesValidationSettingsException(string key, ICollection<string> invalidContentTypes)
    : Exception($"The {key} setting names unknown content types: '{string.Join("', '", invalidContentTypes)}'.")
{
    public string Key { get; } = key;
    public ICollection<string> InvalidContentTypes { get; } = invalidContentTypes;
}

/// <summary>A validation rule stored for a property definition.</summary>
public interface IPropertyValidationSettings
{
    DateTime? Saved { get; set; }
}

/// <summary>Common part of the stored validation rules.</summary>
public abstract class PropertyValidationSettings : IPropertyValidationSettings
{
    public DateTime? Saved { get; set; }
}

public class AllowedTypesValidationSettings : PropertyValidationSettings
{
    public IList<string> AllowedTypes { get; set; } = [];
    public IList<string> RestrictedTypes { get; set; } = [];
}

public class LengthValidationSettings : PropertyValidationSettings
{
    public int? Minimum { get; set; }
    public int? Maximum { get; set; }
}

/// <summary>The length of each item of a list.</summary>
public class ItemLengthValidationSettings : LengthValidationSettings;

public class RegularExpressionValidationSettings : PropertyValidationSettings
{
    public string? Pattern { get; set; }
    public RegexOptions Options { get; set; }
}

public class ItemRegularExpressionValidationSettings : PropertyValidationSettings
{
    public string? Pattern { get; set; }
    public RegexOptions Options { get; set; }
}

public class RangeNumberValidationSettings : PropertyValidationSettings
{
    public int? Minimum { get; set; }
    public int? Maximum { get; set; }
}

public class ItemRangeNumberValidationSettings : PropertyValidationSettings
{
    public int? Minimum { get; set; }
    public int? Maximum { get; set; }
}

public class RangeFloatNumberValidationSettings : PropertyValidationSettings
{
    public double? Minimum { get; set; }
    public double? Maximum { get; set; }
}

public class ItemRangeFloatNumberValidationSettings : PropertyValidationSettings
{
    public double? Minimum { get; set; }
    public double? Maximum { get; set; }
}

public class RangeDateValidationSettings : PropertyValidationSettings
{
    public DateTime? Minimum { get; set; }
    public DateTime? Maximum { get; set; }
}

public class ItemRangeDateValidationSettings : PropertyValidationSettings
{
    public DateTime? Minimum { get; set; }
    public DateTime? Maximum { get; set; }
}
