namespace Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions
{
    /// <summary>A date and time property.</summary>
    public interface IDateTimeProperty : IContentTypeProperty
    {
        DateTimeOffset? Minimum { get; }
        DateTimeOffset? Maximum { get; }
    }

    /// <inheritdoc cref="IDateTimeProperty"/>
    public sealed class DateTimeProperty() : ContentTypeProperty(PropertyDataType.DateTime), IDateTimeProperty
    {
        public DateTimeOffset? Minimum { get; set; }
        public DateTimeOffset? Maximum { get; set; }
    }

    /// <summary>The items of a date and time list.</summary>
    public interface IDateTimeListItem : IListPropertyItem
    {
        DateTimeOffset? Minimum { get; }
        DateTimeOffset? Maximum { get; }
    }

    /// <inheritdoc cref="IDateTimeListItem"/>
    public sealed class DateTimeListItem() : ListPropertyItem(PropertyDataType.DateTime), IDateTimeListItem
    {
        public DateTimeOffset? Minimum { get; set; }
        public DateTimeOffset? Maximum { get; set; }
    }

    /// <summary>A list of dates and times.</summary>
    public sealed class DateTimeListProperty() : ListProperty<DateTimeListItem, IDateTimeListItem>(new());
}
