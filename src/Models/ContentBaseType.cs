namespace Dalnonix.Cms.Preview1.Content.Models
{
    /// <summary>
    /// The base type of a content type, such as "page", "component" or "media"; compared without
    /// regard to case.
    /// </summary>
    public readonly record struct ContentBaseType
    {
        private static readonly HashSet<string> Known = new(StringComparer.OrdinalIgnoreCase)
        {
            "page", "component", "media", "image", "video", "folder"
        };

        private readonly string? _value;

        private ContentBaseType(string value) => _value = value;

        /// <summary>A type whose instances are parts of other content ("block" in EPiServer).</summary>
        public static readonly ContentBaseType Component = new("component");

        public int Length => ToString().Length;

        /// <summary>Whether the name is one of the known base types.</summary>
        public static bool IsDefined(string? value) => value is not null && Known.Contains(value);

        /// <inheritdoc cref="IsDefined(string?)"/>
        public static bool IsDefined(ContentBaseType value) => IsDefined(value._value);

        public static explicit operator ContentBaseType(string value) => new(value ?? throw new ArgumentNullException(nameof(value)));

        public override string ToString() => _value ?? string.Empty;

        public bool Equals(ContentBaseType other) => StringComparer.OrdinalIgnoreCase.Equals(ToString(), other.ToString());

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());
    }
}
