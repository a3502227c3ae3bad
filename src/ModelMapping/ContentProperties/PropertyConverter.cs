/*
 * Base class for typed property converters. Each subclass supplies ToPublic and ToInternal for its
 * own internal and public types, and can override how the value is read from or written to the
 * host PropertyData. The explicit IPropertyConverter members let untyped callers use it: reading
 * goes from GetInternalValue to ToPublic, and writing goes from a cast check to ToInternal and
 * then SetInternalValue.
 */
using EPiServer.Core;
using Dalnonix.Cms.Preview1;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties;

internal abstract class PropertyConverter<TPropertyData, TInternalType, TPublicType>
    : IPropertyConverter<TPropertyData, TInternalType, TPublicType>
    where TPropertyData : PropertyData
{
    public abstract TPublicType ToPublic(TInternalType internalValue, PropertyMappingContext mappingContext);

    public abstract TInternalType ToInternal(TPublicType publicValue, PropertyMappingContext mappingContext);

    /// <summary>
    /// The default read is a direct cast of Value, and it throws InvalidCastException if the stored
    /// value has another type.
    /// </summary>
    public virtual TInternalType GetInternalValue(TPropertyData propertyData, PropertyMappingContext context) => (TInternalType)propertyData.Value;

    public virtual void SetInternalValue(TPropertyData propertyData, TInternalType internalValue) => propertyData.Value = internalValue;

    protected TPublicType CastAndValidate(PropertyMappingContext context, object value)
    {
        return CastAndValidate<TPublicType>(context, value);
    }

    protected T CastAndValidate<T>(PropertyMappingContext context, object value)
    {
        // A null value never matches, so it always throws here. The message then shows an empty
        // actual type.
        if (value is T typedValue)
        {
            return typedValue;
        }
        throw new InvalidModelException($"Property '{context.Key}' is expected to be type '{typeof(T)}' but was '{value?.GetType()}'", context.Key);
    }

    object IPropertyConverter.ToPublic(PropertyData internalValue, PropertyMappingContext mappingContext)
    {
        // Reads the typed value from the property first, then converts it to its public form.
        return ToPublic(GetInternalValue((TPropertyData)internalValue, mappingContext), mappingContext);
    }

    void IPropertyConverter.ToInternal(object publicValue, PropertyData property, PropertyMappingContext mappingContext)
    {
        // The public value is type-checked before conversion so a wrong type gives a model error
        // tied to the key; null passes as unset, since every public type here takes null.
        SetInternalValue((TPropertyData)property, ToInternal(publicValue is null ? default! : CastAndValidate(mappingContext, publicValue), mappingContext));
    }

    object IPropertyConverter.ToPublic(object internalValue, PropertyMappingContext mappingContext)
    {
        // These untyped overloads cast directly with no model validation, so a type mismatch
        // raises InvalidCastException rather than InvalidModelException.
        return ToPublic((TInternalType)internalValue, mappingContext);
    }

    object IPropertyConverter.ToInternal(object publicValue, PropertyMappingContext mappingContext)
    {
        return ToInternal((TPublicType)publicValue, mappingContext);
    }
}
