using System.ComponentModel.DataAnnotations;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Preview1.Content.Models
{
    /// <summary>
    /// The definition of a kind of content: its base type, features and property definitions.
    /// </summary>
    public interface IContentType
    {
        string Key { get; }
        ContentBaseType BaseType { get; }
        string DisplayName { get; }
        string Description { get; }
        string Source { get; }
        int SortOrder { get; }
        ICollection<ContentTypeFeature> Features { get; }
        ICollection<ContentTypeUsage> Usage { get; }
        IList<string> MayContainTypes { get; }
        IList<string> MediaFileExtensions { get; }
        DateTimeOffset Created { get; }
        DateTimeOffset LastModified { get; }
        string LastModifiedBy { get; }
        PermissionCollection Permissions { get; }
        IReadOnlyDictionary<string, IContentTypeProperty> Properties { get; }

        /// <summary>The writable form of this content type.</summary>
        ContentType AsWritable();
    }

    /// <inheritdoc cref="IContentType"/>
    public sealed class ContentType(string key, ContentBaseType baseType) : IContentType
    {
        [Required, StringLength(255)]
        public string Key { get; } = key;

        public ContentBaseType BaseType { get; } = baseType;

        public string DisplayName { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        /// <summary>Where the type comes from: empty when made through the API, "system" or "serverModel".</summary>
        public string Source { get; set; } = string.Empty;

        public int SortOrder { get; set; }

        public ICollection<ContentTypeFeature> Features { get; set; } = [];

        public ICollection<ContentTypeUsage> Usage { get; set; } = [];

        /// <summary>The keys of the types whose items may be placed under items of this type; "*" for all.</summary>
        public IList<string> MayContainTypes { get; set; } = [];

        public IList<string> MediaFileExtensions { get; set; } = [];

        public DateTimeOffset Created { get; set; }

        public DateTimeOffset LastModified { get; set; }

        public string LastModifiedBy { get; set; } = string.Empty;

        public PermissionCollection Permissions { get; set; } = new();

        /// <summary>The property definitions by property key.</summary>
        public Dictionary<string, ContentTypeProperty> Properties { get; init; } = new(StringComparer.OrdinalIgnoreCase);

        IReadOnlyDictionary<string, IContentTypeProperty> IContentType.Properties
            => Properties.ToDictionary(x => x.Key, x => (IContentTypeProperty)x.Value, Properties.Comparer);

        /// <summary>Throws an <see cref="InvalidModelException"/> when the model breaks a rule of its annotations.</summary>
        public void Validate() => ModelValidator.Validate(this);

        public IContentType AsReadOnly() => this;

        public ContentType AsWritable() => this;
    }
}
