namespace Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions
{
    /// <summary>A string property.</summary>
    public interface IStringProperty : IContentTypeProperty
    {
        int? MinimumLength { get; }
        int? MaximumLength { get; }

        /// <summary>A regular expression (ECMAScript) the value must match.</summary>
        string? Pattern { get; }
    }

    /// <inheritdoc cref="IStringProperty"/>
    public sealed class StringProperty() : ContentTypeProperty(PropertyDataType.String), IStringProperty
    {
        public int? MinimumLength { get; set; }
        public int? MaximumLength { get; set; }
        public string? Pattern { get; set; }

        /// <summary>The values to choose from, when limited.</summary>
        public EnumerationSettings<string>? Enumeration { get; set; }
    }

    /// <summary>The items of a string list.</summary>
    public interface IStringListItem : IListPropertyItem
    {
        int? MinimumLength { get; }
        int? MaximumLength { get; }
        string? Pattern { get; }
    }

    /// <inheritdoc cref="IStringListItem"/>
    public sealed class StringListItem() : ListPropertyItem(PropertyDataType.String), IStringListItem
    {
        public int? MinimumLength { get; set; }
        public int? MaximumLength { get; set; }
        public string? Pattern { get; set; }
        public EnumerationSettings<string>? Enumeration { get; set; }
    }

    /// <summary>A list of strings.</summary>
    public sealed class StringListProperty() : ListProperty<StringListItem, IStringListItem>(new());
}
