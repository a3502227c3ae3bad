using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Preview1.Content.Models
{
    /// <summary>
    /// A version of a content item in one locale.
    /// </summary>
    public interface IContentItem
    {
        string Key { get; }
        string ContentType { get; }
        string? Locale { get; }
        string? Version { get; }
        string DisplayName { get; }
        VersionStatus Status { get; }
        DateTimeOffset? Published { get; }
        DateTimeOffset? Expired { get; }
        DateTimeOffset? DelayPublishUntil { get; }
        DateTimeOffset LastModified { get; }
        string LastModifiedBy { get; }
        string? Container { get; }
        string? Owner { get; }
        string? RouteSegment { get; }
        IReadOnlyDictionary<string, object?> Properties { get; }
    }

    /// <inheritdoc cref="IContentItem"/>
    public sealed class ContentItem : IContentItem
    {
        public ContentItem(IContentType contentType, string key, string? locale)
            : this(key, (contentType ?? throw new ArgumentNullException(nameof(contentType))).Key, locale)
        {
        }

        /// <summary>Takes the key, type, container and owner of the metadata.</summary>
        public ContentItem(IContentMetadata metadata)
            : this((metadata ?? throw new ArgumentNullException(nameof(metadata))).Key, metadata.ContentType, null)
        {
            Container = metadata.Container;
            Owner = metadata.Owner;
        }

        [JsonConstructor]
        private ContentItem(string key, string contentType, string? locale)
        {
            Key = key;
            ContentType = contentType;
            Locale = locale;
        }

        /// <summary>The key of the item.</summary>
        public string Key { get; }

        /// <summary>The key of the content type.</summary>
        public string ContentType { get; }

        public string? Locale { get; }

        public string? Version { get; set; }

        public string DisplayName { get; set; } = string.Empty;

        public VersionStatus Status { get; set; }

        public DateTimeOffset? Published { get; set; }

        public DateTimeOffset? Expired { get; set; }

        /// <summary>When a <see cref="VersionStatus.Scheduled"/> version is published.</summary>
        public DateTimeOffset? DelayPublishUntil { get; set; }

        public DateTimeOffset LastModified { get; set; }

        public string LastModifiedBy { get; set; } = string.Empty;

        /// <summary>The key of the parent item.</summary>
        public string? Container { get; set; }

        /// <summary>The key of the item whose asset this item is.</summary>
        public string? Owner { get; set; }

        public string? RouteSegment { get; set; }

        public ContentPropertyDictionary Properties { get; init; } = new();

        IReadOnlyDictionary<string, object?> IContentItem.Properties => Properties;

        /// <summary>The reference to this version.</summary>
        public ContentReference GetReference() => new(Key, Locale, Version);

        public IContentItem AsReadOnly() => this;
    }
}
