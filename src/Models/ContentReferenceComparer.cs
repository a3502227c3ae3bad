namespace Dalnonix.Cms.Preview1.Content.Models
{
    /// <summary>
    /// Compares references by key in any key format and case; a missing and an empty locale or
    /// version are equal.
    /// </summary>
    internal sealed class ContentReferenceComparer : IEqualityComparer<ContentReference>
    {
        public static readonly ContentReferenceComparer Default = new();

        public bool Equals(ContentReference? x, ContentReference? y)
            => ReferenceEquals(x, y) || (x is not null && y is not null
                && StringComparer.OrdinalIgnoreCase.Equals(Key(x), Key(y))
                && StringComparer.OrdinalIgnoreCase.Equals(x.Locale ?? "", y.Locale ?? "")
                && StringComparer.Ordinal.Equals(x.Version ?? "", y.Version ?? ""));

        public int GetHashCode(ContentReference obj) => StringComparer.OrdinalIgnoreCase.GetHashCode(Key(obj));

        private static string Key(ContentReference reference)
            => ContentKey.TryParseToGuid(reference.Key, out var guid) ? ContentKey.FormatAsKey(guid) : reference.Key ?? "";
    }
}
