// Stands in for the EPiServer host: moves property values to and from their stored record form, in memory.
using EPiServer.Core;

namespace EPiServer.DataAccess.Internal;

/// <summary>The stored form of a property value.</summary>
public class PropertyDataRecord
{
    public string? LongString { get; set; }
}

/// <summary>Context of a value conversion.</summary>
public class PropertyValueConverterContext;

/// <summary>Reads and writes a property through its stored record.</summary>
public interface IPropertyValueConverter
{
    void SetValue(PropertyData property, PropertyDataRecord record, PropertyValueConverterContext context);
    PropertyDataRecord GetValue(PropertyData property, PropertyValueConverterContext context);
}

/// <summary>Hands out the converter of a property class.</summary>
public class PropertyValueConverterFactory
{
    private static readonly IPropertyValueConverter Converter = new LongStringConverter();

    public IPropertyValueConverter Get(Type propertyType) =>
        typeof(PropertyData).IsAssignableFrom(propertyType)
            ? Converter
            : throw new ArgumentException($"'{propertyType}' is not a property class.", nameof(propertyType));

    /// <summary>Stores the value in the property's own stored form, as a long string.</summary>
    private sealed class LongStringConverter : IPropertyValueConverter
    {
        public void SetValue(PropertyData property, PropertyDataRecord record, PropertyValueConverterContext context) =>
            property.LoadData(record.LongString);

        public PropertyDataRecord GetValue(PropertyData property, PropertyValueConverterContext context) =>
            new() { LongString = property.SaveData(property.Parent)?.ToString() };
    }
}
