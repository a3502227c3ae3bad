namespace Dalnonix.Cms.Preview1.Content;

/// <summary>Options of <see cref="IPropertyGroupRepository.GetAsync"/>.</summary>
public sealed record GetPropertyGroupOptions
{
    public static readonly GetPropertyGroupOptions Default = new();
}

/// <summary>Options of <see cref="IPropertyGroupRepository.ListAsync"/>.</summary>
public sealed record ListPropertyGroupOptions
{
    /// <inheritdoc cref="ListContentTypeOptions.Sources"/>
    public IList<string> Sources { get; init; } = [];
}

/// <summary>Options of <see cref="IPropertyGroupRepository.CreateAsync"/>.</summary>
public sealed record CreatePropertyGroupOptions;

/// <summary>Options of <see cref="IPropertyGroupRepository.UpdateAsync"/>.</summary>
public sealed record UpdatePropertyGroupOptions
{
    /// <summary>Whether a missing group is created.</summary>
    public bool AllowCreate { get; init; }
}

/// <summary>Options of <see cref="IPropertyGroupRepository.DeleteAsync"/>.</summary>
public sealed record DeletePropertyGroupOptions;
