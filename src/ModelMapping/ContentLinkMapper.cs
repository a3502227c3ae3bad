/*
 * Converts content links in both directions between the host's permanent-link form and the public
 * content-reference form. TryMapToPublic takes the GUID and language from the internal URL and
 * carries any other query parameters across. TryMapToInternal parses the public reference, builds
 * a permanent-link path with the ".aspx" extension and copies the query back through
 * AppendQueryParameters, renaming "locale" to the host's language parameter. Both return false and
 * hand back the input unchanged when no GUID is found.
 */
using System;
using EPiServer;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping
{
    /// <summary>
    /// Maps links between the internal ("aspx") format and the public ("optcontent") format.
    /// </summary>
    internal static class ContentLinkMapper
    {
        /// <summary>
        /// ?id=SomethingThisIsAGuidActually&amp;loc=sv
        /// =>
        /// optcontent:/?key=SomethingThisIsAGuidActually&amp;locale=sv
        /// </summary>
        public static bool TryMapToPublic(string internalUrl, out string externalUrl)
        {
            // Seeding the out value with the input means a false result still leaves the caller
            // holding the original URL.
            externalUrl = internalUrl;
            var guid = PermanentLinkUtility.GetGuid(internalUrl);
            if (guid != Guid.Empty)
            {
                // Only a '?' after the first character sends the URL through the query-aware
                // branch; a URL with no '?', or one that starts with '?', gets a bare key
                // reference.
                if (internalUrl.IndexOf('?') > 0)
                {
                    //We need to create an UrlBuilder in order to access the QueryCollection
                    var internalLinkBuilder = new UrlBuilder(internalUrl);
                    var language = internalLinkBuilder.QueryLanguage ?? string.Empty;
                    // The language is removed from the copied query so that only the reference
                    // carries it and the merge below does not add it a second time.
                    internalLinkBuilder.QueryCollection.Remove(RoutingConstants.LanguageQueryParameter);
                    var contentLink = new ContentReference(ContentKey.FormatAsKey(guid), language);
                    externalUrl = contentLink.ToString();

                    //If there are additional parameters, add them
                    if (internalLinkBuilder.QueryCollection.Count > 0)
                    {
                        //Create a Builder for the converted uri and add the additional parameters
                        var externalLinkBuilder = new UrlBuilder(externalUrl);
                        externalLinkBuilder.MergeQueryCollection(internalLinkBuilder.QueryCollection);
                        // Assigning the builder relies on its conversion to string.
                        externalUrl = externalLinkBuilder;
                    }
                }
                else
                {
                    externalUrl = new ContentReference(ContentKey.FormatAsKey(guid)).ToString();
                }

                return true;
            }

            return false;
        }

        public static bool TryMapToInternal(string externalUrl, out string internalUrl)
        {
            internalUrl = externalUrl;
            if (ContentReference.TryParse(externalUrl, out var contentLink) && Guid.TryParse(contentLink.Key, out var guid))
            {
                var permanentLink = PermanentLinkUtility.GetPermanentLinkVirtualPath(guid, ".aspx");
                // Unlike the public direction, a '?' at any position counts here.
                if (externalUrl.Contains('?'))
                {
                    internalUrl = AppendQueryParameters(permanentLink, new UrlBuilder(externalUrl));
                }
                else
                {
                    internalUrl = permanentLink;
                }

                return true;
            }

            return false;
        }

        private static string AppendQueryParameters(string permanentLink, UrlBuilder publicUrl)
        {
            var result = new UrlBuilder(permanentLink);
            // Keys are written by indexer, so a later key replaces an earlier one with the same
            // name; a query holding both "locale" and the language parameter keeps whichever comes
            // last.
            foreach (var key in publicUrl.QueryCollection.AllKeys)
            {
                //Locale parameter needs to be renamed back to it's internal format
                if ("locale".Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    result.QueryCollection[RoutingConstants.LanguageQueryParameter] = publicUrl.QueryCollection[key];
                }
                else
                {
                    result.QueryCollection[key] = publicUrl.QueryCollection[key];
                }
            }

            return result;
        }
    }
}
