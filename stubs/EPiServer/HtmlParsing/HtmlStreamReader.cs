// Stands in for the EPiServer host: a small HTML tokenizer that splits markup held in memory into fragments.
using System.Collections;
using System.Text.RegularExpressions;

namespace EPiServer.HtmlParsing;

/// <summary>A piece of HTML that writes itself back as it was read, with any changed attribute values.</summary>
public abstract class HtmlFragment
{
    public abstract void ToWriter(TextWriter writer);

    public override string ToString()
    {
        using var writer = new StringWriter();
        ToWriter(writer);
        return writer.ToString();
    }
}

/// <summary>Text, comments and anything else that is not a tag.</summary>
internal sealed class TextFragment(string text) : HtmlFragment
{
    public override void ToWriter(TextWriter writer) => writer.Write(text);
}

/// <summary>A start, end or empty tag with its attributes.</summary>
public class ElementFragment : HtmlFragment
{
    internal string Name { get; set; } = "";
    internal bool IsEndTag { get; set; }
    internal bool IsEmpty { get; set; }
    public IList<AttributeFragment> Attributes { get; } = new List<AttributeFragment>();
    internal string Tail { get; set; } = "";

    public override void ToWriter(TextWriter writer)
    {
        writer.Write(IsEndTag ? "</" : "<");
        writer.Write(Name);
        foreach (var attribute in Attributes)
        {
            attribute.ToWriter(writer);
        }
        writer.Write(Tail);
        writer.Write(IsEmpty ? "/>" : ">");
    }
}

/// <summary>An attribute of a tag; a value without quotes in the source is written back without them.</summary>
public class AttributeFragment
{
    internal string Name { get; set; } = "";
    public string? UnquotedValue { get; set; }
    internal string Space { get; set; } = " ";
    internal string Assign { get; set; } = "=";
    internal string Quote { get; set; } = "\"";
    /// <summary>Where the value starts in the source, or -1.</summary>
    internal int ValueIndex { get; set; } = -1;

    public void ToWriter(TextWriter writer)
    {
        writer.Write(Space);
        writer.Write(Name);
        if (UnquotedValue is not null)
        {
            writer.Write(Assign);
            writer.Write(Quote);
            writer.Write(UnquotedValue);
            writer.Write(Quote);
        }
    }
}

/// <summary>Reads HTML into text and element fragments, in document order.</summary>
public class HtmlStreamReader(string html) : IEnumerable<HtmlFragment>
{
    private static readonly Regex Tag = new(
        @"\G<(/?)([A-Za-z][\w:.-]*)((?:\s+[^\s=/>""']+(?:\s*=\s*(?:""[^""]*""|'[^']*'|[^\s>""']+))?)*)(\s*)(/?)>",
        RegexOptions.Compiled);
    private static readonly Regex Attribute = new(
        @"(\s+)([^\s=/>""']+)(?:(\s*=\s*)(?:""([^""]*)""|'([^']*)'|([^\s>""']+)))?",
        RegexOptions.Compiled);

    private readonly string _html = html ?? "";

    public IEnumerator<HtmlFragment> GetEnumerator()
    {
        var index = 0;
        while (index < _html.Length)
        {
            var start = _html.IndexOf('<', index);
            if (start < 0) start = _html.Length;
            if (start > index) yield return new TextFragment(_html[index..start]);
            if (start == _html.Length) yield break;

            if (string.CompareOrdinal(_html, start, "<!--", 0, 4) == 0)
            {
                var end = _html.IndexOf("-->", start + 4, StringComparison.Ordinal);
                end = end < 0 ? _html.Length : end + 3;
                yield return new TextFragment(_html[start..end]);
                index = end;
                continue;
            }

            var match = Tag.Match(_html, start);
            if (!match.Success)
            {
                yield return new TextFragment("<");
                index = start + 1;
                continue;
            }

            yield return ReadElement(match);
            index = start + match.Length;
        }
    }

    private static ElementFragment ReadElement(Match match)
    {
        var element = new ElementFragment
        {
            IsEndTag = match.Groups[1].Length > 0,
            Name = match.Groups[2].Value,
            Tail = match.Groups[4].Value,
            IsEmpty = match.Groups[5].Length > 0,
        };
        var attributes = match.Groups[3];
        foreach (Match a in Attribute.Matches(attributes.Value))
        {
            var value = a.Groups[4].Success ? a.Groups[4] : a.Groups[5].Success ? a.Groups[5] : a.Groups[6].Success ? a.Groups[6] : null;
            element.Attributes.Add(new AttributeFragment
            {
                Space = a.Groups[1].Value,
                Name = a.Groups[2].Value,
                Assign = a.Groups[3].Value,
                Quote = a.Groups[4].Success ? "\"" : a.Groups[5].Success ? "'" : "",
                UnquotedValue = value?.Value,
                ValueIndex = value is null ? -1 : attributes.Index + value.Index,
            });
        }
        return element;
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
