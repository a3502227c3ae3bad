namespace Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions
{
    /// <summary>
    /// The definition of a property of a content type.
    /// </summary>
    public interface IContentTypeProperty
    {
        PropertyDataType Type { get; }
        string? Format { get; }
        string Group { get; }
        string DisplayName { get; }
        string Description { get; }
        bool Localized { get; }
        bool Required { get; }
        int SortOrder { get; }
        string? Editor { get; }
        IDictionary<string, string> EditorSettings { get; }
    }

    /// <inheritdoc cref="IContentTypeProperty"/>
    public abstract class ContentTypeProperty : IContentTypeProperty
    {
        protected ContentTypeProperty(PropertyDataType type) => Type = type;

        public PropertyDataType Type { get; }

        /// <summary>The property format (see the property format repository) that refines the data type.</summary>
        public string? Format { get; set; }

        /// <summary>The key of the property group; empty for the default group.</summary>
        public string Group { get; set; } = string.Empty;

        public string DisplayName { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        /// <summary>Whether each locale has its own value.</summary>
        public bool Localized { get; set; }

        public bool Required { get; set; }

        public int SortOrder { get; set; }

        /// <summary>The name of the editor used to edit the value.</summary>
        public string? Editor { get; set; }

        public IDictionary<string, string> EditorSettings { get; init; } = new Dictionary<string, string>();
    }
}
