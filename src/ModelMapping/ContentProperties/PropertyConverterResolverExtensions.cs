/*
 * Declares a source-generated warning for PropertyConverterResolver. The LoggerMessage attribute
 * has the generator supply the partial method's body, which names the duplicated property type,
 * the kept converter and the ignored one.
 */
namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties
{
    using System;
    using Microsoft.Extensions.Logging;

    internal static partial class PropertyConverterResolverExtensions
    {
        [LoggerMessage(Level = LogLevel.Warning, Message = "There is multiple property converters registered for type '{PropertyType}'. '{RegisteredType}' is used and '{DuplicateType}' is ignored.")]
        public static partial void DuplicateTypeConverters(this ILogger<PropertyConverterResolver> logger, Type propertyType, Type registeredType, Type duplicateType);
    }
}
