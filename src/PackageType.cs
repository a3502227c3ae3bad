namespace Dalnonix.Cms.Preview1.Content;

/// <summary>
/// The kind of a package; compared without regard to case.
/// </summary>
public readonly record struct PackageType
{
    private readonly string? _value;

    private PackageType(string value) => _value = value;

    /// <summary>The JSON manifest of property groups and content types.</summary>
    public static readonly PackageType Manifest = new("manifest");

    /// <summary>An EPiServer data package.</summary>
    public static readonly PackageType EpiserverData = new("episerverData");

    public static explicit operator PackageType(string value) => new(value ?? throw new ArgumentNullException(nameof(value)));

    public override string ToString() => _value ?? string.Empty;

    public bool Equals(PackageType other) => StringComparer.OrdinalIgnoreCase.Equals(ToString(), other.ToString());

    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());
}
