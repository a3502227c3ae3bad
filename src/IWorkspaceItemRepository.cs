using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Preview1.Content;

/// <summary>
/// Reads and writes the content versions that belong to a workspace.
/// </summary>
public interface IWorkspaceItemRepository
{
    Task<IWorkspaceItem?> GetAsync(string workspace, ContentReference reference, GetWorkspaceItemOptions options, CancellationToken cancellationToken = default);

    Task<IPagedEnumerable<IWorkspaceItem>> ListAsync(string workspace, ListWorkspaceItemOptions options, CancellationToken cancellationToken = default);

    Task<IWorkspaceItem> CreateAsync(string workspace, WorkspaceItem item, CreateWorkspaceItemOptions options, CancellationToken cancellationToken = default);

    Task<IWorkspaceItem> UpdateAsync(string workspace, WorkspaceItem item, UpdateWorkspaceItemOptions options, CancellationToken cancellationToken = default);

    /// <summary>Deletes the item; null when the workspace holds none for the reference.</summary>
    Task<IWorkspaceItem?> DeleteAsync(string workspace, ContentReference reference, DeleteWorkspaceItemOptions options, CancellationToken cancellationToken = default);
}
