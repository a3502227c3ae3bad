namespace Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions
{
    /// <summary>
    /// The definition of a property holding a list of items.
    /// </summary>
    public interface IListProperty : IContentTypeProperty
    {
        int? MinimumItems { get; }
        int? MaximumItems { get; }

        /// <summary>The definition of the items.</summary>
        IListPropertyItem Items { get; }
    }

    /// <inheritdoc cref="IListProperty"/>
    public interface IListProperty<TItem> : IListProperty where TItem : IListPropertyItem
    {
        /// <inheritdoc cref="IListProperty.Items"/>
        new TItem Items { get; }
    }

    /// <summary>
    /// The definition of the items of a list property.
    /// </summary>
    public interface IListPropertyItem
    {
        PropertyDataType Type { get; }
        string? Format { get; }
    }

    /// <summary>
    /// The type restrictions of the items of a content or content reference list.
    /// </summary>
    public interface IPropertyListItemValidationSettings
    {
        /// <summary>The keys of the content types (or base types) that items may be of; empty for any.</summary>
        IList<string> AllowedTypes { get; }

        /// <summary>The keys of the content types (or base types) that items may not be of.</summary>
        IList<string> RestrictedTypes { get; }
    }

    /// <inheritdoc cref="IListProperty"/>
    public abstract class ListProperty : ContentTypeProperty, IListProperty
    {
        private protected ListProperty() : base(PropertyDataType.Array)
        {
        }

        public int? MinimumItems { get; set; }

        public int? MaximumItems { get; set; }

        /// <inheritdoc cref="IListProperty.Items"/>
        public ListPropertyItem Items => ItemDefinition;

        private protected abstract ListPropertyItem ItemDefinition { get; }

        IListPropertyItem IListProperty.Items => Items;
    }

    /// <inheritdoc cref="IListProperty"/>
    public abstract class ListProperty<TWritable, TReadOnly> : ListProperty, IListProperty<TReadOnly>
        where TWritable : ListPropertyItem, TReadOnly
        where TReadOnly : IListPropertyItem
    {
        private protected ListProperty(TWritable items) => Items = items;

        /// <inheritdoc cref="IListProperty.Items"/>
        public new TWritable Items { get; init; }

        private protected override ListPropertyItem ItemDefinition => Items;

        TReadOnly IListProperty<TReadOnly>.Items => Items;
    }

    /// <inheritdoc cref="IListPropertyItem"/>
    public class ListPropertyItem(PropertyDataType type) : IListPropertyItem
    {
        public PropertyDataType Type { get; } = type;

        public string? Format { get; set; }
    }
}
