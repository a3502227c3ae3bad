namespace Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions
{
    /// <summary>An integer property.</summary>
    public interface IIntegerProperty : IContentTypeProperty
    {
        int? Minimum { get; }
        int? Maximum { get; }
    }

    /// <inheritdoc cref="IIntegerProperty"/>
    public sealed class IntegerProperty() : ContentTypeProperty(PropertyDataType.Integer), IIntegerProperty
    {
        public int? Minimum { get; set; }
        public int? Maximum { get; set; }

        /// <summary>The values to choose from, when limited.</summary>
        public EnumerationSettings<int>? Enumeration { get; set; }
    }

    /// <summary>The items of an integer list.</summary>
    public interface IIntegerListItem : IListPropertyItem
    {
        int? Minimum { get; }
        int? Maximum { get; }
    }

    /// <inheritdoc cref="IIntegerListItem"/>
    public sealed class IntegerListItem() : ListPropertyItem(PropertyDataType.Integer), IIntegerListItem
    {
        public int? Minimum { get; set; }
        public int? Maximum { get; set; }
        public EnumerationSettings<int>? Enumeration { get; set; }
    }

    /// <summary>A list of integers.</summary>
    public sealed class IntegerListProperty() : ListProperty<IntegerListItem, IIntegerListItem>(new());
}
