using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Preview1.Content;

/// <summary>Options of <see cref="IContentRepository.GetAsync"/>.</summary>
public sealed record GetContentOptions;

/// <summary>Options of <see cref="IContentRepository.GetMetadataAsync(string, GetContentMetadataOptions, CancellationToken)"/>.</summary>
public sealed record GetContentMetadataOptions
{
    public static readonly GetContentMetadataOptions Default = new();

    /// <summary>Whether deleted content is returned.</summary>
    public bool AllowDeleted { get; init; }
}

/// <summary>Options of <see cref="IContentRepository.ListVersionsAsync(ListContentOptions, CancellationToken)"/>.</summary>
public sealed record ListContentOptions : ListOptions
{
    /// <summary>
    /// Locales to include; empty for all. See <see cref="ContentLocales"/> for "all" and "neutral".
    /// </summary>
    public IList<string> Locales { get; init; } = [];

    /// <summary>Statuses to include; empty for all.</summary>
    public IList<VersionStatus> Statuses { get; init; } = [];
}

/// <summary>Options of <see cref="IContentRepository.CreateAsync"/>.</summary>
public sealed record CreateContentOptions
{
    /// <summary>Whether the content is saved without validation.</summary>
    public bool SkipValidation { get; init; }
}

/// <summary>Options of <see cref="IContentRepository.CreateVersionAsync"/>.</summary>
public sealed record CreateVersionOptions
{
    /// <inheritdoc cref="CreateContentOptions.SkipValidation"/>
    public bool SkipValidation { get; init; }
}

/// <summary>Options of <see cref="IContentRepository.UpdateVersionAsync"/>.</summary>
public sealed record UpdateVersionOptions
{
    /// <inheritdoc cref="CreateContentOptions.SkipValidation"/>
    public bool SkipValidation { get; init; }
}

/// <summary>Options of <see cref="IContentRepository.UpdateVersionStatusAsync"/>.</summary>
public sealed record UpdateContentStatusOptions
{
    /// <summary>When the version is published; required for <see cref="VersionStatus.Scheduled"/>.</summary>
    public DateTimeOffset? DelayPublishUntil { get; init; }
}

/// <summary>Options of <see cref="IContentRepository.UpdateMetadataAsync"/>.</summary>
public sealed record UpdateContentMetadataOptions;

/// <summary>Options of <see cref="IContentRepository.DeleteAsync"/>.</summary>
public sealed record DeleteContentOptions
{
    /// <summary>Whether the item is deleted for good instead of moved to the wastebasket.</summary>
    public bool Permanent { get; init; }
}

/// <summary>Options of <see cref="IContentRepository.UndeleteAsync"/>.</summary>
public sealed record UndeleteContentOptions;

/// <summary>Options of <see cref="IContentRepository.CopyAsync"/>.</summary>
public sealed record CopyContentOptions
{
    /// <summary>The key of the container to copy into; by default the container of the source.</summary>
    public string? Container { get; init; }

    /// <summary>The key of the item whose assets get the copy; not combined with <see cref="Container"/>.</summary>
    public string? Owner { get; init; }

    /// <summary>Whether deleted content may be copied.</summary>
    public bool AllowDeleted { get; init; }

    /// <summary>Whether a published source stays published in the copy.</summary>
    public bool KeepPublishedStatus { get; init; }
}

/// <summary>Options of <see cref="IContentRepository.GetPathAsync"/>.</summary>
public sealed record GetPathOptions : ListOptions;

/// <summary>Options of <see cref="IContentRepository.ListItemsAsync"/> and <see cref="IContentRepository.ListAssetsAsync"/>.</summary>
public sealed record ListItemsOptions : ListOptions
{
    /// <summary>Content type keys or base type names to include; empty for all.</summary>
    public IList<string> ContentTypes { get; init; } = [];
}
