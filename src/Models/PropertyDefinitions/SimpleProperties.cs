namespace Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions
{
    /// <summary>A boolean property.</summary>
    public sealed class BooleanProperty() : ContentTypeProperty(PropertyDataType.Boolean);

    /// <summary>A list of booleans.</summary>
    public sealed class BooleanListProperty() : ListProperty<ListPropertyItem, IListPropertyItem>(new(PropertyDataType.Boolean));

    /// <summary>A URL property.</summary>
    public sealed class UrlProperty() : ContentTypeProperty(PropertyDataType.Url);

    /// <summary>A list of URLs.</summary>
    public sealed class UrlListProperty() : ListProperty<ListPropertyItem, IListPropertyItem>(new(PropertyDataType.Url));

    /// <summary>A property holding a binary, such as an image.</summary>
    public sealed class BinaryProperty() : ContentTypeProperty(PropertyDataType.Binary)
    {
        /// <summary>The size an image is scaled to.</summary>
        public ImageDescriptor? ImageDescriptor { get; set; }
    }

    /// <summary>A list of binaries.</summary>
    public sealed class BinaryListProperty() : ListProperty<ListPropertyItem, IListPropertyItem>(new(PropertyDataType.Binary));

    /// <summary>
    /// The size an image is scaled to.
    /// </summary>
    public sealed class ImageDescriptor(int width, int height)
    {
        public int Width { get; } = width;
        public int Height { get; } = height;

        /// <summary>Whether the scaled image is made when the image is saved.</summary>
        public bool Pregenerated { get; set; }
    }
}
