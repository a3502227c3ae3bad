// Stands in for the EPiServer host: the basic property classes, each holding its value in memory.
using System.Collections;
using System.Text.Json;

namespace EPiServer.Core;

public class PropertyString : PropertyData
{
    internal override PropertyDataType Type => PropertyDataType.String;
    public override Type PropertyValueType => typeof(string);
    public string? PublicString { get => Value as string; set => Value = value; }
}

public class PropertyLongString : PropertyData
{
    internal override PropertyDataType Type => PropertyDataType.LongString;
    public override Type PropertyValueType => typeof(string);
    public string? PublicLongString { get => Value as string; set => Value = value; }
}

public class PropertyNumber : PropertyData
{
    internal override PropertyDataType Type => PropertyDataType.Number;
    public override Type PropertyValueType => typeof(int);
    public int? Number { get => (int?)Value; set => Value = value; }
}

public class PropertyFloatNumber : PropertyData
{
    internal override PropertyDataType Type => PropertyDataType.FloatNumber;
    public override Type PropertyValueType => typeof(double);
    public double? FloatNumber { get => (double?)Value; set => Value = value; }
}

public class PropertyBoolean : PropertyData
{
    internal override PropertyDataType Type => PropertyDataType.Boolean;
    public override Type PropertyValueType => typeof(bool);
    public bool? Boolean { get => (bool?)Value; set => Value = value; }
}

public class PropertyDate : PropertyData
{
    internal override PropertyDataType Type => PropertyDataType.Date;
    public override Type PropertyValueType => typeof(DateTime);
    public DateTime? Date { get => (DateTime?)Value; set => Value = value; }
}

/// <summary>Holds the ID of a content type.</summary>
public class PropertyPageType : PropertyData
{
    internal override PropertyDataType Type => PropertyDataType.PageType;
    public override Type PropertyValueType => typeof(int);
    public int? PageTypeID { get => (int?)Value; set => Value = value; }
}

/// <summary>Holds a content link, or only the GUID of content that could not be found.</summary>
public class PropertyContentReference : PropertyData
{
    private Guid? _guid;

    internal override PropertyDataType Type => PropertyDataType.ContentReference;
    public override Type PropertyValueType => typeof(ContentReference);
    public override bool IsNull => ContentReference.IsNullOrEmpty(ContentLink) && _guid is null;

    public ContentReference? ContentLink
    {
        get => Value as ContentReference;
        set
        {
            _guid = null;
            Value = value;
        }
    }

    public Guid? GuidValue
    {
        get => _guid;
        set
        {
            Value = null;
            _guid = value;
        }
    }

    public override void Clear() => GuidValue = null;
}

public class PropertyCategory : PropertyData
{
    internal override PropertyDataType Type => PropertyDataType.Category;
    public override Type PropertyValueType => typeof(CategoryList);
    public CategoryList? Category { get => Value as CategoryList; set => Value = value; }
}

public class PropertyContentArea : PropertyData
{
    internal override PropertyDataType Type => PropertyDataType.LongString;
    public override Type PropertyValueType => typeof(ContentArea);
    public override bool IsNull => PublicContentArea is not { Items.Count: > 0 };
    public ContentArea? PublicContentArea { get => Value as ContentArea; set => Value = value; }
}

/// <summary>Holds a block; the block's own properties are the values.</summary>
public class PropertyBlock : PropertyData, IPropertyBlock
{
    internal override PropertyDataType Type => PropertyDataType.Block;
    public override Type PropertyValueType => typeof(BlockData);
    public override bool IsNull => Block is null || Block.Property.All(p => p.IsNull);
    public BlockData? Block { get => Value as BlockData; set => Value = value; }
    public int ContentTypeID { get; internal set; }
    public PropertyDataCollection Property => Block?.Property ?? new();

    public override void Clear()
    {
        foreach (var property in Property)
        {
            property.Clear();
        }
        IsModified = true;
    }
}

/// <summary>Holds JSON text.</summary>
public class PropertyJson : PropertyData
{
    internal override PropertyDataType Type => PropertyDataType.Json;
    public override Type PropertyValueType => typeof(string);
}

/// <summary>A list stored as JSON.</summary>
public abstract class PropertyList : PropertyJson;

/// <summary>A list of T stored as JSON.</summary>
public class PropertyList<T> : PropertyList
{
    public override Type PropertyValueType => typeof(IList<T>);
    public override object? SaveData(PropertyDataCollection? properties) => IsNull ? null : JsonSerializer.Serialize(Value);

    public override void LoadData(object? value) =>
        Value = value is string json ? JsonSerializer.Deserialize<List<T>>(json) : value;
}

public class PropertyStringList : PropertyList<string>;
public class PropertyIntegerList : PropertyList<int>;
public class PropertyDoubleList : PropertyList<double>;
public class PropertyDateList : PropertyList<DateTime>;
public class PropertyContentReferenceList : PropertyList<ContentReference>;

/// <summary>A list property made from a definition of kind List; the value is an IList.</summary>
public abstract class PropertyCollection : PropertyData
{
    internal override PropertyDataType Type => PropertyDataType.LongString;
    public IList? ListValues => Value as IList;
}

/// <summary>A list of T made from a definition of kind List.</summary>
public class PropertyCollection<T> : PropertyCollection
{
    public override Type PropertyValueType => typeof(IList<T>);
}
