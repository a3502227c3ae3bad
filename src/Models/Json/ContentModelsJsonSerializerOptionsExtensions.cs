/*
 * Prepares a JsonSerializerOptions for the content models by setting a camelCase naming policy,
 * adding a type-info modifier and registering converters. When a ContentItem or ContentData has
 * been read, a callback finds its content type through the resolver. It then reads each
 * JsonElement property value again as the CLR type that the matching definition names.
 * String-backed value types travel as plain strings, and interfaces are read as their writable
 * classes. Property definitions, permission collections and pages each have a converter that
 * reshapes their JSON. Call this before the options are first used, since System.Text.Json locks
 * options after first use.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Dalnonix.Cms.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Preview1.Content.Models.Json
{
    /// <summary>
    /// Sets up <see cref="JsonSerializerOptions"/> for the content models.
    /// </summary>
    public static class ContentModelsJsonSerializerOptionsExtensions
    {
        /// <summary>
        /// Configures camelCase names and enum values; the string-backed model values as strings;
        /// interfaces read as their writable classes and written as their runtime type; property
        /// definitions read as the class their type and items name; and the property values of
        /// content items and components read with the CLR type of their property definition in
        /// the content type that <paramref name="resolver"/> finds. Values without a known
        /// definition stay <see cref="JsonElement"/>.
        /// </summary>
        public static void ConfigureForContentModels(this JsonSerializerOptions options, IContentTypeResolver resolver)
        {
            // Both arguments are checked before any change is made to the options.
            ArgumentNullException.ThrowIfNull(options);
            ArgumentNullException.ThrowIfNull(resolver);

            options.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
            // Keeps any resolver the caller already set and adds the modifier to it; the default
            // reflection resolver is used only when none is set.
            options.TypeInfoResolver = (options.TypeInfoResolver ?? new DefaultJsonTypeInfoResolver()).WithAddedModifier(info =>
            {
                // The callback runs after the object and its Properties dictionary are filled,
                // while the values are still JsonElement.
                if (info.Type == typeof(ContentItem) || info.Type == typeof(ContentData))
                {
                    // The same options are passed on, so the values read again also go through
                    // these converters.
                    info.OnDeserialized = model => TypeValues(model, resolver, options);
                }
            });

            // System.Text.Json uses the first converter in this list that can convert a type, so
            // converters the caller added earlier take precedence over these.
            var converters = options.Converters;
            // Enums are written as camelCase strings; for example, LocaleStatus.Published becomes
            // "published".
            converters.Add(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase));
            // Each string-backed type is built through its explicit cast from the JSON string.
            converters.Add(new TextConverter<ContentBaseType>(x => (ContentBaseType)x));
            converters.Add(new TextConverter<ContentTypeFeature>(x => (ContentTypeFeature)x));
            converters.Add(new TextConverter<ContentTypeUsage>(x => (ContentTypeUsage)x));
            converters.Add(new TextConverter<PermissionIdentityType>(x => (PermissionIdentityType)x));
            converters.Add(new TextConverter<ResourcePermission>(x => (ResourcePermission)x));
            // Needed because PermissionCollection's InheritedFrom is get-only and is set only by
            // its constructor.
            converters.Add(new PermissionCollectionConverter());
            converters.Add(new ContentTypePropertyConverter());
            converters.Add(new PagedEnumerableConverterFactory());
            // Each interface is read as the writable class after it and written as the runtime
            // type of its value.
            converters.Add(new InterfaceConverter<IContentItem, ContentItem>());
            converters.Add(new InterfaceConverter<IContentMetadata, ContentMetadata>());
            converters.Add(new InterfaceConverter<IContentData, ContentData>());
            converters.Add(new InterfaceConverter<IContentComponent, ContentComponent>());
            converters.Add(new InterfaceConverter<IContentType, ContentType>());
            converters.Add(new InterfaceConverter<IPropertyGroup, PropertyGroup>());
            converters.Add(new InterfaceConverter<IPropertyFormat, PropertyFormat>());
            converters.Add(new InterfaceConverter<IWorkspace, Workspace>());
            converters.Add(new InterfaceConverter<IWorkspaceItem, WorkspaceItem>());
            converters.Add(new InterfaceConverter<IManifest, Manifest>());
        }

        /// <summary>
        /// Replaces the <see cref="JsonElement"/> values of a content item or component whose
        /// property the content type defines. The resolver is awaited synchronously, as the
        /// callback is.
        /// </summary>
        private static void TypeValues(object model, IContentTypeResolver resolver, JsonSerializerOptions options)
        {
            // Anything that is not a ContentItem is cast to ContentData, which holds because the
            // modifier registers the callback only for these two types.
            var (key, values) = model is ContentItem item ? (item.ContentType, item.Properties) : (((ContentData)model).ContentType, ((ContentData)model).Properties);
            // Blocks on the async resolver. An empty key skips the lookup, and an unknown type
            // leaves every value as JsonElement.
            var contentType = string.IsNullOrEmpty(key) ? null : resolver.ResolveAsync(key, new ContentTypeResolveOptions()).GetAwaiter().GetResult();
            if (contentType is null)
            {
                return;
            }

            var properties = contentType.Properties;
            // Iterates a copy, since the loop writes back into the same dictionary.
            foreach (var (name, value) in values.ToList())
            {
                // ContentType's explicit Properties copy keeps the case-insensitive comparer, so
                // "Title" finds a definition keyed "title". Values that are already typed, or that
                // have no definition, are left as they are.
                if (value is JsonElement element && properties.TryGetValue(name, out var property))
                {
                    values[name] = element.Deserialize(ReadOnlyType(property), options);
                }
            }
        }

        /// <summary>
        /// A content type the resolver finds is read-only, so its values read as the read-only
        /// forms (interfaces, read-only lists) that content items are written with.
        /// </summary>
        private static Type ReadOnlyType(IContentTypeProperty property) => property is IListProperty list
            ? typeof(IReadOnlyList<>).MakeGenericType(ModelTypeResolver.Resolve(list.Items.Type, isReadOnly: true))
            : ModelTypeResolver.Resolve(property.Type, isReadOnly: true);

        /// <summary>
        /// Handles the string-backed value types. A JSON null throws a JsonException that names the
        /// type, and a default value is written as "".
        /// </summary>
        private sealed class TextConverter<T>(Func<string, T> create) : JsonConverter<T>
        {
            public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
                => create(reader.GetString() ?? throw new JsonException($"A {typeof(T).Name} cannot be null."));

            public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
                => writer.WriteStringValue(value!.ToString());
        }

        private sealed class InterfaceConverter<TInterface, TClass> : JsonConverter<TInterface> where TClass : TInterface
        {
            /// <summary>
            /// This converter matches only TInterface, so reading TClass uses TClass's own handling
            /// instead of calling this converter again.
            /// </summary>
            public override TInterface? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
                => JsonSerializer.Deserialize<TClass>(ref reader, options);

            /// <summary>
            /// Passing the runtime type writes every member of the actual class rather than only
            /// those of the interface.
            /// </summary>
            public override void Write(Utf8JsonWriter writer, TInterface value, JsonSerializerOptions options)
                => JsonSerializer.Serialize(writer, value, value!.GetType(), options);
        }

        /// <summary>
        /// Reads a property definition as the class that its type, item type and content types name.
        /// </summary>
        private sealed class ContentTypePropertyConverter : JsonConverter<ContentTypeProperty>
        {
            public override ContentTypeProperty? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                // Buffers the whole object, so "type" and "items" can be inspected in any member
                // order before the object is read a second time as the chosen class.
                var element = JsonElement.ParseValue(ref reader);
                // A missing "items", or a value that is not an object, gives a default element of
                // kind Undefined. DataType and Text turn that into default and null.
                var items = Member(element, "items");
                var typeInfo = new PropertyTypeInfo(
                    DataType(element, options),
                    Text(element, "format"),
                    DataType(items, options),
                    Text(items, "format"),
                    Text(element, "contentType"),
                    Text(items, "contentType"));

                // A JsonConverter<T> matches only T itself, so a subclass that the factory returns
                // is read by the default object handling.
                return (ContentTypeProperty?)element.Deserialize(ContentTypePropertyFactory.GetPropertyType(typeInfo), options);
            }

            /// <summary>
            /// Writes the runtime type, so subclass members such as ComponentProperty.ContentType
            /// appear in the JSON.
            /// </summary>
            public override void Write(Utf8JsonWriter writer, ContentTypeProperty value, JsonSerializerOptions options)
                => JsonSerializer.Serialize(writer, value, value.GetType(), options);

            private static JsonElement Member(JsonElement element, string name)
                => element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var member) ? member : default;

            /// <summary>
            /// Reads "type" through the options, so the registered converters apply; a missing
            /// "type" gives default(PropertyDataType).
            /// </summary>
            private static PropertyDataType DataType(JsonElement element, JsonSerializerOptions options)
                => Member(element, "type") is { ValueKind: not JsonValueKind.Undefined } type ? type.Deserialize<PropertyDataType>(options) : default;

            /// <summary>
            /// Gives null when the member is missing or is not a JSON string.
            /// </summary>
            private static string? Text(JsonElement element, string name)
                => Member(element, name) is { ValueKind: JsonValueKind.String } text ? text.GetString() : null;
        }

        /// <summary>
        /// Writes the collection as its inheritance source and a list of identities with their permissions.
        /// </summary>
        private sealed class PermissionCollectionConverter : JsonConverter<PermissionCollection>
        {
            private sealed record Entry(PermissionIdentity Identity, ResourcePermission[] Permissions);

            private sealed record Shape(string? InheritedFrom, Entry[] Entries);

            /// <summary>
            /// A missing "entries" reads as empty, and an identity listed twice makes
            /// Dictionary.Add throw.
            /// </summary>
            public override PermissionCollection? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                var shape = JsonSerializer.Deserialize<Shape>(ref reader, options)!;
                var permissions = new PermissionCollection(shape.InheritedFrom);
                foreach (var entry in shape.Entries ?? [])
                {
                    permissions.Add(entry.Identity, entry.Permissions);
                }

                return permissions;
            }

            /// <summary>
            /// For example,
            /// {"inheritedFrom":null,"entries":[{"identity":{"name":"editors","type":"Role"},"permissions":["Read"]}]},
            /// with one entry for each dictionary pair.
            /// </summary>
            public override void Write(Utf8JsonWriter writer, PermissionCollection value, JsonSerializerOptions options)
                => JsonSerializer.Serialize(writer, new Shape(value.InheritedFrom, [.. value.Select(x => new Entry(x.Key, x.Value))]), options);
        }

        /// <summary>
        /// Writes a page as its items and paging values.
        /// </summary>
        private sealed class PagedEnumerableConverterFactory : JsonConverterFactory
        {
            /// <summary>
            /// Matches only the IPagedEnumerable&lt;&gt; interface itself, not classes that
            /// implement it.
            /// </summary>
            public override bool CanConvert(Type typeToConvert)
                => typeToConvert.IsGenericType && typeToConvert.GetGenericTypeDefinition() == typeof(IPagedEnumerable<>);

            /// <summary>
            /// For IPagedEnumerable&lt;IContentItem&gt;, this builds a
            /// PagedEnumerableConverter&lt;IContentItem&gt;.
            /// </summary>
            public override JsonConverter? CreateConverter(Type typeToConvert, JsonSerializerOptions options)
                => (JsonConverter?)Activator.CreateInstance(typeof(PagedEnumerableConverter<>).MakeGenericType(typeToConvert.GetGenericArguments()));
        }

        private sealed class PagedEnumerableConverter<T> : JsonConverter<IPagedEnumerable<T>>
        {
            private sealed record Page(List<T> Items, int PageIndex, int PageSize, int TotalItemCount);

            public override IPagedEnumerable<T>? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                var page = JsonSerializer.Deserialize<Page>(ref reader, options)!;
                // Missing "items" become an empty list before the page is rebuilt through Create
                // with the paging values that were read.
                return (page.Items ?? []).Create(page.PageIndex, page.PageSize, page.TotalItemCount);
            }

            /// <summary>
            /// Items are written as T, so interface items go through their InterfaceConverter.
            /// </summary>
            public override void Write(Utf8JsonWriter writer, IPagedEnumerable<T> value, JsonSerializerOptions options)
                => JsonSerializer.Serialize(writer, new Page([.. value.Items], value.PageIndex, value.PageSize, value.TotalItemCount), options);
        }
    }
}
