/*
 * Serializes and deserializes the content model types to and from JSON, limiting every call to a
 * fixed set of model interfaces and classes. Shared JsonSerializerOptions are built on first use
 * and configured with a content type resolver, which defaults to one that resolves nothing. Each
 * public method first checks its generic type against the allowed set and then delegates to
 * System.Text.Json. Per-call options only change indentation and are applied to a copy of the
 * shared options.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Cms.Preview1.Content.Models.Json
{
    internal sealed class ContentSerializer : IContentSerializer
    {
        /// <summary>
        /// Only these exact types pass the check; derived types are rejected, and so are
        /// collections other than IPagedEnumerable of one of these.
        /// </summary>
        private static readonly HashSet<Type> AllowedTypes = new()
        {
            typeof(IContentMetadata), typeof(ContentMetadata),
            typeof(IContentItem), typeof(ContentItem),
            typeof(IContentType), typeof(ContentType),
            typeof(IPropertyGroup), typeof(PropertyGroup),
            typeof(PropertyDefinitions.IPropertyFormat), typeof(PropertyDefinitions.PropertyFormat),
            typeof(IWorkspace), typeof(Workspace),
            typeof(IWorkspaceItem), typeof(WorkspaceItem),
            typeof(IManifest), typeof(Manifest)
        };

        private readonly IContentTypeResolver _contentTypeResolver;
        /// <summary>
        /// Built on first access. The check-then-assign is not locked, so concurrent first calls
        /// may each build options, and one of them is kept.
        /// </summary>
        private JsonSerializerOptions? _options;

        public ContentSerializer() : this (NoopContentTypeResolver.Instance)
        {
        }

        public ContentSerializer(IContentTypeResolver contentTypeResolver)
        {
            _contentTypeResolver = contentTypeResolver;
        }

        public JsonSerializerOptions JsonSerializerOptions
        {
            get
            {
                if (_options is null)
                {
                    var options = new JsonSerializerOptions();

                    // Applies the content-model configuration, passing along the resolver given at
                    // construction.
                    options.ConfigureForContentModels(_contentTypeResolver);

                    _options = options;
                }

                return _options;
            }
        }

        public string Serialize<T>(T definition, ContentSerializerOptions? options = null)
        {
            ThrowForUnsupportedModelType<T>();

            // A null model serializes to an empty string rather than "null", and Deserialize
            // returns default for an empty string, so the two round-trip.
            if (definition == null)
            {
                return string.Empty;
            }

            return JsonSerializer.Serialize(definition, SerializerOptions(options));
        }

        public async Task SerializeAsync<T>(System.IO.Stream utf8stream, T model, ContentSerializerOptions? options = null, CancellationToken cancellationToken = default)
        {
            ThrowForUnsupportedModelType<T>();

            // A null model writes nothing to the stream.
            if (model is not null)
            {
                await JsonSerializer.SerializeAsync(utf8stream, model, SerializerOptions(options), cancellationToken);
            }
        }

        public T? Deserialize<T>(string json)
        {
            ThrowForUnsupportedModelType<T>();

            if (string.IsNullOrEmpty(json))
            {
                return default;
            }

            return JsonSerializer.Deserialize<T>(json, JsonSerializerOptions);
        }

        public ValueTask<T?> DeserializeAsync<T>(System.IO.Stream utf8stream, CancellationToken cancellationToken = default)
        {
            ThrowForUnsupportedModelType<T>();

            // Unlike Deserialize, there is no empty-input check here; an empty stream is passed
            // straight to JsonSerializer.
            return JsonSerializer.DeserializeAsync<T>(utf8stream, JsonSerializerOptions, cancellationToken);
        }

        public JsonContent CreateJsonContent<T>(T value, MediaTypeHeaderValue? mediaType = null)
        {
            ThrowForUnsupportedModelType<T>();

            return JsonContent.Create(value, typeof(T), mediaType, JsonSerializerOptions);
        }

        /// <summary>
        /// With no options it returns the shared instance; otherwise the copy constructor clones it
        /// and WriteIndented is overridden, so the shared instance is never changed.
        /// </summary>
        private JsonSerializerOptions? SerializerOptions(ContentSerializerOptions? options)
        {
            if (options == null) return JsonSerializerOptions;

            return new JsonSerializerOptions(JsonSerializerOptions)
            {
                WriteIndented = options.WriteIndented,
            };
        }

        private static void ThrowForUnsupportedModelType<T>()
        {
            // Unwraps IPagedEnumerable<T> so that a page of allowed models is accepted:
            // IPagedEnumerable<IWorkspace> is checked as IWorkspace.
            var typeToTest = typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(IPagedEnumerable<>)
                ? typeof(T).GetGenericArguments()[0]
                : typeof(T);

            if (!AllowedTypes.Contains(typeToTest))
            {
                throw new ArgumentException($"Unknown definition type {typeof(T).Name}.", nameof(T));
            }
        }

        /// <summary>
        /// Resolver used by the parameterless constructor; it returns null for every key.
        /// </summary>
        private sealed class NoopContentTypeResolver : IContentTypeResolver
        {
            public static readonly IContentTypeResolver Instance = new NoopContentTypeResolver();

            public Task<IContentType?> ResolveAsync(string key, ContentTypeResolveOptions options, CancellationToken cancellationToken = default)
            {
                return Task.FromResult<IContentType?>(null);
            }

            public Task<IContentType?> ResolveFromContentAsync(string key, ContentTypeResolveOptions options, CancellationToken cancellationToken = default)
            {
                return Task.FromResult<IContentType?>(null);
            }
        }
    }
}
