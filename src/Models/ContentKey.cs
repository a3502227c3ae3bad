using System.Diagnostics.CodeAnalysis;

namespace Dalnonix.Cms.Preview1.Content.Models
{
    /// <summary>
    /// Content keys are GUIDs written as 32 lower-case hex digits, for example
    /// "43f936c99b234ea397b261c538ad07c9".
    /// </summary>
    public static class ContentKey
    {
        public static string FormatAsKey(Guid guid) => guid.ToString("N");

        /// <summary>Accepts any GUID format, not only the key format.</summary>
        public static bool TryParseToGuid([NotNullWhen(true)] string? key, out Guid guid) => Guid.TryParse(key, out guid);

        /// <summary>
        /// Whether two non-empty keys name the same content, in any GUID format and case.
        /// </summary>
        public static bool Equals(string? key, string? other)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(other))
                return false;

            return TryParseToGuid(key, out var guid) && TryParseToGuid(other, out var otherGuid)
                ? guid == otherGuid
                : StringComparer.OrdinalIgnoreCase.Equals(key, other);
        }
    }
}
