/*
 * Selects the converter for a PropertyData subtype or a value type from the injected converters.
 * The constructor indexes each converter by the first generic argument of its
 * IPropertyConverter<,,> interface. Lookups are cached per requested type in concurrent
 * dictionaries. Resolve prefers an exact property-type match, otherwise the registered base type
 * nearest by TypeRelater distance. ResolveValueConverter matches on the interface's second generic
 * argument the same nearest-first way.
 */
namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using EPiServer.Core;
    using EPiServer.Framework.TypeScanner;
    using Microsoft.Extensions.Logging;

    internal class PropertyConverterResolver
    {
        /// <summary>
        /// Filled only in the constructor and read-only afterwards, which lets the cached lookups
        /// read it from several threads.
        /// </summary>
        private readonly IDictionary<Type, IPropertyConverter> _propertyDataConverters = new Dictionary<Type, IPropertyConverter>();
        private readonly TypeRelater _typeRelater;
        private readonly ConcurrentDictionary<Type, IPropertyConverter> _resolvedPropertyValueConverters = new ConcurrentDictionary<Type, IPropertyConverter>();

        public PropertyConverterResolver(TypeRelater typeRelater, IEnumerable<IPropertyConverter> propertyConverters, ILogger<PropertyConverterResolver> logger)
        {
            _typeRelater = typeRelater;

            foreach (var propertyConverter in propertyConverters)
            {
                // The interface is found by comparing simple names with the open generic's Name,
                // so namespace is not checked. First throws if a converter implements no such
                // interface.
                var converterInterface = propertyConverter.GetType().GetInterfaces().First(t => t.Name.Equals(typeof(IPropertyConverter<,,>).Name, StringComparison.Ordinal));
                var genericArguments = converterInterface.GetGenericArguments();
                var propertyType = genericArguments.First();

                // When two converters claim the same property type, the one enumerated first is
                // kept and the later one is only logged.
                if (_propertyDataConverters.TryGetValue(propertyType, out var converter))
                {
                    logger.DuplicateTypeConverters(propertyType, converter.GetType(), propertyConverter.GetType());
                }
                else
                {
                    _propertyDataConverters[propertyType] = propertyConverter;
                }
            }
        }

        private readonly ConcurrentDictionary<Type, IPropertyConverter> _resolvedPropertyDataConverter = new ConcurrentDictionary<Type, IPropertyConverter>();

        public IPropertyConverter ResolveValueConverter(Type valueType)
            => _resolvedPropertyValueConverters.GetOrAdd(valueType, t =>
            {
                var matches = new List<(Type baseType, IPropertyConverter converter)>();
                foreach (var converter in _propertyDataConverters.Values)
                {
                    var converterInterface = converter.GetType().GetInterfaces().First(i => i.Name.Equals(typeof(IPropertyConverter<,,>).Name, StringComparison.Ordinal));
                    var genericArguments = converterInterface.GetGenericArguments();

                    var valueGenericType = genericArguments[1];

                    // Matches converters whose value type is the requested type itself or one of
                    // its base types or interfaces.
                    if (valueGenericType.IsAssignableFrom(t))
                    {
                        matches.Add((valueGenericType, converter));
                    }
                }

                // The closest match by TypeRelater distance wins. If nothing matches, First
                // throws, GetOrAdd stores nothing, and the next call searches again.
                return matches
                    .OrderBy(e => _typeRelater.GetDistance(e.baseType, t))
                    .Select(e => e.converter)
                    .First();
            });

        public IPropertyConverter Resolve(PropertyData property)
            => _resolvedPropertyDataConverter.GetOrAdd(property.GetType(), t =>
            {
                // An exact registration wins. Otherwise the registered type nearest among the
                // property's base types is used. With no candidate the result is null, and that
                // null is cached like any other result.
                if (!_propertyDataConverters.TryGetValue(t, out var converter))
                {
                    converter = _propertyDataConverters
                        .Where(e => e.Key.IsAssignableFrom(t))
                        .OrderBy(p => _typeRelater.GetDistance(p.Key, t))
                        .Select(pair => pair.Value)
                        .FirstOrDefault();
                }

                return converter;
            });
    }
}
