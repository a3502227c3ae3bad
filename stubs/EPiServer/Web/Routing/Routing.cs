// Stands in for the EPiServer host: routing names of content, kept on in-memory content.
namespace EPiServer.Web.Routing;

/// <summary>Content with a URL segment.</summary>
public interface IRoutable
{
    string? RouteSegment { get; set; }
}

public static class RoutingConstants
{
    /// <summary>The query parameter that holds a language in internal links.</summary>
    public const string LanguageQueryParameter = "lang";
}
