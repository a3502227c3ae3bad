namespace Dalnonix.Cms.Preview1.Content;

/// <summary>Options of <see cref="IContentTypeRepository.ListAsync(ListContentTypeOptions, CancellationToken)"/>.</summary>
public sealed record ListContentTypeOptions : ListOptions
{
    public static readonly ListContentTypeOptions Default = new();

    /// <summary>
    /// Sources to include ("DEFAULT" for types without a source, "system", "serverModel"); empty or "*" for all.
    /// </summary>
    public IList<string> Sources { get; init; } = [];

    /// <summary>The key of a content type; only the types it may contain are listed.</summary>
    public string? ForContainerType { get; init; }
}

/// <summary>Options of <see cref="IContentTypeRepository.GetAsync(string, GetContentTypeOptions, CancellationToken)"/>.</summary>
public sealed record GetContentTypeOptions
{
    public static readonly GetContentTypeOptions Default = new();
}

/// <summary>Options of <see cref="IContentTypeRepository.CreateAsync"/>.</summary>
public sealed record CreateContentTypeOptions;

/// <summary>Options of <see cref="IContentTypeRepository.UpdateAsync"/>.</summary>
/// <param name="AllowCreate">Whether a missing content type is created.</param>
/// <param name="IgnoreDataLossWarnings">Whether changes that may lose stored values are applied.</param>
public sealed record UpdateContentTypeOptions(bool AllowCreate = false, bool IgnoreDataLossWarnings = false);

/// <summary>Options of <see cref="IContentTypeRepository.DeleteAsync"/>.</summary>
public sealed record DeleteContentTypeOptions;
