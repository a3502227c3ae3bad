/*
 * Maps a content type property definition to the CLR type that holds its value. Only the concrete
 * ContentTypeProperty yields mutable types; any other implementation of the interface yields
 * read-only interfaces. A list property resolves its item type first and then wraps it in IList<>
 * or IReadOnlyList<>.
 */
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Dalnonix.Cms.Content.Models;

internal static class ModelTypeResolver
{
	public static Type Resolve(IContentTypeProperty contentTypeProperty)
	{
		// Mutability is chosen by the runtime class, not by a flag on the property.
		bool isReadOnly = contentTypeProperty is not ContentTypeProperty;
		if (contentTypeProperty is IListProperty multiple)
		{
			var itemType = Resolve(multiple.Items.Type, isReadOnly);
			return isReadOnly ?
				 typeof(IReadOnlyList<>).MakeGenericType(itemType)
				: typeof(IList<>).MakeGenericType(itemType);
		}
		return Resolve(contentTypeProperty.Type, isReadOnly);
	}
	/// <summary>
	/// For example, Content resolves to IContentComponent when read-only and ContentComponent
	/// otherwise, Binary and Url both become Uri, and unknown kinds fall back to object.
	/// </summary>
	public static Type Resolve(PropertyDataType type, bool isReadOnly) => type switch
	{
		PropertyDataType.Boolean => typeof(bool),
		PropertyDataType.Binary => typeof(Uri),
		PropertyDataType.String => typeof(string),
		PropertyDataType.ContentReference => typeof(ContentReference),
		PropertyDataType.DateTime => typeof(DateTimeOffset),
		PropertyDataType.Float => typeof(double),
		PropertyDataType.Integer => typeof(int),
		PropertyDataType.Url => typeof(Uri),
		PropertyDataType.Content => isReadOnly ? typeof(IContentComponent) : typeof(ContentComponent),
		PropertyDataType.Component => isReadOnly ? typeof(IContentData) : typeof(ContentData),
		_ => typeof(object)
	};
}
