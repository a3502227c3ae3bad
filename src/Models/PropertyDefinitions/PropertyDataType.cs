namespace Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions
{
    /// <summary>
    /// The kind of value a property holds. Names must stay as they are: their camelCase form is the
    /// key in <see cref="PropertyDataTypeKey"/>, and the property factory matches their lower-case
    /// form. The default value (0) is no member and means "not given".
    /// </summary>
    public enum PropertyDataType
    {
        String = 1,
        Url,
        Boolean,
        Integer,
        Float,
        DateTime,
        ContentReference,
        Content,
        Binary,
        /// <summary>A list of items of another data type.</summary>
        Array,
        /// <summary>A component of a content type.</summary>
        Component,
    }
}
