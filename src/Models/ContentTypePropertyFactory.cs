/*
 * Maps a property's declared data type to a concrete ContentTypeProperty class, returned either as
 * a Type or as a new instance. Both methods compare the lower-cased enum name, and "array" goes
 * one level further into ItemType to choose a list property. Types that match no entry fall back
 * to GenericProperty or GenericListProperty instead of throwing. The two tables must stay in step:
 * a data type added to one but not the other makes the two methods disagree.
 */
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;
using System;

namespace Dalnonix.Cms.Preview1.Content.Models
{
    internal static class ContentTypePropertyFactory
    {
        /// <summary>
        /// Returns only the class, for callers that need the type without an instance.
        /// </summary>
        public static Type GetPropertyType(PropertyTypeInfo typeInfo)
        {
            // Example: Type Array with ItemType String gives StringListProperty, and Type Array
            // with an unlisted item type gives GenericListProperty.
            return typeInfo.Type.ToString().ToLowerInvariant() switch
            {
                "binary" => typeof(BinaryProperty),
                "boolean" => typeof(BooleanProperty),
                "contentreference" => typeof(ContentReferenceProperty),
                "content" => typeof(ContentProperty),
                "datetime" => typeof(DateTimeProperty),
                "float" => typeof(FloatProperty),
                "integer" => typeof(IntegerProperty),
                "string" => typeof(StringProperty),
                "url" => typeof(UrlProperty),
                "component" => typeof(ComponentProperty),
                "array" => typeInfo.ItemType.ToString().ToLowerInvariant() switch
                {
                    "binary" => typeof(BinaryListProperty),
                    "boolean" => typeof(BooleanListProperty),
                    "contentreference" => typeof(ContentReferenceListProperty),
                    "content" => typeof(ContentListProperty),
                    "datetime" => typeof(DateTimeListProperty),
                    "float" => typeof(FloatListProperty),
                    "integer" => typeof(IntegerListProperty),
                    "string" => typeof(StringListProperty),
                    "url" => typeof(UrlListProperty),
                    "component" => typeof(ComponentListProperty),
                    _ => typeof(GenericListProperty),
                },
                _ => typeof(GenericProperty),
            };
        }

        /// <summary>
        /// Component properties receive the referenced content type key, or an empty string when
        /// none is set. The generic fallbacks keep the original data type and content type so that
        /// information is not lost.
        /// </summary>
        public static ContentTypeProperty CreateContentTypeProperty(PropertyTypeInfo typeInfo)
        {
            return typeInfo.Type.ToString().ToLowerInvariant() switch
            {
                "string" => new StringProperty(),
                "boolean" => new BooleanProperty(),
                "integer" => new IntegerProperty(),
                "datetime" => new DateTimeProperty(),
                "float" => new FloatProperty(),
                "binary" => new BinaryProperty(),
                "contentreference" => new ContentReferenceProperty(),
                "content" => new ContentProperty(),
                "url" => new UrlProperty(),
                "component" => new ComponentProperty(typeInfo.ContentType ?? ""),
                "array" => typeInfo.ItemType.ToString().ToLowerInvariant() switch
                {
                    "binary" => new BinaryListProperty(),
                    "boolean" => new BooleanListProperty(),
                    "string" => new StringListProperty(),
                    "integer" => new IntegerListProperty(),
                    "datetime" => new DateTimeListProperty(),
                    "float" => new FloatListProperty(),
                    "contentreference" => new ContentReferenceListProperty(),
                    "content" => new ContentListProperty(),
                    "url" => new UrlListProperty(),
                    "component" => new ComponentListProperty(typeInfo.ItemContentType ?? ""),
                    _ => new GenericListProperty(typeInfo.ItemType, typeInfo.ItemContentType),
                },
                _ => new GenericProperty(typeInfo.Type, typeInfo.ContentType),
            };
        }
    }
}
