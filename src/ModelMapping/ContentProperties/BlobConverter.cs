using EPiServer.Framework.Blobs;
using EPiServer.SpecializedProperties;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties;

internal class BlobConverter : PropertyConverter<PropertyBlob, Blob, Uri>
{
    private readonly IBlobFactory _blobFactory;

    public BlobConverter(IBlobFactory blobFactory)
    {
        _blobFactory = blobFactory;
    }

    public override Blob GetInternalValue(PropertyBlob propertyData, PropertyMappingContext context)
    {
        return propertyData.BinaryData;
    }

    public override void SetInternalValue(PropertyBlob propertyData, Blob internalValue)
    {
        propertyData.BinaryData = internalValue;
    }

    public override Blob ToInternal(Uri publicValue, PropertyMappingContext context)
    {
        // Only the path and query are kept, so the public host and scheme are dropped when the
        // internal blob identifier is built.
        var pathAndQuery = publicValue.GetComponents(UriComponents.PathAndQuery, UriFormat.Unescaped);
        var id = new Uri($"epi.fx.blob:/{pathAndQuery}");
        return _blobFactory.GetBlob(id);
    }

    public override Uri ToPublic(Blob internalValue, PropertyMappingContext mappingContext)
    {
        return new Uri($"cms://binary/{internalValue.ID.GetComponents(UriComponents.Host | UriComponents.Path | UriComponents.Query | UriComponents.StrongPort, UriFormat.Unescaped)}");
    }
}
