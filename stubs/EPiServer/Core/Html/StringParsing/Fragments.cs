// Stands in for the EPiServer host: the fragments rich text is split into, worked out in memory.
using System.Net;
using EPiServer.HtmlParsing;

namespace EPiServer.Core.Html.StringParsing;

/// <summary>A piece of rich text in its stored form.</summary>
public interface IStringFragment
{
    string InternalFormat { get; }
}

/// <summary>Markup that is kept as it is.</summary>
internal sealed class StaticFragment(string html) : IStringFragment
{
    public string InternalFormat { get; } = html;
}

/// <summary>The value of a link attribute.</summary>
public class UrlFragment(string url) : IStringFragment
{
    public string InternalFormat { get; } = url;
}

/// <summary>Names used on content placed in rich text and content areas.</summary>
public static class ContentFragment
{
    /// <summary>The render setting that holds the display option.</summary>
    public const string ContentDisplayOptionAttributeName = "data-displayoption";
}

/// <summary>Says whether an attribute holds a link.</summary>
public interface ILinkAttributeMatch
{
    bool IsLinkAttribute(ElementFragment element, AttributeFragment attribute);
}

/// <summary>href and src attributes, on any element, hold links.</summary>
internal sealed class LinkAttributeMatch : ILinkAttributeMatch
{
    public bool IsLinkAttribute(ElementFragment element, AttributeFragment attribute) => IsLink(attribute.Name);

    internal static bool IsLink(string name) =>
        name.Equals("href", StringComparison.OrdinalIgnoreCase) || name.Equals("src", StringComparison.OrdinalIgnoreCase);
}

public static class FragmentHandlerHelper
{
    public static string HtmlDecodeAttributeValue(string? value) => WebUtility.HtmlDecode(value ?? "");
}
