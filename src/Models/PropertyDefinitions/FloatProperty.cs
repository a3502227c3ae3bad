namespace Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions
{
    /// <summary>A floating point number property.</summary>
    public interface IFloatProperty : IContentTypeProperty
    {
        double? Minimum { get; }
        double? Maximum { get; }
    }

    /// <inheritdoc cref="IFloatProperty"/>
    public sealed class FloatProperty() : ContentTypeProperty(PropertyDataType.Float), IFloatProperty
    {
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }

        /// <summary>The values to choose from, when limited.</summary>
        public EnumerationSettings<double>? Enumeration { get; set; }
    }

    /// <summary>The items of a floating point number list.</summary>
    public interface IFloatListItem : IListPropertyItem
    {
        double? Minimum { get; }
        double? Maximum { get; }
    }

    /// <inheritdoc cref="IFloatListItem"/>
    public sealed class FloatListItem() : ListPropertyItem(PropertyDataType.Float), IFloatListItem
    {
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
        public EnumerationSettings<double>? Enumeration { get; set; }
    }

    /// <summary>A list of floating point numbers.</summary>
    public sealed class FloatListProperty() : ListProperty<FloatListItem, IFloatListItem>(new());
}
