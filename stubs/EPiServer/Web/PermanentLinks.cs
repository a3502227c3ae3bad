// Stands in for the EPiServer host: permanent links (content GUID to content link) and their URL form.
using System.Text.RegularExpressions;
using EPiServer.Core;

namespace EPiServer.Web;

/// <summary>Maps content GUIDs to content links and back.</summary>
public interface IPermanentLinkMapper
{
    PermanentLinkMap? Find(Guid guid);
    PermanentLinkMap? Find(ContentReference contentReference);
    IEnumerable<PermanentLinkMap> Find(IEnumerable<ContentReference> contentReferences);
}

/// <summary>A content GUID and the link (without version) of its content.</summary>
public class PermanentLinkMap(Guid guid, ContentReference contentReference)
{
    public Guid Guid { get; } = guid;
    public ContentReference ContentReference { get; } = contentReference;
}

/// <summary>Permanent link URLs have the form /link/{32 hex digits}{extension}.</summary>
public static class PermanentLinkUtility
{
    private static readonly Regex Link = new(@"/link/([0-9a-fA-F]{32})", RegexOptions.Compiled);

    public static Guid GetGuid(string? url) =>
        url is not null && Link.Match(url) is { Success: true } match ? Guid.ParseExact(match.Groups[1].Value, "N") : Guid.Empty;

    public static string GetPermanentLinkVirtualPath(Guid guid, string extension) => $"/link/{guid:N}{extension}";
}
