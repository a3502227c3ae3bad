// Stands in for the EPiServer host: rich text, kept in memory as its HTML and split into fragments on demand.
using EPiServer.Core.Html.StringParsing;
using EPiServer.HtmlParsing;

namespace EPiServer.Core;

/// <summary>Rich text. Fragments are the markup with each link attribute value as a URL fragment.</summary>
public class XhtmlString(string? html)
{
    private readonly string _html = html ?? "";

    public IEnumerable<IStringFragment> Fragments
    {
        get
        {
            var fragments = new List<IStringFragment>();
            var position = 0;
            foreach (var element in new HtmlStreamReader(_html).OfType<ElementFragment>())
            {
                foreach (var attribute in element.Attributes.Where(a => a.ValueIndex >= 0 && LinkAttributeMatch.IsLink(a.Name)))
                {
                    if (attribute.ValueIndex > position) fragments.Add(new StaticFragment(_html[position..attribute.ValueIndex]));
                    fragments.Add(new UrlFragment(attribute.UnquotedValue!));
                    position = attribute.ValueIndex + attribute.UnquotedValue!.Length;
                }
            }
            if (position < _html.Length) fragments.Add(new StaticFragment(_html[position..]));
            return fragments;
        }
    }

    public override string ToString() => _html;
}
