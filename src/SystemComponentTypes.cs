/*
 * Defines the built-in link component type, with url, title, text and target properties, and
 * exposes it as read-only in a lookup keyed without regard to case.
 */
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Dalnonix.Cms.Preview1.Content
{
    internal static class SystemComponentTypes
    {
        public const string LinkKey = "link";

        /// <summary>
        /// AsReadOnly freezes the type after the initializer has filled in its properties and
        /// usage.
        /// </summary>
        public static readonly IContentType LinkComponent = new ContentType(LinkKey, ContentBaseType.Component)
        {
            DisplayName = "Link Component",
            Description = "Component that represents an anchor link",
            Source = "system",
            Created = DateTimeOffset.Parse("1999-01-01 00:00:00Z", CultureInfo.InvariantCulture),
            SortOrder = int.MaxValue - 1,
            Usage = { ContentTypeUsage.Property },
            Properties = {
                { "url", new UrlProperty() },
                { "title", new StringProperty() },
                { "text", new StringProperty() },
                { "target", new StringProperty() }
            }
        }.AsReadOnly();

        /// <summary>
        /// The lookup ignores case, so "Link" and "LINK" both find the link component; ToDictionary
        /// would throw if two components shared a key.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, IContentType> PublicComponents =
            new ReadOnlyDictionary<string, IContentType>(
                new[] { LinkComponent }.ToDictionary(c => c.Key, c => c, StringComparer.OrdinalIgnoreCase));
    }
}
