// Stands in for the EPiServer host: content types and their property definitions, stored in memory.
using EPiServer.Core;
using EPiServer.Security;

namespace EPiServer.DataAbstraction;

/// <summary>A content type: its base, its property definitions and its save stamps.</summary>
public class ContentType
{
    public int ID { get; internal set; }
    public Guid GUID { get; set; }
    public string Name { get; set; } = "";
    public ContentTypeBase Base { get; set; }
    public string? DisplayName { get; set; }
    public string? Description { get; set; }
    public int SortOrder { get; set; }
    public DateTime? Created { get; internal set; }
    public DateTime? Saved { get; internal set; }
    public string? SavedBy { get; internal set; }
    public Version? Version { get; internal set; }
    /// <summary>The class the type is defined by in code, if any.</summary>
    public Type? ModelType { get; set; }
    public AccessControlList? ACL { get; internal set; }
    public List<PropertyDefinition> PropertyDefinitions { get; private set; } = [];
    public IEnumerable<string> SupportedMediaExtensions { get; set; } = [];

    /// <summary>A deep copy that may be changed and saved.</summary>
    public ContentType CreateWritableClone()
    {
        var copy = (ContentType)MemberwiseClone();
        copy.PropertyDefinitions = PropertyDefinitions.Select(p => p.CreateWritableClone()).ToList();
        copy.SupportedMediaExtensions = SupportedMediaExtensions.ToList();
        copy.ACL = ACL?.Copy();
        return copy;
    }
}

/// <summary>The base of a content type, such as Page or Block; names compare ignoring case.</summary>
public readonly struct ContentTypeBase : IEquatable<ContentTypeBase>
{
    private static readonly string[] Known = ["Page", "Block", "Media", "Image", "Video", "Folder"];
    private readonly string? _name;

    public ContentTypeBase(string name) =>
        _name = Array.Find(Known, k => k.Equals(name, StringComparison.OrdinalIgnoreCase)) ?? name;

    public static ContentTypeBase Undefined => default;
    internal static ContentTypeBase Page => new("Page");
    public static ContentTypeBase Block => new("Block");
    internal static ContentTypeBase Media => new("Media");
    internal static ContentTypeBase Image => new("Image");
    internal static ContentTypeBase Video => new("Video");
    internal static ContentTypeBase Folder => new("Folder");

    public static explicit operator ContentTypeBase(string name) => new(name);
    public static bool operator ==(ContentTypeBase a, ContentTypeBase b) => a.Equals(b);
    public static bool operator !=(ContentTypeBase a, ContentTypeBase b) => !a.Equals(b);

    public bool Equals(ContentTypeBase other) => string.Equals(ToString(), other.ToString(), StringComparison.OrdinalIgnoreCase);
    public override bool Equals(object? obj) => obj is ContentTypeBase other && Equals(other);
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());
    public override string ToString() => _name ?? "";
}

/// <summary>One property of a content type.</summary>
public class PropertyDefinition
{
    public int ID { get; internal set; }
    public int ContentTypeID { get; set; }
    public string Name { get; set; } = "";
    public PropertyDefinitionType Type { get; set; } = null!;
    public PropertyDefinitionKind? Kind { get; set; }
    public TabDefinition? Tab { get; set; }
    public string? EditCaption { get; set; }
    public string? HelpText { get; set; }
    public bool LanguageSpecific { get; set; }
    public bool Required { get; set; }
    public int FieldOrder { get; set; }
    public Guid SettingsID { get; set; }
    public ImageDescriptor? ImageDescriptor { get; set; }

    public PropertyDefinition CreateWritableClone() => (PropertyDefinition)MemberwiseClone();
}

public enum PropertyDefinitionKind
{
    Value,
    List,
}

/// <summary>The size an image property is shown in.</summary>
public class ImageDescriptor
{
    public int Width { get; set; }
    public int Height { get; set; }
    public bool Pregenerated { get; set; }
}

/// <summary>A kind of property: its name, its stored data type and its property class.</summary>
public class PropertyDefinitionType
{
    public int ID { get; internal set; }
    public string Name { get; internal set; } = "";
    public string? DisplayName { get; internal set; }
    public bool Hidden { get; internal set; }
    public PropertyDataType DataType { get; internal set; }
    public Type DefinitionType { get; internal set; } = null!;
}

/// <summary>The property type of a block content type.</summary>
public class BlockPropertyDefinitionType : PropertyDefinitionType
{
    public ContentType BlockType { get; internal set; } = null!;
}

/// <summary>A property group.</summary>
public class TabDefinition
{
    public int ID { get; internal set; }
    public string Name { get; set; } = "";
    public string? DisplayName { get; set; }
    public int SortIndex { get; set; }
    public bool IsSystemTab { get; internal set; }

    public TabDefinition CreateWritableClone() => (TabDefinition)MemberwiseClone();
}

/// <summary>A property group defined in code.</summary>
public class GroupDefinition(string name)
{
    public string Name { get; } = name;
}

/// <summary>Which content types may be created below a type.</summary>
public class AvailableSetting
{
    public Availability Availability { get; set; }
    public IList<string> AllowedContentTypeNames { get; } = new List<string>();

    internal AvailableSetting Copy()
    {
        var copy = new AvailableSetting { Availability = Availability };
        foreach (var name in AllowedContentTypeNames) copy.AllowedContentTypeNames.Add(name);
        return copy;
    }
}

public enum Availability
{
    Undefined,
    All,
    None,
    Specific,
}

/// <summary>How far a content type save may change the type.</summary>
public class ContentTypeSaveOptions
{
    public VersionComponent AllowedUpgrades { get; set; }
    public VersionComponent AllowedDowngrades { get; set; }
    public bool AutoIncrementVersion { get; set; }
}

/// <summary>Parts of a content type version, smallest first.</summary>
public enum VersionComponent
{
    None,
    Minor,
    Major,
}

/// <summary>Raised by a content type store that refuses a change.</summary>
public class DataAbstractionException(string message) : Exception(message);

/// <summary>Raised when a content type save changes more than its save options allow.</summary>
public class VersionValidationException(string message) : Exception(message);

/// <summary>A language content can be created in.</summary>
public class LanguageBranch(System.Globalization.CultureInfo culture)
{
    public System.Globalization.CultureInfo Culture { get; } = culture;
    public bool Enabled { get; set; } = true;
    public int SortIndex { get; set; }
}
