namespace Dalnonix.Cms.Preview1.Content.Models
{
    /// <summary>
    /// An item of a content property: either a reference to existing content or an inline
    /// component of a content type with its own values.
    /// </summary>
    public interface IContentComponent
    {
        string? Name { get; }
        string? ContentType { get; }
        IContentData? Content { get; }
        ContentReference? Reference { get; }
        string DisplayOption { get; }
        string SegmentationGroup { get; }
        IList<string> Segments { get; }
    }

    /// <inheritdoc cref="IContentComponent"/>
    public sealed class ContentComponent : IContentComponent
    {
        private string? _contentType;

        /// <summary>The name of an inline component.</summary>
        public string? Name { get; set; }

        /// <summary>The content type of an inline component; by default that of <see cref="Content"/>.</summary>
        public string? ContentType
        {
            get => _contentType ?? Content?.ContentType;
            set => _contentType = value;
        }

        /// <summary>The values of an inline component.</summary>
        public IContentData? Content { get; set; }

        /// <summary>The content a referencing component points at.</summary>
        public ContentReference? Reference { get; set; }

        public string DisplayOption { get; set; } = string.Empty;

        public string SegmentationGroup { get; set; } = string.Empty;

        /// <summary>The names of the audiences the component is shown to; empty for everyone.</summary>
        public IList<string> Segments { get; set; } = [];
    }
}
