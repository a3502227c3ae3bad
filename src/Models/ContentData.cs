using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Preview1.Content.Models
{
    /// <summary>
    /// The values of a component of a content type.
    /// </summary>
    public interface IContentData
    {
        string ContentType { get; }
        IReadOnlyDictionary<string, object?> Properties { get; }
    }

    /// <inheritdoc cref="IContentData"/>
    public sealed class ContentData : IContentData
    {
        public ContentData(IContentType contentType)
            : this((contentType ?? throw new ArgumentNullException(nameof(contentType))).Key)
        {
        }

        [JsonConstructor]
        internal ContentData(string contentType) => ContentType = contentType;

        /// <summary>The key of the content type.</summary>
        public string ContentType { get; }

        public ContentPropertyDictionary Properties { get; init; } = new();

        IReadOnlyDictionary<string, object?> IContentData.Properties => Properties;
    }
}
