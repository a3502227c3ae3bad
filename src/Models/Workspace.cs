using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Preview1.Content.Models
{
    /// <summary>
    /// A named set of content versions that are worked on together.
    /// </summary>
    public interface IWorkspace
    {
        string Key { get; }
        string DisplayName { get; }
        string Source { get; }
        DateTimeOffset Created { get; }
        string CreatedBy { get; }
        DateTimeOffset LastModified { get; }
    }

    /// <inheritdoc cref="IWorkspace"/>
    public sealed class Workspace(string key) : IWorkspace
    {
        [Required, StringLength(255)]
        public string Key { get; } = key;

        public string DisplayName { get; set; } = string.Empty;

        public string Source { get; set; } = string.Empty;

        public DateTimeOffset Created { get; set; }

        public string CreatedBy { get; set; } = string.Empty;

        /// <summary>When the workspace was saved; an update must give the stored value.</summary>
        public DateTimeOffset LastModified { get; set; }

        public IWorkspace AsReadOnly() => this;
    }
}
