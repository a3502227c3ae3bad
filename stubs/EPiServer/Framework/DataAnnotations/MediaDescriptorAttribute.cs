// Stands in for the EPiServer host: marks a media model class with the file extensions it takes.
namespace EPiServer.Framework.DataAnnotations;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class MediaDescriptorAttribute : Attribute
{
    public string[] Extensions { get; set; } = [];
}
