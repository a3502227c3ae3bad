using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Preview1.Content;

/// <summary>
/// Reads and writes workspaces.
/// </summary>
public interface IWorkspaceRepository
{
    Task<IWorkspace?> GetAsync(string key, GetWorkspaceOptions options, CancellationToken cancellationToken = default);

    Task<IPagedEnumerable<IWorkspace>> ListAsync(ListWorkspaceOptions options, CancellationToken cancellationToken = default);

    Task<IWorkspace> CreateAsync(Workspace workspace, CreateWorkspaceOptions options, CancellationToken cancellationToken = default);

    /// <summary>Updates the workspace; its LastModified must match the stored one.</summary>
    Task<IWorkspace> UpdateAsync(Workspace workspace, UpdateWorkspaceOptions options, CancellationToken cancellationToken = default);

    /// <summary>Deletes the workspace; null when none has the key.</summary>
    Task<IWorkspace?> DeleteAsync(string key, DeleteWorkspaceOptions options, CancellationToken cancellationToken = default);
}
