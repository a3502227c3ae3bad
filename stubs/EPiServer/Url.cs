// Stands in for the EPiServer host: URL values and a builder for their query, worked on in memory.
using System.Collections.Specialized;
using System.Web;
using EPiServer.Web.Routing;

namespace EPiServer;

/// <summary>A URL as it was given, absolute or relative.</summary>
public class Url
{
    private readonly string _url;

    public Url(string url) => _url = url ?? throw new ArgumentNullException(nameof(url));
    public Url(Uri uri) => _url = (uri ?? throw new ArgumentNullException(nameof(uri))).OriginalString;

    public Uri Uri => new(_url, UriKind.RelativeOrAbsolute);

    public override string ToString() => _url;
}

/// <summary>Splits a URL into the part before the query, the query and the fragment, and joins them back.</summary>
public class UrlBuilder
{
    private readonly string _path;
    private readonly string _fragment;

    public UrlBuilder(string url)
    {
        ArgumentNullException.ThrowIfNull(url);
        var hash = url.IndexOf('#');
        _fragment = hash < 0 ? "" : url[hash..];
        var rest = hash < 0 ? url : url[..hash];
        var question = rest.IndexOf('?');
        _path = question < 0 ? rest : rest[..question];
        QueryCollection = HttpUtility.ParseQueryString(question < 0 ? "" : rest[(question + 1)..]);
    }

    public NameValueCollection QueryCollection { get; }

    /// <summary>The language query parameter, if any.</summary>
    public string? QueryLanguage => QueryCollection[RoutingConstants.LanguageQueryParameter];

    /// <summary>Sets every parameter of the collection, replacing those of the same name.</summary>
    public void MergeQueryCollection(NameValueCollection query)
    {
        foreach (var key in query.AllKeys)
        {
            QueryCollection[key] = query[key];
        }
    }

    public override string ToString()
    {
        var query = QueryCollection.ToString();
        return string.IsNullOrEmpty(query) ? _path + _fragment : $"{_path}?{query}{_fragment}";
    }

    public static implicit operator string(UrlBuilder builder) => builder.ToString();
}

/// <summary>Type helpers.</summary>
public static class TypeExtensions
{
    /// <summary>The class of an object; the stand-in host makes no proxies, so it is the object's own type.</summary>
    public static Type GetOriginalType(this object instance) => instance.GetType();
}
