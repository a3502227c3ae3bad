namespace Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions
{
    /// <summary>
    /// A format that refines the data type of a property, such as "html" for strings.
    /// </summary>
    public interface IPropertyFormat
    {
        string Key { get; }

        /// <summary>The data type the format may be used on.</summary>
        PropertyDataType DataType { get; }

        string DisplayName { get; }

        /// <summary>Whether the format is deleted; it is still valid on existing properties.</summary>
        bool IsDeleted { get; }
    }

    /// <inheritdoc cref="IPropertyFormat"/>
    public sealed class PropertyFormat(string key, PropertyDataType dataType) : IPropertyFormat
    {
        public string Key { get; } = key;

        public PropertyDataType DataType { get; } = dataType;

        public string DisplayName { get; set; } = string.Empty;

        public bool IsDeleted { get; set; }

        public IPropertyFormat AsReadOnly() => this;
    }
}
