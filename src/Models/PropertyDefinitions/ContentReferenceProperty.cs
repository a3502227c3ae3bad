/*
 * Defines the settings of properties that point at other content items. A single reference
 * property has its data type fixed to ContentReference. A list property has data type Array and
 * starts with a new item definition whose data type is ContentReference. Both the property and the
 * list item carry their own allowed and restricted type-key lists: the classes let these be
 * replaced, and the interfaces only read them.
 */
namespace Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions
{
    /// <summary>A property referencing a content item.</summary>
    public interface IContentReferenceProperty : IContentTypeProperty
    {
        /// <inheritdoc cref="IPropertyListItemValidationSettings.AllowedTypes"/>
        IList<string> AllowedTypes { get; }

        /// <inheritdoc cref="IPropertyListItemValidationSettings.RestrictedTypes"/>
        IList<string> RestrictedTypes { get; }
    }

    /// <inheritdoc cref="IContentReferenceProperty"/>
    public sealed class ContentReferenceProperty() : ContentTypeProperty(PropertyDataType.ContentReference), IContentReferenceProperty
    {
        /// <summary>
        /// Each instance starts with its own new empty list, so by default no content type is named
        /// as allowed.
        /// </summary>
        public IList<string> AllowedTypes { get; set; } = [];
        public IList<string> RestrictedTypes { get; set; } = [];
    }

    /// <summary>The items of a content reference list.</summary>
    public interface IContentReferenceListItem : IListPropertyItem, IPropertyListItemValidationSettings;

    /// <inheritdoc cref="IContentReferenceListItem"/>
    public sealed class ContentReferenceListItem() : ListPropertyItem(PropertyDataType.ContentReference), IContentReferenceListItem
    {
        /// <summary>
        /// The list property holds one item definition, so these lists are set once for all values
        /// of the list rather than per value.
        /// </summary>
        public IList<string> AllowedTypes { get; set; } = [];
        public IList<string> RestrictedTypes { get; set; } = [];
    }

    /// <summary>A list of content references.</summary>
    public interface IContentReferenceListProperty : IListProperty<IContentReferenceListItem>;

    /// <inheritdoc cref="IContentReferenceListProperty"/>
    public sealed class ContentReferenceListProperty() : ListProperty<ContentReferenceListItem, IContentReferenceListItem>(new()), IContentReferenceListProperty;
}
