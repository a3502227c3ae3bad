using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions
{
    /// <summary>A property holding a component of a content type.</summary>
    public interface IComponentProperty : IContentTypeProperty
    {
        /// <summary>The key of the content type of the component.</summary>
        string ContentType { get; }
    }

    /// <inheritdoc cref="IComponentProperty"/>
    public sealed class ComponentProperty(string contentType) : ContentTypeProperty(PropertyDataType.Component), IComponentProperty
    {
        public string ContentType { get; } = contentType;
    }

    /// <summary>The items of a component list.</summary>
    public interface IComponentListItem : IListPropertyItem
    {
        /// <inheritdoc cref="IComponentProperty.ContentType"/>
        string ContentType { get; }
    }

    /// <inheritdoc cref="IComponentListItem"/>
    public sealed class ComponentListItem(string contentType) : ListPropertyItem(PropertyDataType.Component), IComponentListItem
    {
        public string ContentType { get; } = contentType;
    }

    /// <summary>A list of components of one content type.</summary>
    public interface IComponentListProperty : IListProperty<IComponentListItem>;

    /// <inheritdoc cref="IComponentListProperty"/>
    public sealed class ComponentListProperty : ListProperty<ComponentListItem, IComponentListItem>, IComponentListProperty
    {
        public ComponentListProperty(string itemContentType) : base(new(itemContentType))
        {
        }

        [JsonConstructor]
        private ComponentListProperty() : this(string.Empty)
        {
        }
    }
}
