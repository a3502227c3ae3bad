using System.Diagnostics.CodeAnalysis;

namespace Dalnonix.Cms.Preview1.Content.Models
{
    /// <summary>
    /// Points at a content item, optionally at one of its locales and versions. Its text form is the
    /// public link "optcontent:/?key={key}&amp;locale={locale}&amp;version={version}", with empty parts left out.
    /// </summary>
    public sealed record ContentReference(string Key, string? Locale = null, string? Version = null)
    {
        private const string Scheme = "optcontent:";

        /// <summary>A reference with an empty key.</summary>
        public static readonly ContentReference Empty = new(string.Empty);

        public static bool IsNullOrEmpty([NotNullWhen(false)] ContentReference? reference) => reference is null || reference.IsEmpty();

        public bool IsEmpty() => string.IsNullOrEmpty(Key);

        public bool HasLocale() => !string.IsNullOrEmpty(Locale);

        public bool HasVersion() => !string.IsNullOrEmpty(Version);

        public override string ToString()
        {
            var link = $"{Scheme}/?key={Uri.EscapeDataString(Key)}";
            if (HasLocale()) link += $"&locale={Uri.EscapeDataString(Locale!)}";
            if (HasVersion()) link += $"&version={Uri.EscapeDataString(Version!)}";
            return link;
        }

        /// <summary>
        /// Reads the link form of <see cref="ToString"/>; other query parameters are ignored, and a
        /// link without a key is refused.
        /// </summary>
        public static bool TryParse(string? link, [NotNullWhen(true)] out ContentReference? reference)
        {
            reference = null;
            var query = link?.IndexOf('?') ?? -1;
            if (query < 0 || !link!.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase))
                return false;

            string? key = null, locale = null, version = null;
            foreach (var parameter in link[(query + 1)..].Split('#')[0].Split('&'))
            {
                var (name, value) = parameter.Split('=', 2) is [var n, var v] ? (n, Uri.UnescapeDataString(v)) : (parameter, "");
                switch (name.ToLowerInvariant())
                {
                    case "key": key = value; break;
                    case "locale": locale = value; break;
                    case "version": version = value; break;
                }
            }

            if (string.IsNullOrEmpty(key))
                return false;

            reference = new ContentReference(key, locale, version);
            return true;
        }
    }
}
