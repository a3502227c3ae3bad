namespace Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions
{
    /// <summary>A property holding a content component: a reference or an inline component.</summary>
    public interface IContentProperty : IContentTypeProperty
    {
        /// <inheritdoc cref="IPropertyListItemValidationSettings.AllowedTypes"/>
        IList<string> AllowedTypes { get; }

        /// <inheritdoc cref="IPropertyListItemValidationSettings.RestrictedTypes"/>
        IList<string> RestrictedTypes { get; }
    }

    /// <inheritdoc cref="IContentProperty"/>
    public sealed class ContentProperty() : ContentTypeProperty(PropertyDataType.Content), IContentProperty
    {
        public IList<string> AllowedTypes { get; set; } = [];
        public IList<string> RestrictedTypes { get; set; } = [];
    }

    /// <summary>The items of a content list.</summary>
    public interface IContentListItem : IListPropertyItem, IPropertyListItemValidationSettings;

    /// <inheritdoc cref="IContentListItem"/>
    public sealed class ContentListItem() : ListPropertyItem(PropertyDataType.Content), IContentListItem
    {
        public IList<string> AllowedTypes { get; set; } = [];
        public IList<string> RestrictedTypes { get; set; } = [];
    }

    /// <summary>A list of content components (a content area).</summary>
    public interface IContentListProperty : IListProperty<IContentListItem>;

    /// <inheritdoc cref="IContentListProperty"/>
    public sealed class ContentListProperty() : ListProperty<ContentListItem, IContentListItem>(new()), IContentListProperty;
}
