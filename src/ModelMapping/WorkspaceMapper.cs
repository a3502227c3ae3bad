/*
 * Converts between CMS projects and public workspaces, keyed by the project alias. Null strings
 * are replaced with empty strings, and the result is returned read-only.
 */
using EPiServer.DataAbstraction;

using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping;

internal class WorkspaceMapper
{
    public static IWorkspace MapToPublic(Project project)
    {
        // Both timestamps are converted from the project's created and saved times.
        return new Workspace(project.Alias)
        {
            DisplayName = project.Name ?? string.Empty,
            Source = project.Source ?? string.Empty,
            Created = project.Created.ToTimeStamp(),
            CreatedBy = project.CreatedBy ?? string.Empty,
            LastModified = project.Saved.ToTimeStamp(),
        }.AsReadOnly();
    }

    public static Project MapToInternal(Models.Workspace workspace)
    {
        // Only key, name and source are carried over to a new project.
        return new Project(workspace.Key)
        {
            Name = workspace.DisplayName,
            Source = workspace.Source,
        };
    }

    /// <summary>
    /// Updates name and source in place, leaving the project's key and timestamps unchanged.
    /// </summary>
    public static void MapToInternal(Models.Workspace workspace, Project existing)
    {
        existing.Name = workspace.DisplayName;
        existing.Source = workspace.Source;
    }
}
