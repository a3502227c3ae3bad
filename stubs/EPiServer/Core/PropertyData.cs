// Stands in for the EPiServer host: property values of content, held in memory.
using System.Collections;

namespace EPiServer.Core;

/// <summary>One property of a content item: a name, a value and the flags of its definition.</summary>
public abstract class PropertyData
{
    private object? _value;

    public string Name { get; set; } = "";
    public int PropertyDefinitionID { get; set; }
    public bool IsLanguageSpecific { get; set; }
    public bool IsMetaData { get; set; }
    internal bool IsRequired { get; set; }
    public bool IsModified { get; set; }
    public PropertyDataCollection? Parent { get; internal set; }

    /// <summary>The kind of data the property stores.</summary>
    internal abstract PropertyDataType Type { get; }

    /// <summary>The CLR type of the value.</summary>
    public virtual Type PropertyValueType => typeof(object);

    public virtual object? Value
    {
        get => _value;
        set
        {
            _value = value;
            IsModified = true;
        }
    }

    /// <summary>True for no value, an empty string and an empty list.</summary>
    public virtual bool IsNull => Value is null or "" or ICollection { Count: 0 };

    public virtual void Clear() => Value = null;

    /// <summary>The value in the form it is stored in.</summary>
    public virtual object? SaveData(PropertyDataCollection? properties) => Value;

    /// <summary>Sets the value from its stored form.</summary>
    public virtual void LoadData(object? value) => Value = value;

    internal PropertyData Copy()
    {
        var copy = (PropertyData)MemberwiseClone();
        copy.Parent = null;
        copy._value = CopyValue(_value);
        return copy;
    }

    /// <summary>Copies the mutable values a property can hold, so copies share nothing.</summary>
    internal static object? CopyValue(object? value) => value switch
    {
        ContentBase content => content.CreateWritableClone(),
        ContentArea area => CopyArea(area),
        ContentAreaItem item => item.Copy(),
        EPiServer.SpecializedProperties.LinkItem link => link.Copy(),
        Array array => array.Clone(),
        IList list => CopyList(list),
        _ => value,
    };

    private static ContentArea CopyArea(ContentArea area)
    {
        var copy = new ContentArea();
        foreach (var item in area.Items)
        {
            copy.Items.Add(item.Copy());
        }
        return copy;
    }

    private static IList CopyList(IList list)
    {
        var copy = (IList)Activator.CreateInstance(list.GetType())!;
        foreach (var item in list)
        {
            copy.Add(CopyValue(item));
        }
        return copy;
    }
}

/// <summary>The properties of a content item, found by name ignoring case.</summary>
public class PropertyDataCollection : IEnumerable<PropertyData>
{
    private readonly List<PropertyData> _properties = [];

    public PropertyData? this[string name] => Get(name);

    public PropertyData? Get(string name) =>
        _properties.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

    internal void Add(PropertyData property)
    {
        property.Parent = this;
        _properties.Add(property);
    }

    internal void Replace(PropertyData property)
    {
        var index = _properties.FindIndex(p => string.Equals(p.Name, property.Name, StringComparison.OrdinalIgnoreCase));
        if (index < 0) return;
        property.Parent = this;
        _properties[index] = property;
    }

    internal PropertyDataCollection Copy()
    {
        var copy = new PropertyDataCollection();
        foreach (var property in _properties)
        {
            copy.Add(property.Copy());
        }
        return copy;
    }

    public IEnumerator<PropertyData> GetEnumerator() => _properties.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
