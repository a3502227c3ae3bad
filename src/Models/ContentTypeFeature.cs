/*
 * Wraps a feature name in a value type whose equality and hash ignore case, so a feature read from
 * text matches the fixed fields in sets such as ContentType.Features.
 */
namespace Dalnonix.Cms.Preview1.Content.Models
{
    /// <summary>
    /// An optional feature that instances of a content type support; compared without regard to case.
    /// </summary>
    public readonly record struct ContentTypeFeature
    {
        /// <summary>
        /// Null only in default(ContentTypeFeature); ToString turns it into "", so a default
        /// instance equals the feature cast from "".
        /// </summary>
        private readonly string? _value;

        private ContentTypeFeature(string value) => _value = value;

        public static readonly ContentTypeFeature Localization = new(ContentTypeFeatureKey.Localization);
        public static readonly ContentTypeFeature Routing = new(ContentTypeFeatureKey.Routing);
        public static readonly ContentTypeFeature Versioning = new(ContentTypeFeatureKey.Versioning);
        public static readonly ContentTypeFeature PublishPeriod = new(ContentTypeFeatureKey.PublishPeriod);
        public static readonly ContentTypeFeature Binary = new(ContentTypeFeatureKey.Binary);

        /// <summary>Instances are displayed as parts of other content.</summary>
        public static readonly ContentTypeFeature Display = new("display");

        /// <summary>
        /// The only public way to make a feature from text, for example
        /// (ContentTypeFeature)"DISPLAY", which equals Display; null throws at once.
        /// </summary>
        public static explicit operator ContentTypeFeature(string value) => new(value ?? throw new ArgumentNullException(nameof(value)));

        public override string ToString() => _value ?? string.Empty;

        /// <summary>
        /// Compares through ToString, so null and empty values match.
        /// </summary>
        public bool Equals(ContentTypeFeature other) => StringComparer.OrdinalIgnoreCase.Equals(ToString(), other.ToString());

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());
    }
}
