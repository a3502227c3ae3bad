namespace Dalnonix.Cms.Preview1.Content.Models
{
    /// <summary>
    /// The special locale values of a locale filter.
    /// </summary>
    public static class ContentLocales
    {
        /// <summary>"*" stands for all locales.</summary>
        public static bool IsAll(string? locale) => locale == "*";

        /// <summary>A null or empty locale stands for content that is not localized.</summary>
        public static bool IsNeutral(string? locale) => string.IsNullOrEmpty(locale);
    }
}
