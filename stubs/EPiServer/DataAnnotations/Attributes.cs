// Stands in for the EPiServer host: the attributes typed content models put on their properties.
using System.ComponentModel.DataAnnotations;

namespace EPiServer.DataAnnotations;

/// <summary>The content types a content property may and may not hold.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class AllowedTypesAttribute : ValidationAttribute
{
    public Type[] AllowedTypes { get; set; } = [];
    public Type[] RestrictedTypes { get; set; } = [];
}

/// <summary>The range of each item of a list.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ItemRangeAttribute : RangeAttribute
{
    public ItemRangeAttribute(int minimum, int maximum) : base(minimum, maximum) { }
    public ItemRangeAttribute(double minimum, double maximum) : base(minimum, maximum) { }
    public ItemRangeAttribute(Type type, string minimum, string maximum) : base(type, minimum, maximum) { }
}

/// <summary>How many items a list may hold.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ListItemsAttribute(int minimum, int maximum) : ValidationAttribute
{
    public int Minimum { get; } = minimum;
    public int Maximum { get; } = maximum;
}

/// <summary>The length of each string of a list.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ItemStringLengthAttribute(int maximumLength) : ValidationAttribute
{
    public int MinimumLength { get; set; }
    public int MaximumLength { get; } = maximumLength;
}

/// <summary>The pattern each string of a list must match.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ItemRegularExpressionAttribute(string pattern) : ValidationAttribute
{
    public string Pattern { get; } = pattern;
}

/// <summary>The size an image property is shown in.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ImageDescriptorAttribute : Attribute
{
    public int Width { get; set; }
    public int Height { get; set; }
    public bool Pregenerated { get; set; }
}
