/*
 * Provides helpers over EPiServer content that test optional capability interfaces and return a
 * neutral default when the content lacks one. It also adds a child check, a content type lookup by
 * key and a mask for save commands.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using EPiServer;
using EPiServer.Core;
using EPiServer.Data.Entity;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Web.Routing;
using Dalnonix.Cms.Preview1.Content.ModelMapping;

namespace Dalnonix.Cms.Preview1.Content;

internal static class EPiContentExtensions
{
    public static bool HasChildren(this global::EPiServer.IContentRepository epiContentRepository,
        ContentReference contentReference)
    {
        // Asks for at most one child (start index 0, one row) and only checks whether any came
        // back.
        return epiContentRepository.GetChildren<IContent>(contentReference, CultureInfo.InvariantCulture, 0, 1).Any();
    }

    public static ContentType? LoadByKey(this global::EPiServer.DataAbstraction.IContentTypeRepository epiContentTypeRepository, string key)
    {
        string internalName = ContentTypeMapper.MapKeyToInternal(key);
        // Converts the external key to the internal name, then scans every listed content type
        // case-insensitively, returning null when none matches.
        return epiContentTypeRepository.List().FirstOrDefault(x => x.Name.Equals(internalName, StringComparison.OrdinalIgnoreCase));
    }

    [return: NotNullIfNotNull(nameof(content))]
    public static IContent? CreateWritableClone(this IContent? content)
    {
        // Only read-only content is cloned; writable content and null come back as the same
        // reference.
        if (content is IReadOnly readOnly && readOnly.IsReadOnly)
        {
            return (IContent)readOnly.CreateWritableClone();
        }

        return content;
    }

    public static string Locale(this IContent content)
    {
        return content is ILocale locale ? locale.Language.Name : string.Empty;
    }

    public static IEnumerable<string> ExistingLocales(this IContent content)
    {
        // Localizable content reports all its existing languages, other locale content reports its
        // single language, and anything else yields an empty sequence.
        return content is ILocalizable localizable
            ? localizable.ExistingLanguages.Select(x => x.Name)
            : content is ILocale localeContent
                ? new[] { localeContent.Language.Name }
                : Enumerable.Empty<string>();
    }

    public static VersionStatus Status(this IContent content)
    {
        // Content without versioning is treated as published.
        return content is IVersionable versionable ? versionable.Status : VersionStatus.Published;
    }

    public static bool IsVersionable(this IContent content) => content is IVersionable;

    public static bool IsLocalizable(this IContent content) => content is ILocalizable;

    public static bool CanReturnLocale(this IContent content) => content is ILocale;

    public static string MasterLanguage(this IContent content)
    {
        return content is ILocalizable localizable ? localizable.MasterLanguage.Name : "";
    }

    public static bool IsMasterLanguage(this IContent content)
    {
        // Content that is not localizable counts as the master; otherwise its current language is
        // compared with the master language.
        return content is not ILocalizable localizable || ((ILocale)localizable).Language.Equals(localizable.MasterLanguage);
    }

    public static bool IsPendingPublish(this IContent content)
    {
        return content is IVersionable versionable && versionable.IsPendingPublish;
    }

    public static bool IsRoutable(this IContent content)
    {
        return content is IRoutable;
    }

    public static string RouteSegment(this IContent content)
    {
        return (content as IRoutable)?.RouteSegment ?? string.Empty;
    }

    internal static SaveAction Command(this SaveAction action)
    {
        // Clears the bits outside ActionMask and keeps only the command, so a command combined
        // with modifier flags compares equal to the plain command.
        return action & SaveAction.ActionMask;
    }
}
