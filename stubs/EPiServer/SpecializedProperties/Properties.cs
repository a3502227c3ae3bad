// Stands in for the EPiServer host: the specialized property classes and the link values they hold in memory.
using EPiServer.Core;
using EPiServer.Framework.Blobs;

namespace EPiServer.SpecializedProperties;

public class PropertyXhtmlString : PropertyData
{
    internal override PropertyDataType Type => PropertyDataType.LongString;
    public override Type PropertyValueType => typeof(XhtmlString);
    public override bool IsNull => string.IsNullOrEmpty(XhtmlString?.ToString());
    public XhtmlString? XhtmlString { get => Value as XhtmlString; set => Value = value; }
}

public class PropertyUrl : PropertyData
{
    internal override PropertyDataType Type => PropertyDataType.String;
    public override Type PropertyValueType => typeof(Url);
    public override bool IsNull => string.IsNullOrEmpty(Url?.ToString());
    public Url? Url { get => Value as Url; set => Value = value; }
}

public class PropertyBlob : PropertyData
{
    internal override PropertyDataType Type => PropertyDataType.String;
    public override Type PropertyValueType => typeof(Blob);
    public Blob? BinaryData { get => Value as Blob; set => Value = value; }
}

public class PropertyGuid : PropertyData
{
    internal override PropertyDataType Type => PropertyDataType.String;
    public override Type PropertyValueType => typeof(Guid);
    public Guid? Guid { get => (Guid?)Value; set => Value = value; }
}

public class PropertyLinkItem : PropertyData
{
    internal override PropertyDataType Type => PropertyDataType.LongString;
    public override Type PropertyValueType => typeof(LinkItem);
}

public class PropertyLinkCollection : PropertyData
{
    internal override PropertyDataType Type => PropertyDataType.LinkCollection;
    public override Type PropertyValueType => typeof(LinkItemCollection);
    public LinkItemCollection? Links { get => Value as LinkItemCollection; set => Value = value; }
}

public class PropertyContentAreaItem : PropertyData
{
    internal override PropertyDataType Type => PropertyDataType.LongString;
    public override Type PropertyValueType => typeof(ContentAreaItem);
    public ContentAreaItem? Item { get => Value as ContentAreaItem; set => Value = value; }
}

/// <summary>A string chosen from a list of options.</summary>
public class PropertyDropDownList : PropertyString;

/// <summary>Strings chosen from a list of options, stored comma separated.</summary>
public class PropertyCheckBoxList : PropertyString;

/// <summary>A link: address, title, text and target.</summary>
public class LinkItem
{
    public string? Href { get; set; }
    public string? Title { get; set; }
    public string? Text { get; set; }
    public string? Target { get; set; }

    internal LinkItem Copy() => (LinkItem)MemberwiseClone();
}

/// <summary>Links in order.</summary>
public class LinkItemCollection : List<LinkItem>;
