// Stands in for the EPiServer host: binary data handles, known by their ID; nothing is stored on disk.
namespace EPiServer.Framework.Blobs;

/// <summary>A handle to binary data, named by its ID.</summary>
public class Blob(Uri id)
{
    public Uri ID { get; } = id;
}

/// <summary>Hands out blob handles.</summary>
public interface IBlobFactory
{
    Blob GetBlob(Uri id);
}

internal sealed class BlobFactory : IBlobFactory
{
    public Blob GetBlob(Uri id) => new(id ?? throw new ArgumentNullException(nameof(id)));
}
