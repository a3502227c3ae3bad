namespace Dalnonix.Cms.Preview1.Content.Models
{
    /// <summary>
    /// A content version that belongs to a workspace.
    /// </summary>
    public interface IWorkspaceItem
    {
        ContentReference Reference { get; }
        string? Category { get; }
    }

    /// <inheritdoc cref="IWorkspaceItem"/>
    public sealed class WorkspaceItem(ContentReference reference, string? category) : IWorkspaceItem
    {
        /// <summary>The content version; it must have a version.</summary>
        public ContentReference Reference { get; } = reference;

        public string? Category { get; } = category;
    }
}
