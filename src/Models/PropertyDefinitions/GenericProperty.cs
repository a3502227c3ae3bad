using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions
{
    /// <summary>A property of a data type that has no dedicated class.</summary>
    public sealed class GenericProperty(PropertyDataType type, string? contentType) : ContentTypeProperty(type)
    {
        public string? ContentType { get; } = contentType;
    }

    /// <summary>The items of a list of a data type that has no dedicated class.</summary>
    public sealed class GenericListItem(PropertyDataType type, string? contentType) : ListPropertyItem(type)
    {
        public string? ContentType { get; } = contentType;
    }

    /// <summary>A list of a data type that has no dedicated class.</summary>
    public sealed class GenericListProperty : ListProperty<GenericListItem, IListPropertyItem>
    {
        public GenericListProperty(PropertyDataType itemType, string? itemContentType) : base(new(itemType, itemContentType))
        {
        }

        [JsonConstructor]
        private GenericListProperty() : this(default, null)
        {
        }
    }
}
