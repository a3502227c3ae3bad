// Stands in for the EPiServer host: loading and saving content in the in-memory content store.
using System.Globalization;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;

namespace EPiServer;

/// <summary>Loads, saves, moves, copies and deletes content.</summary>
public interface IContentRepository
{
    bool TryGet<T>(ContentReference contentLink, LoaderOptions options, out T content) where T : IContentData;
    bool TryGet<T>(Guid contentGuid, CultureInfo language, out T content) where T : IContentData;
    T Get<T>(Guid contentGuid, LanguageSelector selector) where T : IContentData;
    T Get<T>(ContentReference contentLink, CultureInfo language) where T : IContentData;
    IEnumerable<T> GetChildren<T>(ContentReference contentLink, LoaderOptions options) where T : IContentData;
    IEnumerable<T> GetChildren<T>(ContentReference contentLink, CultureInfo language, int startIndex, int maxRows) where T : IContentData;
    IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, LoaderOptions options);
    T GetDefault<T>(ContentReference parentLink, int contentTypeID, CultureInfo? language) where T : IContentData;
    T CreateLanguageBranch<T>(ContentReference contentLink, CultureInfo? language) where T : IContentData;
    ContentReference Save(IContent content, SaveAction action);
    void Delete(ContentReference contentLink, bool forceDelete);
    void DeleteLanguageBranch(ContentReference contentLink, string languageBranch, AccessLevel access);
    ContentReference Copy(ContentReference source, ContentReference destination, AccessLevel requiredSourceAccess, AccessLevel requiredDestinationAccess, bool publishOnDestination);
    ContentReference Move(ContentReference contentLink, ContentReference destination);
    void MoveToWastebasket(ContentReference contentLink);
}
