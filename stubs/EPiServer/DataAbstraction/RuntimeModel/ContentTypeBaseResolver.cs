// Stands in for the EPiServer host: maps content type bases to the in-memory content classes and back.
using EPiServer.Core;

namespace EPiServer.DataAbstraction.RuntimeModel;

/// <summary>The CLR class of each content type base.</summary>
public interface IContentTypeBaseResolver
{
    Type? Resolve(ContentTypeBase contentTypeBase);
    ContentTypeBase Resolve(Type type);
}

internal sealed class ContentTypeBaseResolver : IContentTypeBaseResolver
{
    private static readonly (ContentTypeBase Base, Type Type)[] Bases =
    [
        (ContentTypeBase.Page, typeof(PageData)),
        (ContentTypeBase.Block, typeof(BlockData)),
        (ContentTypeBase.Image, typeof(ImageData)),
        (ContentTypeBase.Video, typeof(VideoData)),
        (ContentTypeBase.Media, typeof(MediaData)),
        (ContentTypeBase.Folder, typeof(ContentFolder)),
    ];

    public Type? Resolve(ContentTypeBase contentTypeBase) =>
        Array.Find(Bases, b => b.Base == contentTypeBase).Type;

    /// <summary>The first base whose class the type is or derives from; Undefined for any other type.</summary>
    public ContentTypeBase Resolve(Type type) =>
        Array.Find(Bases, b => b.Type.IsAssignableFrom(type)).Base;
}
