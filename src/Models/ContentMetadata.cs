namespace Dalnonix.Cms.Preview1.Content.Models
{
    /// <summary>
    /// What a content item is, where it is and who may use it, across its locales and versions.
    /// </summary>
    public interface IContentMetadata
    {
        string Key { get; }
        string ContentType { get; }
        string? Container { get; }
        string? Owner { get; }
        DateTimeOffset Created { get; }
        string CreatedBy { get; }
        DateTimeOffset? Deleted { get; }
        string? DeletedBy { get; }
        bool HasItems { get; }
        IDictionary<string, ContentLocaleInfo> Locales { get; }
        PermissionCollection Permissions { get; }
    }

    /// <inheritdoc cref="IContentMetadata"/>
    public sealed class ContentMetadata(string key, string contentType) : IContentMetadata
    {
        public string Key { get; } = key;

        /// <summary>The key of the content type.</summary>
        public string ContentType { get; } = contentType;

        /// <summary>The key of the parent item.</summary>
        public string? Container { get; set; }

        /// <summary>The key of the item whose asset this item is; not combined with <see cref="Container"/>.</summary>
        public string? Owner { get; set; }

        public DateTimeOffset Created { get; set; }

        public string CreatedBy { get; set; } = string.Empty;

        /// <summary>When the item was moved to the wastebasket; null when it is not deleted.</summary>
        public DateTimeOffset? Deleted { get; set; }

        public string? DeletedBy { get; set; }

        /// <summary>Whether the item has child items.</summary>
        public bool HasItems { get; set; }

        /// <summary>The locales of the item by name.</summary>
        public IDictionary<string, ContentLocaleInfo> Locales { get; init; } = new Dictionary<string, ContentLocaleInfo>();

        public PermissionCollection Permissions { get; set; } = new();

        public IContentMetadata AsReadOnly() => this;
    }

    /// <summary>
    /// A locale of a content item.
    /// </summary>
    public sealed class ContentLocaleInfo(string displayName)
    {
        public string DisplayName { get; } = displayName;

        public LocaleStatus Status { get; set; }
    }

    /// <summary>
    /// Whether a locale has a published version.
    /// </summary>
    public enum LocaleStatus
    {
        Draft,
        Published,
    }
}
