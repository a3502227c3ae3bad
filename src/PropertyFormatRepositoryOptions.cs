namespace Dalnonix.Cms.Preview1.Content;

/// <summary>Options of <see cref="IPropertyFormatRepository.GetAsync"/>.</summary>
public sealed record GetPropertyFormatOptions
{
    /// <summary>Whether deleted (hidden) formats are found.</summary>
    public bool AllowDeleted { get; init; }
}

/// <summary>Options of <see cref="IPropertyFormatRepository.ListAsync"/>.</summary>
public sealed record ListPropertyFormatOptions : ListOptions;
