namespace Dalnonix.Cms.Preview1.Content.Models
{
    /// <summary>
    /// How a content type may be used; compared without regard to case.
    /// </summary>
    public readonly record struct ContentTypeUsage
    {
        private readonly string? _value;

        private ContentTypeUsage(string value) => _value = value;

        /// <summary>As the type of a component property.</summary>
        public static readonly ContentTypeUsage Property = new("property");

        /// <summary>As the type of content items.</summary>
        public static readonly ContentTypeUsage Instance = new("instance");

        public static explicit operator ContentTypeUsage(string value) => new(value ?? throw new ArgumentNullException(nameof(value)));

        public override string ToString() => _value ?? string.Empty;

        public bool Equals(ContentTypeUsage other) => StringComparer.OrdinalIgnoreCase.Equals(ToString(), other.ToString());

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());
    }
}
