namespace Dalnonix.Cms.Preview1.Content;

/// <summary>Options of the exports of <see cref="IPackageHandler"/>.</summary>
public sealed record ExportPackageOptions
{
    /// <summary>Whether the JSON written is indented.</summary>
    public bool FormatOutput { get; init; }

    /// <summary>Whether system and code-defined items are exported too.</summary>
    public bool IncludeReadOnly { get; init; }
}

/// <summary>Options of the imports of <see cref="IPackageHandler"/>.</summary>
public sealed record ImportPackageOptions
{
    /// <summary>The key of the item that EPiServer data is imported under; by default the global asset root.</summary>
    public string? Container { get; init; }

    /// <summary>The locale that EPiServer data is imported in.</summary>
    public string? Locale { get; init; }

    /// <summary>Whether imported content items keep their identity and replace existing ones.</summary>
    public bool OverwriteExistingContentItems { get; init; }

    /// <summary>Whether content type changes that may lose stored values are applied.</summary>
    public bool IgnoreDataLossWarnings { get; init; }
}
