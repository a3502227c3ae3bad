// Stands in for the EPiServer host: which language branch a load from the in-memory store picks.
using System.Globalization;

namespace EPiServer.Framework.Localization;

/// <summary>Master language, one language, or one language falling back to the master.</summary>
public sealed class LanguageLoaderOption
{
    private LanguageLoaderOption(CultureInfo? language, bool master, bool fallback)
    {
        Language = language;
        Master = master;
        Fallback = fallback;
    }

    internal CultureInfo? Language { get; }
    internal bool Master { get; }
    internal bool Fallback { get; }

    public static LanguageLoaderOption MasterLanguage() => new(null, true, false);
    public static LanguageLoaderOption Specific(CultureInfo? language) => new(language, false, false);
    public static LanguageLoaderOption FallbackWithMaster(CultureInfo? language) => new(language, false, true);
}
