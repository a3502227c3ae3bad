namespace Dalnonix.Cms.Preview1.Content;

/// <summary>Options of <see cref="IWorkspaceItemRepository.GetAsync"/>.</summary>
public sealed record GetWorkspaceItemOptions
{
    public static readonly GetWorkspaceItemOptions Default = new();
}

/// <summary>Options of <see cref="IWorkspaceItemRepository.ListAsync"/>.</summary>
public sealed record ListWorkspaceItemOptions : ListOptions;

/// <summary>Options of <see cref="IWorkspaceItemRepository.CreateAsync"/>.</summary>
public sealed record CreateWorkspaceItemOptions;

/// <summary>Options of <see cref="IWorkspaceItemRepository.UpdateAsync"/>.</summary>
public sealed record UpdateWorkspaceItemOptions
{
    /// <summary>Whether a missing item is created.</summary>
    public bool AllowCreate { get; init; }
}

/// <summary>Options of <see cref="IWorkspaceItemRepository.DeleteAsync"/>.</summary>
public sealed record DeleteWorkspaceItemOptions;
