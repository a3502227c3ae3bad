// Stands in for the EPiServer host: the language choices a load from the in-memory store takes.
using System.Collections;
using EPiServer.Framework.Localization;

namespace EPiServer.Core;

/// <summary>Options for a load; the first language option decides the language.</summary>
public sealed class LoaderOptions : IEnumerable<LanguageLoaderOption>
{
    private readonly List<LanguageLoaderOption> _options = [];

    public void Add(LanguageLoaderOption option) => _options.Add(option);

    public IEnumerator<LanguageLoaderOption> GetEnumerator() => _options.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>Selects a language for a load.</summary>
public sealed class LanguageSelector
{
    private LanguageSelector(LanguageLoaderOption option) => Option = option;

    internal LanguageLoaderOption Option { get; }

    public static LanguageSelector MasterLanguage() => new(LanguageLoaderOption.MasterLanguage());
}

/// <summary>How far a walk up the tree goes at an asset folder.</summary>
public enum AncestorLoaderRule
{
    Default,
    /// <summary>An asset folder is passed by way of its owner.</summary>
    ContentAssetAware,
}
