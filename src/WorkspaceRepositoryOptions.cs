namespace Dalnonix.Cms.Preview1.Content;

/// <summary>Options of <see cref="IWorkspaceRepository.GetAsync"/>.</summary>
public sealed record GetWorkspaceOptions
{
    public static readonly GetWorkspaceOptions Default = new();
}

/// <summary>Options of <see cref="IWorkspaceRepository.ListAsync"/>.</summary>
public sealed record ListWorkspaceOptions : ListOptions;

/// <summary>Options of <see cref="IWorkspaceRepository.CreateAsync"/>.</summary>
public sealed record CreateWorkspaceOptions;

/// <summary>Options of <see cref="IWorkspaceRepository.UpdateAsync"/>.</summary>
public sealed record UpdateWorkspaceOptions
{
    /// <summary>Whether a missing workspace is created.</summary>
    public bool AllowCreate { get; init; }
}

/// <summary>Options of <see cref="IWorkspaceRepository.DeleteAsync"/>.</summary>
public sealed record DeleteWorkspaceOptions;
