namespace Dalnonix.Cms.Preview1.Content.Models
{
    /// <summary>
    /// The property groups and content types of a site, as exported and imported in one package.
    /// </summary>
    public interface IManifest
    {
        DateTimeOffset LastModified { get; }
        IReadOnlyCollection<IPropertyGroup> PropertyGroups { get; }
        IReadOnlyCollection<IContentType> ContentTypes { get; }
    }

    /// <inheritdoc cref="IManifest"/>
    public sealed class Manifest : IManifest
    {
        public DateTimeOffset LastModified { get; set; }

        public IReadOnlyCollection<IPropertyGroup> PropertyGroups { get; set; } = [];

        public IReadOnlyCollection<IContentType> ContentTypes { get; set; } = [];
    }
}
