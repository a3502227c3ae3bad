using EPiServer.Core;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties
{
    /// <summary>
    /// Converter is responsible for converting an internal property value to a strongly typed value and 
    /// the reverse
    /// </summary>
    internal interface IPropertyConverter
    {
        /// <summary>
        /// The untyped members let callers convert without knowing the generic types at compile
        /// time.
        /// </summary>
        object ToPublic(PropertyData internalValue, PropertyMappingContext mappingContext);

        /// <summary>
        /// Writes into the given property instead of returning a value.
        /// </summary>
        void ToInternal(object publicValue, PropertyData property, PropertyMappingContext mappingContext);

        object ToPublic(object internalValue, PropertyMappingContext mappingContext);

        object ToInternal(object publicValue, PropertyMappingContext mappingContext);
    }


    /// <summary>
    /// Converter is responsible for converting an internal property value to a strongly typed value and 
    /// the reverse
    /// </summary>
    internal interface IPropertyConverter<TPropertyData, TInternalType, TPublicType> : IPropertyConverter
        where TPropertyData : PropertyData
    {
        TPublicType ToPublic(TInternalType internalValue, PropertyMappingContext mappingContext);
        TInternalType ToInternal(TPublicType publicValue, PropertyMappingContext mappingContext);
    }
}
